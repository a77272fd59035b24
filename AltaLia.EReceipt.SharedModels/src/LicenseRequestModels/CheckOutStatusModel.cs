/*
 * Reports a checkout status value with its hardware id and a maximum checkout count.
 */
using AltaLia.EReceipt.SharedModels.LicenseRequestModels.Enums;

namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class CheckOutStatusModel
    {
        public CheckOutStatus Status { get; set; }

        public string HardwareId { get; set; }

        public int MaxCheckOutCount { get; set; }
    }
}
