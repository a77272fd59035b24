/*
 * Extends the receipt filter with a list of result items and a total count, so a result can carry
 * the criteria that produced it.
 */
using System.Collections.Generic;
using AltaLia.Prro.Core.Models.Receipt;

namespace AltaLia.EReceipt.SharedModels.Receipt.Filters
{
    public class InternalFilterReceiptsResultModel : FilterReceiptsModel
    {
        public List<InternalFilterReceiptItem> Receipts { get; set; }
        public int TotalCount { get; set; }

        /// <summary>
        /// Starts with an empty list and a zero count, so callers can add items without a null
        /// check.
        /// </summary>
        public InternalFilterReceiptsResultModel()
        {
            Receipts = new List<InternalFilterReceiptItem>();
            TotalCount = 0;
        }

        /// <summary>
        /// Copies the fiscal number part, registrar numbers, From/To and Skip/Take from filter and
        /// starts with no items; a null filter throws.
        /// </summary>
        public InternalFilterReceiptsResultModel(FilterReceiptsModel filter)
        {
            Receipts = new List<InternalFilterReceiptItem>();
            TotalCount = 0;
            FiscalNumberPart = filter.FiscalNumberPart;
            RegistrarFiscalNumbers = filter.RegistrarFiscalNumbers;
            From = filter.From;
            To = filter.To;
            Skip = filter.Skip;
            Take = filter.Take;
        }
    }
}
