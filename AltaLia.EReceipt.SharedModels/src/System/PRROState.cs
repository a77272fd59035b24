/*
 * Boolean state flags for a registrar: a Z report is needed, two numbered lock flags, offline
 * status and a numbered offline receipt flag.
 */
namespace AltaLia.EReceipt.SharedModels.System
{
    public class PRROState
    {
        public bool IsZReportNeeded { get; set; }

        public bool Is36LockedEnabled { get; set; }

        public bool Is168LockedEnabled { get; set; }

        public bool IsOffline { get; set; }

        public bool Is2000OfflineReceipt { get; set; }
    }
}
