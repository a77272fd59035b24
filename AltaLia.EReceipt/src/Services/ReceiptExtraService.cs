/*
 * Checks a sale or refund and throws ValidateReceiptException, carrying an error code, at the
 * first rule it breaks. It also reads stored receipts for lists and fills empty payment names.
 * ValidateRefundReceipt first runs every sale rule through ValidateReceipt, then compares the
 * refund with the stored sale and the cash in the till. Both listing methods go through GetPage:
 * it loads every receipt the filter matches and cuts the page out in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AltaLia.EReceipt.Models.Exceptions;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.Receipt.Filters;
using AltaLia.EReceipt.SharedModels.Utils;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Utils;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.Receipt;

namespace AltaLia.EReceipt.Services
{
    /// <summary>
    /// Checks a sale or refund before it goes to the registrar, and reads stored receipts a page at a
    /// time for the receipt lists.
    /// </summary>
    public class ReceiptExtraService
    {
        private readonly IPrroStorage _storage;

        public ReceiptExtraService(IPrroStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// A payment sent without a name gets the name of its payment form.
        /// </summary>
        public void ToValidPaymentName(List<FiscalPayment> payments)
        {
            // A null list does nothing. Names that are only whitespace are replaced too.
            foreach (var payment in payments ?? new List<FiscalPayment>())
            {
                if (string.IsNullOrWhiteSpace(payment.Name))
                    payment.Name = ((uint)payment.Type).GetPaymentNameByType();
            }
        }

        /// <summary>
        /// The receipts' short form, newest first.
        /// </summary>
        public async Task<List<ReceiptShortInfoModel>> GetByFilter(FilterReceiptsModel filter)
        {
            var (receipts, _) = await GetPage(filter);
            return receipts.Select(receipt =>
            {
                var entry = receipt.ToRegistrarEntry();
                // Head is null when the entry's head is not a ReceiptHead; then both type fields
                // become 0. CashierName and OrganizationName are read from the head without that
                // check.
                var head = entry.Head as ReceiptHead;
                return new ReceiptShortInfoModel
                {
                    OrderTaxNum = receipt.FiscalNumber,
                    PRROFiscalNumber = receipt.PrroFiscalNumber,
                    OrderDate = receipt.CreatedAt,
                    TotalSum = receipt.TotalSum,
                    Cashier = entry.Head.CashierName,
                    OrgName = entry.Head.OrganizationName,
                    DocType = (int)(head?.DocumentType ?? default),
                    DocSubType = (int)(head?.DocumentSubType ?? default)
                };
            }).ToList();
        }

        public async Task<InternalFilterReceiptsResultModel> GetInternalReceiptsByFilter(FilterReceiptsModel filter)
        {
            var (receipts, totalCount) = await GetPage(filter);
            return new InternalFilterReceiptsResultModel(filter)
            {
                Receipts = receipts.Select(receipt => new InternalFilterReceiptItem(receipt)).ToList(),
                TotalCount = totalCount
            };
        }

        /// <summary>
        /// The page the filter asks for and the count of all documents it matches.
        /// </summary>
        private async Task<(List<ReceiptEntity> receipts, int totalCount)> GetPage(FilterReceiptsModel filter)
        {
            // The filter is copied with Skip 0 and Take int.MaxValue so storage returns every
            // match, and the caller's filter stays unchanged. A null result counts as an empty
            // list with a total of 0.
            var all = (await _storage.GetReceiptsByFilter(new FilterReceiptsModel
            {
                CompanyId = filter.CompanyId,
                From = filter.From,
                To = filter.To,
                RegistrarFiscalNumbers = filter.RegistrarFiscalNumbers,
                DocumentTypes = filter.DocumentTypes,
                FiscalNumberPart = filter.FiscalNumberPart,
                Skip = 0,
                Take = int.MaxValue
            }))?.ToList() ?? new List<ReceiptEntity>();
            // Example: Skip 20 and Take 10 over 25 matches returns 5 receipts and a total of 25.
            return (all.Skip(filter.Skip).Take(filter.Take).ToList(), all.Count);
        }

        /// <summary>
        /// The goods, their sums, the payments and the excise labels must agree with the receipt's
        /// totals.
        /// </summary>
        public void ValidateReceipt(CreateReceiptModel receipt)
        {
            if (receipt.Products == null || !receipt.Products.Any())
                throw new ValidateReceiptException("Чек не містить жодного товару", ValidateReceiptErrorCode.ProductNotFound);

            foreach (var product in receipt.Products)
            {
                // Both zero and negative quantities are rejected.
                if (product.Quantity <= 0)
                    throw new ValidateReceiptException($"Некоректна кількість товару {product.Name}", ValidateReceiptErrorCode.ProductQuantityInvalid);

                // Halves round away from zero: price 3.335 × quantity 3 = 10.005 gives 10.01,
                // where banker's rounding would give 10.00.
                var fullPrice = Math.Round(product.Price * product.Quantity, 2, MidpointRounding.AwayFromZero);
                // A zero TotalPriceWithoutDiscount is taken as not sent and is not compared.
                if (product.TotalPriceWithoutDiscount != decimal.Zero && product.TotalPriceWithoutDiscount != fullPrice)
                    throw new ValidateReceiptException($"Некоректна сума без знижки товару {product.Name}", ValidateReceiptErrorCode.InvalidFullPrice);

                // The comparison is exact: full price 10.01 with discount 1.00 needs a TotalPrice
                // of exactly 9.01.
                if (product.TotalPrice != fullPrice - product.Discount)
                    throw new ValidateReceiptException($"Некоректна сума товару {product.Name}", ValidateReceiptErrorCode.InvalidTotalPrice);

                if (!string.IsNullOrWhiteSpace(product.UKTZED) && !UktzedValidator.IsValid(product.UKTZED))
                    throw new ValidateReceiptException($"Некоректний код УКТЗЕД {product.UKTZED} товару {product.Name}", ValidateReceiptErrorCode.InvalidUktzedCode);
            }

            if (receipt.TotalDiscount != receipt.Products.Sum(p => p.Discount))
                throw new ValidateReceiptException("Загальна знижка не дорівнює сумі знижок товарів", ValidateReceiptErrorCode.InvalidTotalDiscount);

            // RoundAmount is taken off the goods' sum: goods 100.03 with RoundAmount 0.03 need
            // TotalAmount 100.00. A null RoundAmount counts as zero.
            if (receipt.TotalAmount != receipt.Products.Sum(p => p.TotalPrice) - (receipt.RoundAmount ?? decimal.Zero))
                throw new ValidateReceiptException("Сума чека не дорівнює сумі товарів", ValidateReceiptErrorCode.InvalidTotalSum);

            // Payments count net of change, and PartPaySum replaces the total when set. Example:
            // Paid 200 with PayOut 100 against a total of 100 passes.
            if (receipt.PaymentInfos == null || !receipt.PaymentInfos.Any() ||
                receipt.PaymentInfos.Sum(p => p.Paid - (p.PayOut ?? decimal.Zero)) != (receipt.PartPaySum ?? receipt.TotalAmount))
                throw new ValidateReceiptException("Сума оплат не дорівнює сумі чека", ValidateReceiptErrorCode.InvalidPayment);

            // Labels are pooled across all products, so the same label on two different goods is
            // also a duplicate.
            var exciseLabels = receipt.Products.SelectMany(p => p.ExciseLabels ?? new List<string>()).ToList();
            if (exciseLabels.Count != exciseLabels.Distinct().Count())
                throw new ValidateReceiptException("Акцизну марку вказано кілька разів", ValidateReceiptErrorCode.DublicateExcise);
        }

        /// <summary>
        /// A refund names a sale of this registrar, returns no more of a product than it sold, and
        /// gives back in cash no more than the cash in the till.
        /// </summary>
        public async Task ValidateRefundReceipt(RefundReceiptModel refund, long prroFiscalNumber, decimal cashCurrentValue, string companyId)
        {
            // This runs before ValidateReceipt, so a missing sale number is reported ahead of any
            // other error.
            if (string.IsNullOrWhiteSpace(refund.FiscalNumber))
                throw new ValidateReceiptException("Не вказано фіскальний номер чека продажу", ValidateReceiptErrorCode.MissingFiscalNumber);

            ValidateReceipt(refund);

            // The company is set on the shared storage before the lookup, and it stays set on that
            // instance afterwards.
            _storage.SetCompanyId(companyId);
            var saleEntity = await _storage.GetReceiptByFiscalNumber(prroFiscalNumber, refund.FiscalNumber);
            // A stored document of any type other than Receipt is reported the same way as one
            // that is not found.
            if (saleEntity == null || saleEntity.Type != XmlEntityType.Receipt)
                throw new ValidateReceiptException($"Чек продажу {refund.FiscalNumber} не знайдено", ValidateReceiptErrorCode.ReceiptNotFound);

            var sale = (ReceiptBase)saleEntity.ToRegistrarEntry();
            foreach (var product in refund.Products)
            {
                // A product matches on both Code and Name. Matching lines are summed, since one
                // product can sit on several lines of the sale. Each refund line is compared with
                // the sale on its own.
                var sold = sale.Body?.Where(b => b.Code == product.Code && b.Name == product.Name).ToList();
                if (sold == null || !sold.Any())
                    throw new ValidateReceiptException($"Товар {product.Name} відсутній у чеку {refund.FiscalNumber}", ValidateReceiptErrorCode.ProductNotFound);
                if (product.Quantity > sold.Sum(b => b.Amount))
                    throw new ValidateReceiptException($"Кількість товару {product.Name} більша ніж у чеку {refund.FiscalNumber}", ValidateReceiptErrorCode.ProductQuantityInvalid);
            }

            // PaymentInfos is not null here, because ValidateReceipt throws on a null or empty
            // list. Example: 150 net cash against 100 in the till throws.
            var cash = refund.PaymentInfos.Where(p => p.Type == PaymentType.Cash).Sum(p => p.Paid - (p.PayOut ?? decimal.Zero));
            if (cash > cashCurrentValue)
                throw new ValidateReceiptException($"Сума готівки в касі {cashCurrentValue} менша за суму повернення {cash}", ValidateReceiptErrorCode.InvalidPayment);
        }
    }
}
