/*
 * Captures one receipt record: its fiscal numbers, cashier, total and testing flag, a storage
 * shift id, the XML both as text and as signed bytes, a hash, and an offline session id that is
 * null when unset.
 */
using System;
using AltaLia.Prro.Dto.Enums;

namespace AltaLia.EReceipt.Models.Bakup
{
    public class Receipt
    {
        public int Id { get; set; }
        public string FiscalNumber { get; set; }
        /// <summary>
        /// Defaults to true, so a receipt built without setting this flag counts as uploaded.
        /// </summary>
        public bool Uploaded { get; set; } = true;
        public string CreateSubjectKeyId { get; set; }
        public string CashierName { get; set; }
        public decimal TotalSum { get; set; }
        public bool IsTestingMode { get; set; }
        public int StorageShiftId { get; set; }
        public long PrroFiscalNumber { get; set; }
        public XmlEntityType Type { get; set; }
        public string Xml { get; set; }
        public byte[] SignedXml { get; set; }
        public string Hash { get; set; }
        public long? OfflineSessionId { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
