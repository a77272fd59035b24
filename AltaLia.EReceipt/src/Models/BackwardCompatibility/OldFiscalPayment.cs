/*
 * Describes one payment line in the older receipt request layout. The receipt and refund
 * conversions copy its fields into FiscalPayment, mostly under new names such as BankId to
 * BankName and AuthorizationId to AuthorizationCode.
 */
namespace AltaLia.EReceipt.Models.BackwardCompatibility
{
    public class OldFiscalPayment
    {
        public int PaymentType { get; set; }

        public string PaymentFormName { get; set; }

        public decimal Paid { get; set; }

        /// <summary>
        /// Net amount the payment leaves after change: Paid minus PayOut, with a null PayOut
        /// counted as zero. For example, Paid 200 with PayOut 35 gives 165. It is computed on each
        /// read and is not stored.
        /// </summary>
        public decimal TotalPay => Paid - (PayOut ?? 0);

        /// <summary>
        /// Сдача
        /// </summary>
        public decimal? PayOut { get; set; }

        /// <summary>
        /// Copied into BankName, as TerminalId is copied into TerminalName.
        /// </summary>
        public string BankId { get; set; }

        public string TerminalId { get; set; }

        public string PaymentName { get; set; }

        #region credit card

        public string CardNumber { get; set; }

        public string PaymentSystem { get; set; }

        public string AuthorizationId { get; set; }

        #endregion

        #region online acquiring

        public string TransactionCode { get; set; }

        public System.DateTime? PosTransactionDate { get; set; }

        public string PosTransactionNumber { get; set; }

        public decimal? Commission { get; set; }

        #endregion
    }
}
