/*
 * Extends the older receipt request with a FiscalNumber and converts it into a
 * RefundReceiptExtended. The product and payment mapping repeats
 * OldCreateReceiptModel.ToModernCreateReceipt, so a change to one mapping is not picked up by the
 * other.
 */
using System.Linq;
using AltaLia.EReceipt.Utils;
using AltaLia.Prro.Core.Models.Receipt;

namespace AltaLia.EReceipt.Models.BackwardCompatibility
{
    public class OldRefundModel : OldCreateReceiptModel
    {
        /// <summary>
        /// Copied unchanged into the refund's FiscalNumber; the conversion neither checks nor
        /// parses it.
        /// </summary>
        public string FiscalNumber { get; set; }

        /// <summary>
        /// Differs from the base conversion in two ways: it copies FiscalNumber, and it takes
        /// Comment from AfterFiscalLinesComments rather than PreFiscalLinesComments, which it does
        /// not read.
        /// </summary>
        public RefundReceiptExtended ToModernCreateRefund()
        {
            // A null Products or PaymentInfos list stays null. TotalPriceWithoutDiscount adds
            // Discount back onto TotalPrice, e.g. 45 + 5 gives 50. Payment Name falls back to
            // PaymentName only when PaymentFormName is null.
            return new RefundReceiptExtended
            {
                FiscalNumber = FiscalNumber,
                RecipientEmailAddress = RecipientEmailAddress,
                IsNeedToSendReceiptFile = IsNeedToSendReceiptFile,
                TotalAmount = TotalAmount,
                NoRoundAmount = NoRoundAmount,
                RoundAmount = RoundSum,
                TotalDiscount = TotalDiscount,
                Comment = AfterFiscalLinesComments,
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
                PaymentInfos = PaymentInfos?.Select((s, i) => new FiscalPayment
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
                }).ToList()
            };
        }
    }
}
