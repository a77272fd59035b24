/*
 * Holds the values for a PRRO document: tax ids, business unit name and address, payment system
 * name, a group of Is-named fields for type and purpose, signer details and KATOTTG. Every
 * property is a string, including the flag-like ones, so all formatting happens before assignment.
 */
namespace AltaLia.EReceipt.Models.DocumentsBuilder
{
    public class Prro
    {
        public string TIN { get; set; }
        public string IPN { get; set; }
        public string Name { get; set; }
        public string BuId { get; set; }
        public string BuName { get; set; }
        public string BuAddress { get; set; }
        public string PaymentSystemName { get; set; }
        public string IsStationary { get; set; }
        public string IsMovable { get; set; }
        public string IsSelfCheckout { get; set; }
        public string IsInternetSales { get; set; }
        public string NotWorking { get; set; }
        public string Working { get; set; }
        public string WorkingWithReservePrro { get; set; }
        public string IsRegistration { get; set; }
        public string IsCancelRegistration { get; set; }
        public string IsReregistration { get; set; }
        public string IsResumptionWork { get; set; }
        public string IsChanges { get; set; }
        /// <summary>
        /// A single string rather than a collection, so any list of items must be joined into one
        /// text before it is stored here.
        /// </summary>
        public string PrroItems { get; set; }
        public string IsIndividual { get; set; }
        public string IsEntities { get; set; }
        public string SignerTaxNumber { get; set; }
        public string SignerName { get; set; }
        public string SigningDate { get; set; }
        public string KATOTTG { get; set; }
    }
}
