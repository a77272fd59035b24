/*
 * Builds a CreateReceiptExtended for Swashbuckle's IExamplesProvider hook, using the same amounts
 * as the backward-compatible sale sample so the two bodies can be compared. The extended shape
 * renames members: payments use Type, BankName, TerminalName, PaymentSystemName and
 * AuthorizationCode, and products use a string Code, TaxLetters, TotalPriceWithoutDiscount and a
 * string UKTZED. Optional settings are written out explicitly with null, false or zero. These
 * include email delivery, the comment, the part-payment fields, the prepayment fiscal number and
 * the rounding amount. The method keeps no state, so every call returns an independent object.
 */
using AltaLia.EReceipt.Models;
using Swashbuckle.AspNetCore.Filters;
using static AltaLia.Prro.Documents.Enums.PaymentType;

namespace AltaLia.EReceipt.WebApi.Examples;

/// <summary>
/// Sample sale body for the extended model in the Swagger documentation, carrying the same payments
/// and products as the older example.
/// </summary>
public class CreateReceiptModelExampleV2 : IExamplesProvider<CreateReceiptExtended>
{
    /// <summary>
    /// Each call builds a new instance, and the card entry's PosTransactionDate takes the current
    /// time. The 33 paid by transfer in the older sample appears here as a second Cashless entry
    /// named "Карта.2", since this body sets Type directly. ExciseLabels uses a target-typed new(),
    /// so the collection type comes from the property declaration. TotalAmount 83 matches both the
    /// payment sum and the product TotalPrice sum of 50 + 33. TotalDiscount matches the per-product
    /// discounts of 10 + 0.49. Only the first payment carries a Commission, and it is not included
    /// in Paid.
    /// </summary>
    public CreateReceiptExtended GetExamples() =>
        new()
        {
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
                    // Paid amounts 25 + 20 + 33 + 5 add up to TotalAmount 83. PosTransactionDate
                    // is set to the current time each time the example is built.
                    Type =  Cash,
                    Name = "Продаж",
                    TransactionCode = string.Empty,
                    Paid = 25m,
                },
                new()
                {
                    Type = Cashless,
                    Paid = 20,
                    BankName = "ПриватБанк",
                    TerminalName = "S12203C2",
                    Name = "Карта.1",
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
                    Name = "Карта.2",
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
                    Name = "Подарунковий Сертифікат"
                }
            },
            PrepaymentFiscalNumber = null,
            Products = new()
            {
                new()
                {
                    // Here prices are whole numbers: 2 × 30 = 60, less 10 gives 50; 33.49 less
                    // 0.49 gives 33. The sum is 83 with no rounding, so RoundAmount stays null.
                    // Discounts add up to 10.49.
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
