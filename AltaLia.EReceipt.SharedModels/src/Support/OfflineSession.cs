/*
 * Holds an offline session's identifier and start time, both optional.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Support
{
    public class OfflineSession
    {
        public long? OfflineSessionId { get; set; }

        public DateTime? StartedAt { get; set; }
    }
}
