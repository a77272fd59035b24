/*
 * Holds the values for a cashier document. Every property is a string, including CreatedAt,
 * SigningDate and the Is-named ones, so values arrive already formatted.
 */
namespace AltaLia.EReceipt.Models.DocumentsBuilder
{
    public class Cashier
    {
        public string CreatedAt { get; set; }
        public string Number { get; set; }
        public string TIN { get; set; }
        public string Name { get; set; }
        public string Cashiers { get; set; }
        public string IsIndividual { get; set; }
        public string IsEntities { get; set; }
        public string SignerTaxNumber { get; set; }
        public string SignerName { get; set; }
        public string SigningDate { get; set; }
    }
}
