/*
 * Describes one payment on a receipt: its type code and form name, amounts given and remaining,
 * and card terminal transaction details with commission.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class ReceiptPay
    {
        public uint TypeOfPayment { get; set; }

        public string PayFormNm { get; set; }

        /// <summary>
        /// Read-only mirror of TypeOfPayment, so changing the form code means setting
        /// TypeOfPayment; a type of 1 gives PayFormCd 1.
        /// </summary>
        public int PayFormCd => (int)TypeOfPayment;

        public decimal? Sum { get; set; }

        public decimal? Provided { get; set; }

        public decimal? Remains { get; set; }

        public string PaymentSystem { get; set; }

        public string TransactionCode { get; set; }

        public string BankId { get; set; }

        public string TerminalId { get; set; }

        public string PaymentName { get; set; }

        public string CardNumber { get; set; }

        public string AuthorizationId { get; set; }

        public DateTime? PosTransactionDate { get; set; }

        public string PosTransactionNumber { get; set; }

        public decimal? Commission { get; set; }
    }
}
