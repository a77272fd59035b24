using AltaLia.Prro.Documents.Enums;

namespace AltaLia.Prro.Core.Models.Receipt;

/// <summary>
/// A sale as the register is asked to make it: the goods, the payments and the totals.
/// </summary>
public class CreateReceiptModel
{
    public List<FiscalProduct> Products { get; set; }
    public List<FiscalPayment> PaymentInfos { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal TotalDiscount { get; set; }
    public decimal? TotalCommission { get; set; }
    public decimal? NoRoundAmount { get; set; }
    public decimal? RoundAmount { get; set; }
    public string Comment { get; set; }
    public PartPayType? PartPayType { get; set; }
    public decimal? PartPaySum { get; set; }
    public decimal? PartPayPercent { get; set; }
    public string PrepaymentFiscalNumber { get; set; }
}

/// <summary>
/// A refund of the sale with the given fiscal number.
/// </summary>
public class RefundReceiptModel : CreateReceiptModel
{
    public string FiscalNumber { get; set; }
}

public class FiscalProduct
{
    public string Code { get; set; }
    public string Barcode { get; set; }
    public string UKTZED { get; set; }
    public string Name { get; set; }
    public string Comment { get; set; }
    public decimal Quantity { get; set; }
    public decimal Price { get; set; }
    public decimal Discount { get; set; }
    public decimal TotalPrice { get; set; }
    public decimal TotalPriceWithoutDiscount { get; set; }
    public string TaxLetters { get; set; }
    public List<string> ExciseLabels { get; set; }
}

/// <summary>
/// One payment of a receipt; Type is the payment form code (see PaymentType).
/// </summary>
public class FiscalPayment
{
    public int Type { get; set; }
    public string Name { get; set; }
    public decimal Paid { get; set; }
    public decimal? PayOut { get; set; }
    public decimal? Commission { get; set; }
    public string BankName { get; set; }
    public string TerminalName { get; set; }
    public string CardNumber { get; set; }
    public string PaymentSystemName { get; set; }
    public string AuthorizationCode { get; set; }
    public string TransactionCode { get; set; }
    public DateTime? PosTransactionDate { get; set; }
    public string PosTransactionNumber { get; set; }
}
