/*
 * Requests a registrar's offline sessions for a company, optionally only those not yet uploaded.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Support
{
    public class GetOfflineSessionsModel
    {
        public long FiscalNumber { get; set; }

        public Guid CompanyId { get; set; }

        public bool OnlyNotUploaded { get; set; }
    }
}
