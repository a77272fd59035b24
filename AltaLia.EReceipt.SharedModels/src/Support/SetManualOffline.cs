/*
 * Sets a user's offline flag for one company.
 */
using System;
namespace AltaLia.EReceipt.SharedModels.Support
{
    public class SetManualOffline
    {
        public string UserId { get; set; }

        public bool IsOffline { get; set; }

        public Guid CompanyId { get; set; }
    }
}
