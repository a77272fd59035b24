/*
 * Builds a complete OldRefundModel for Swashbuckle's IExamplesProvider hook. Its payments and
 * products carry the same values as the backward-compatible sale sample, so a sale and its refund
 * line up entry by entry. Only FiscalNumber sets it apart from the sale body. The amounts are
 * arranged so that the product totals, the rounding difference, the payments and the discount
 * total agree with one another. PaymentType is imported statically so enum members can be written
 * bare. The method keeps no state between calls and returns a new object every time.
 */
using static AltaLia.Prro.Documents.Enums.PaymentType;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;
using AltaLia.EReceipt.Models.BackwardCompatibility;

namespace AltaLia.EReceipt.WebApi.Examples;

/// <summary>
/// Sample refund body in the backward-compatible format. FiscalNumber is a text prompt for the user
/// to replace, not a real number.
/// </summary>
public class RefundModelExample : IExamplesProvider<OldRefundModel>
{
    /// <summary>
    /// Each call builds a fresh instance, so the card payment's PosTransactionDate holds the time
    /// of that call. RoundSum 0.1m and NoRoundAmount 83.1m equal the sale sample's 0.10m and 83.10m
    /// in value. A .NET decimal keeps the scale of its literal, though, so they are stored with one
    /// fractional digit instead of two. The cash and direct-debit entries leave TransactionCode
    /// empty and omit the bank and card details. The second product's Uktzed is a numeric literal
    /// too large for int, so that property cannot be declared as int.
    /// </summary>
    public OldRefundModel GetExamples() =>
        new()
        {
            FiscalNumber = "ВКАЖІТЬ ФІСКАЛЬНИЙ НОМЕР",
            TotalDiscount = 10.49m,
            TotalAmount = 83,
            RoundSum = 0.1m,
            NoRoundAmount = 83.1m,
            PaymentInfos = new()
            {
                new()
                {
                    // Refund payments add up to 25 + 20 + 33 + 5 = 83 = TotalAmount. The amounts
                    // repeat the sale sample.
                    PaymentType = Cash,
                    PaymentFormName = "Готівка",
                    TransactionCode = string.Empty,
                    Paid = 25m
                },
                new()
                {
                    PaymentType = Cashless,
                    Paid = 20,
                    BankId = "ПриватБанк",
                    TerminalId = "S12203C2",
                    PaymentName = "Платіжна картка",
                    CardNumber = "4102XXXXXXXX0421",
                    PaymentSystem = "VISA",
                    AuthorizationId = "188690",
                    TransactionCode = "052478348703",
                    PosTransactionDate = DateTime.Now,
                    Commission = 2.3m,
                    PosTransactionNumber = "145966985",
                },
                new()
                {
                    PaymentType = ElectronicMoneyTransfer,
                    Paid = 33,
                    BankId = "ПриватБанк",
                    TerminalId = "S12203C2",
                    PaymentName = "Переказ з поточного рахунку",
                    CardNumber = "4102XXXXXXXX0421",
                    PaymentSystem = "VISA",
                    AuthorizationId = "188690",
                    TransactionCode = "052478348703"
                },
                new()
                {
                    PaymentType = DirectDebit,
                    TransactionCode = string.Empty,
                    Paid = 5,
                    PaymentFormName = "Прямий дебет"
                }
            },
            Products = new()
            {
                new()
                {
                    // 60.10 less 10 gives 50.10; 33.49 less 0.49 gives 33. Together that is 83.10
                    // = NoRoundAmount, rounded by 0.1 down to TotalAmount 83.
                    Id = 1,
                    Barcode = "4820079870689",
                    Price = 30.05m,
                    TaxGroup = "А",
                    Name = "Круасани з абрикосовим джемом",
                    Quantity = 2,
                    Discount = 10,
                    FullPrice = 60.10m,
                    TotalPrice = 50.10m
                },
                new()
                {
                    Id = 2,
                    Price = 33.49m,
                    Barcode = "4820004162094",
                    TaxGroup = "М",
                    Uktzed = 2710124512,
                    Name = "Горілка",
                    Quantity = 1,
                    Discount = .49m,
                    FullPrice = 33.49m,
                    TotalPrice = 33,
                    ExciseLabels = new List<string>
                    {
                        "AATE508932"
                    }
                }
            }
        };
}
