/*
 * Plain data model for a receipt in the older response layout. It holds identifiers, shift and
 * numbering fields, totals, and lists of payments, taxes, excise entries and body lines built from
 * the shared receipt types. It has no behaviour; the list properties stay null until they are
 * assigned.
 */
using System;
using System.Collections.Generic;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.Prro.Documents.Enums;

namespace AltaLia.EReceipt.Models.BackwardCompatibility
{
    public class OldGetReceiptModel
    {
        /// <summary>
        /// Nullable, so a missing value can be told apart from an explicit false.
        /// </summary>
        public bool? TestMode { get; set; }
        public long ShiftId { get; set; }
        public int Ver { get; set; }
        public Guid Uid { get; set; }
        public string Tin { get; set; }
        public string Ipn { get; set; }
        public string OrgName { get; set; }
        public string PointName { get; set; }
        public string PointAddr { get; set; }
        public DateTime OrderDate { get; set; }
        public string OrderRetNum { get; set; }
        public bool Sent { get; set; }
        public bool Canceled { get; set; }
        public bool Offline { get; set; }
        public string ControlNumber { get; set; }
        /// <summary>
        /// Nullable like CashRegisterNum, while ShiftId, OrderNum and CashDeskNum always hold a
        /// value, zero by default.
        /// </summary>
        public long? OFLSID { get; set; }
        public long OrderNum { get; set; }
        public string OrderTaxNum { get; set; }
        public long CashDeskNum { get; set; }
        public long? CashRegisterNum { get; set; }
        public bool RevokeLastOnlineDoc { get; set; }
        public string Cashier { get; set; }
        public decimal TotalSum { get; set; }
        /// <summary>
        /// RoundSum and NoRoundSum are nullable, unlike TotalSum and Discount, so missing rounding
        /// data stays null rather than zero.
        /// </summary>
        public decimal? RoundSum { get; set; }
        public decimal? NoRoundSum { get; set; }
        public decimal Discount { get; set; }
        public string HeaderFiscalLines { get; set; }
        public string FooterFiscalLines { get; set; }
        public string QrLink { get; set; }
        public DocumentType DocType { get; set; }
        public List<ReceiptPay> Pays { get; set; }
        public List<ReceiptTax > Taxes { get; set; }
        public List<ReceiptExcise> Excises { get; set; }
        public List<ReceiptBody> Bodies { get; set; }
    }
}
