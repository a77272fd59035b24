/*
 * Finds a receipt by company and order tax number.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class SearchReceiptModel
    {
        public Guid CompanyId { get; set; }

        public string OrderTaxNum { get; set; }
    }
}
