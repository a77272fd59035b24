/*
 * Plain response model of five independent boolean flags, each false until set.
 */
namespace AltaLia.EReceipt.Models.BackwardCompatibility
{
    public class OldGetPrroStateRespons
    {
        public bool IsZReportNeeded { get; set; }

        public bool Is36LockedEnabled { get; set; }

        public bool Is168LockedEnabled { get; set; }

        public bool IsOffline { get; set; }

        public bool Is2000OfflineReceipt { get; set; }
    }
}
