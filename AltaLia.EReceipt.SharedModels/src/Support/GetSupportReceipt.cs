/*
 * Identifies a receipt by fiscal number, registrar, user and company, with a flag to delete its
 * signed data.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Support
{
    public class GetSupportReceipt
    {
        public string FiscalNumber { get; set; }

        public long FiscalPrroNumber { get; set; }

        public string UserId { get; set; }

        public Guid CompanyId { get; set; }

        public bool DeleteSignedData { get; set; }
    }
}
