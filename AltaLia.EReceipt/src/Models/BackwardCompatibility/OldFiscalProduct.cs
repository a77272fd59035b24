/*
 * Describes one product line in the older receipt request layout, which the conversions map onto
 * FiscalProduct. The validation attributes cap TaxGroup at two characters and require Uktzed, when
 * present, to be at least 1.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AltaLia.EReceipt.Models.BackwardCompatibility
{
    public class OldFiscalProduct
    {
        /// <summary>
        /// Converted to its decimal text to become FiscalProduct.Code.
        /// </summary>
        public int Id { get; set; }

        public string Barcode { get; set; }

        public string Name { get; set; }

        public decimal Price { get; set; }

        public decimal TotalPrice { get; set; }

        public decimal FullPrice { get; set; }

        public decimal Discount { get; set; }

        public decimal Quantity { get; set; }

        [StringLength(2)]
        public string TaxGroup { get; set; }

        public IEnumerable<string> ExciseLabels { get; set; }

        /// <summary>
        /// A null Uktzed passes this range check; the value is still run through UktzedConverter
        /// during conversion.
        /// </summary>
        [Range(1, ulong.MaxValue)]
        public ulong? Uktzed { get; set; }
    }
}
