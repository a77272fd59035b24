/*
 * Holds a receipt request in an older field layout and converts it into the newer
 * CreateReceiptExtended. Totals are copied across, with RoundSum renamed to RoundAmount. Each
 * product and payment entry is rebuilt as a FiscalProduct or FiscalPayment. Field names are
 * matched up along the way, and a few values are derived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AltaLia.EReceipt.Utils;
using AltaLia.Prro.Core.Models.Receipt;

namespace AltaLia.EReceipt.Models.BackwardCompatibility
{
    public class OldCreateReceiptModel
    {
        public string RecipientEmailAddress { get; set; }

        public bool IsNeedToSendReceiptFile { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal? NoRoundAmount { get; set; }

        /// <summary>
        /// Carried into RoundAmount of the converted receipt.
        /// </summary>
        public decimal? RoundSum { get; set; }

        public decimal TotalDiscount { get; set; }
        #region fiscal lines

        /// <summary>
        /// Becomes Comment of the converted receipt in ToModernCreateReceipt.
        /// </summary>
        public string PreFiscalLinesComments { get; set; }

        public List<OldFiscalProduct> Products { get; set; }

        public List<OldFiscalPayment> PaymentInfos { get; set; }

        /// <summary>
        /// ToModernCreateReceipt does not read this; OldRefundModel.ToModernCreateRefund uses it as
        /// Comment instead.
        /// </summary>
        public string AfterFiscalLinesComments { get; set; }

        #endregion

        /// <summary>
        /// Builds a new object on each call; the string fields and the nullable totals are passed
        /// through as they are, without checks or recalculation.
        /// </summary>
        public CreateReceiptExtended ToModernCreateReceipt()
        {
            // A null Products or PaymentInfos list stays null rather than becoming empty. Code is
            // the Id as text, and TotalPriceWithoutDiscount is TotalPrice plus Discount, e.g. 90 +
            // 10 gives 100. Uktzed goes through UktzedConverter.TryConvertToValidCode. Payment
            // Name uses PaymentFormName and falls back to PaymentName only when PaymentFormName is
            // null.
            return new CreateReceiptExtended
            {
                RecipientEmailAddress = RecipientEmailAddress,
                IsNeedToSendReceiptFile = IsNeedToSendReceiptFile,
                TotalAmount = TotalAmount,
                NoRoundAmount = NoRoundAmount,
                RoundAmount = RoundSum,
                TotalDiscount = TotalDiscount,
                Comment = PreFiscalLinesComments,
                Products = Products?.Select(s => new FiscalProduct
                {
                    Code = s.Id.ToString(),
                    Barcode = s.Barcode,
                    Name = s.Name,
                    Price = s.Price,
                    TotalPrice = s.TotalPrice,
                    TotalPriceWithoutDiscount = s.TotalPrice + s.Discount,
                    Discount = s.Discount,
                    Comment = null,
                    Quantity = s.Quantity,
                    TaxLetters = s.TaxGroup,
                    UKTZED = UktzedConverter.TryConvertToValidCode(s.Uktzed),
                    ExciseLabels = s.ExciseLabels?.ToList()
                }).ToList(),
                PaymentInfos = PaymentInfos?.Select((s, i) => new FiscalPayment()
                {
                    Type = s.PaymentType,
                    Name = s.PaymentFormName ?? s.PaymentName,
                    Paid = s.Paid,
                    PayOut = s.PayOut,
                    BankName = s.BankId,
                    TerminalName = s.TerminalId,
                    CardNumber = s.CardNumber,
                    PaymentSystemName = s.PaymentSystem,
                    AuthorizationCode = s.AuthorizationId,
                    TransactionCode = s.TransactionCode,
                    PosTransactionDate = s.PosTransactionDate,
                    PosTransactionNumber = s.PosTransactionNumber,
                    Commission = s.Commission
                })
                    .ToList()
            };
        }
    }
}
