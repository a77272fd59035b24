/*
 * Builds a complete OldCreateReceiptModel that Swashbuckle's IExamplesProvider hook returns as the
 * example body for that type. It has four payments, each with a different PaymentType, and two
 * products. The amounts are chosen so that line totals, the rounding amount, the payment sums and
 * the discount total all agree, which lets a reader check each figure against the others. Because
 * PaymentType is imported statically, enum members such as Cash and Cashless can be written
 * without their type name. Nothing is shared between calls; the only state is the object each call
 * builds.
 */
using static AltaLia.Prro.Documents.Enums.PaymentType;
using Swashbuckle.AspNetCore.Filters;
using AltaLia.EReceipt.Models.BackwardCompatibility;
using System;
using System.Collections.Generic;

namespace AltaLia.EReceipt.WebApi.Examples;

/// <summary>
/// Sample sale body in the backward-compatible format, shown in the Swagger documentation.
/// </summary>
public class CreateReceiptModelExample : IExamplesProvider<OldCreateReceiptModel>
{
    /// <summary>
    /// Because the member is expression-bodied, each call builds a new object graph, and
    /// PosTransactionDate is read from the clock at that moment. The fields filled in depend on the
    /// payment type. Cash and direct debit entries carry only a name, an empty TransactionCode and
    /// the amount. The cashless and transfer entries add bank, terminal, a masked card number,
    /// payment system and authorization code. The card payment alone also has a POS date, number
    /// and commission. The second product's Uktzed is a numeric literal above int's range, so that
    /// property cannot be an int.
    /// </summary>
    public OldCreateReceiptModel GetExamples() =>
        new()
        {
            TotalDiscount = 10.49m,
            TotalAmount = 83,
            NoRoundAmount = 83.10m,
            RoundSum = 0.10m,
            PaymentInfos = new()
            {
                new()
                {
                    // Payments add up to 25 + 20 + 33 + 5 = 83, which equals TotalAmount.
                    // Commission is not part of Paid.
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
                    PaymentFormName = "Платіжна карта",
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
                    // Line totals: 2 × 30.05 = 60.10, less 10 gives 50.10; 33.49 less 0.49 gives
                    // 33. Together that is 83.10 = NoRoundAmount, rounded down by RoundSum 0.10 to
                    // 83. The discounts add up to 10.49 = TotalDiscount.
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
