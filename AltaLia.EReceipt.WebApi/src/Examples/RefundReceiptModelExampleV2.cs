/*
 * Builds a RefundReceiptExtended for Swashbuckle's IExamplesProvider hook, repeating the amounts
 * of the extended sale sample so the two can be set side by side. Like the sale, it uses the
 * extended member names: Type, BankName, TerminalName, Code, TaxLetters, TotalPriceWithoutDiscount
 * and a string UKTZED. Every optional setting is assigned explicitly, with null, false or zero.
 * These cover email delivery, comment, part payment, prepayment fiscal number and rounding amount.
 * The body differs from the sale body mainly in FiscalNumber and in the payment names. The method
 * has no state, so every call returns a separate object.
 */
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.Models.BackwardCompatibility;
using Swashbuckle.AspNetCore.Filters;
using static AltaLia.Prro.Documents.Enums.PaymentType;

namespace AltaLia.EReceipt.WebApi.Examples;

/// <summary>
/// Sample refund body for the extended model. FiscalNumber holds instruction text that the user
/// must replace.
/// </summary>
public class RefundReceiptModelExampleV2 : IExamplesProvider<RefundReceiptExtended>
{
    /// <summary>
    /// Because the member is expression-bodied, each call creates a new graph, and the first card
    /// payment's PosTransactionDate is taken at that moment. TotalAmount 83 equals both the payment
    /// sum and the product TotalPrice sum of 50 + 33, so no RoundAmount is needed. A Commission of
    /// 2.3 appears only on the first card payment and is not counted in Paid. Cash and direct debit
    /// keep an empty TransactionCode and omit the bank and card details. ExciseLabels uses a
    /// target-typed new(), so the list type follows the property declaration.
    /// </summary>
    public RefundReceiptExtended GetExamples() =>
        new()
        {
            FiscalNumber = "ВВЕДІТЬ ФІСКАЛЬНИЙ НОМЕР", 
            IsNeedToSendReceiptFile = false,
            RecipientEmailAddress = null,
            Comment = null,
            NoRoundAmount = 0m,
            PartPayPercent = null,
            PartPaySum = null,
            PartPayType = null,
            PaymentInfos = new()
            {
                new()
                {
                    // Payments add up to 25 + 20 + 33 + 5 = 83 = TotalAmount. The electronic
                    // transfer is given as a second Cashless entry.
                    Type =  Cash,
                    TransactionCode = string.Empty,
                    Name = "Готівка",
                    Paid = 25m,
                },
                new()
                {
                    Type = Cashless,
                    Paid = 20,
                    BankName = "ПриватБанк",
                    TerminalName = "S12203C2",
                    Name = "Платіжна картка",
                    CardNumber = "4102XXXXXXXX0421",
                    PaymentSystemName = "VISA",
                    AuthorizationCode = "188690",
                    TransactionCode = "052478348703",
                    PosTransactionDate = DateTime.Now,
                    Commission = 2.3m,
                    PosTransactionNumber = "145966985",
                },
                new()
                {
                    Type = Cashless,
                    Paid = 33,
                    BankName = "ПриватБанк",
                    TerminalName = "S12203C2",
                    Name = "Переказ з поточного рахунку",
                    CardNumber = "4102XXXXXXXX0421",
                    PaymentSystemName = "VISA",
                    AuthorizationCode = "188690",
                    TransactionCode = "052478348703"
                },
                new()
                {
                    Type = DirectDebit,
                    TransactionCode = string.Empty,
                    Paid = 5,
                    Name = "Прямий дебет"
                }
            },
            PrepaymentFiscalNumber = null,
            Products = new()
            {
                new()
                {
                    // 2 × 30 = 60, less 10 gives 50; 33.49 less 0.49 gives 33. The total is 83 and
                    // the discounts add up to 10.49 = TotalDiscount.
                    Barcode = "4820079870689",
                    Code = "1",
                    Comment = null,
                    Discount = 10,
                    Quantity = 2,
                    Name = "Круасани з абрикосовим джемом",
                    TotalPrice = 50m,
                    TotalPriceWithoutDiscount = 60m,
                    TaxLetters = "А",
                    Price = 30
                },
                new()
                {
                    Code = "2",
                    Barcode = "4820004162094",
                    Comment = null,
                    UKTZED = "2710124512",
                    Discount = 0.49m,
                    Quantity = 1,
                    Name = "Горілка",
                    TotalPrice = 33,
                    TotalPriceWithoutDiscount = 33.49m,
                    TaxLetters = "М",
                    Price = 33.49m,
                    ExciseLabels = new() { "AATE508932" }
                }
            },
            RoundAmount = null,
            TotalAmount = 83m,
            TotalCommission = 0m,
            TotalDiscount = 10.49m
        };
}
