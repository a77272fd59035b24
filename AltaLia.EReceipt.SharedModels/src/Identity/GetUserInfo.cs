/*
 * Carries a private-key identifier together with a company Guid.
 */
using System;
namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class GetUserInfo
    {
        public string PrivateKeyId { get; set; }
        public Guid CompanyId { get; set; }
    }
}
