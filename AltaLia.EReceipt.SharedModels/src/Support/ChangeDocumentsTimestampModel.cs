/*
 * Names a registrar, a company and an order number range, plus an initial timestamp and a cycle
 * value and type used to change those documents' timestamps.
 */
using System;
using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.SharedModels.Support
{
    public class ChangeDocumentsTimestampModel
    {
        public DateTime InitialTimestamp { get; set; }

        public CycleType CycleType { get; set; }

        public int Cycle { get; set; }

        public long PrroFiscalNumber { get; set; }

        public long OrderNumberFrom { get; set; }

        public long OrderNumberTo { get; set; }

        public Guid CompanyId { get; set; }
    }
}
