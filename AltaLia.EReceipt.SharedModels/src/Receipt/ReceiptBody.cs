/*
 * Holds one receipt line: product codes, name, unit, quantities and money values, tax and excise
 * codes with their percentages, excise labels and letters.
 */
using System.Collections.Generic;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class ReceiptBody
    {
        public string Code { get; set; }

        public string Barcode { get; set; }

        public string Uktzed { get; set; }

        public string Dkpp { get; set; }

        public string Name { get; set; }

        public string UnitCode { get; set; }

        public string UnitName { get; set; }

        /// <summary>
        /// The numeric fields are nullable, so a missing value stays distinct from zero.
        /// </summary>
        public decimal? Amount { get; set; }

        public decimal? Price { get; set; }

        public decimal? Discount { get; set; }

        public decimal? Cost { get; set; }

        public string TaxCode { get; set; }

        public decimal? TaxPrc { get; set; }

        public string ExciseCode { get; set; }

        public decimal? ExcisePrc { get; set; }

        public IEnumerable<string> ExciseLables { get; set; }

        public string Letters { get; set; }
    }
}
