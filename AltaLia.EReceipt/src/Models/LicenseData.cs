/*
 * Holds license details: a checkout count, a hardware id, an expiry kept both as a number and as
 * an optional DateTime, a trial flag and two company identifiers.
 */
using System;

namespace AltaLia.EReceipt.Models
{
    public class LicenseData
    {
        public int CheckoutCount { get; set; }
        public string HardwareId { get; set; }
        public long DateTo { get; set; }
        public DateTime? ConvertedDateTo { get; set; }
        public bool IsTrial { get; set; }
        public string EDRPOU { get; set; }
        public string CompanyId { get; set; }
    }

}
