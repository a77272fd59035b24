/*
 * Snapshot of a registrar for display: fiscal number, last receipt number, current time and shift
 * start as strings, test and work mode, cashier, usage counters for the offline session and the
 * month, and cash on hand.
 */
using AltaLia.Prro.Core.Enums;

namespace AltaLia.EReceipt.SharedModels.System
{
    public class PRROInfo
    {
        public long PRROFiscalNumber { get; set; }

        public string LastReceiptFiscalNumber { get; set; }

        public string CurrentTime { get; set; }

        public bool IsTestingMode { get; set; }

        public WorkMode Mode { get; set; }

        public string ShiftOpenedAt { get; set; }

        public string Cashier { get; set; }

        public long SpentInCurrentOfflineSession { get; set; }

        public long SpentByMonth { get; set; }

        public decimal Cash { get; set; }
    }
}
