/*
 * Checks the shift arithmetic extensions on Z report data, and the UKTZED code validator against
 * one valid code and three invalid ones.
 */
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Documents.Utils;
using AltaLia.Prro.Dto.Shift;
using Xunit;

namespace AltaLia.EReceipt.Tests.Prro;

public class RulesTests
{
    /// <summary>
    /// A shift with one sale: bread 120.00 under VAT 20% (А) and a bottle 50.00 under excise 5% only
    /// (Б), paid 100.00 in cash and 70.00 by card; 10.00 refunded in cash; 200.00 deposited and
    /// 30.00 issued.
    /// </summary>
    [Fact]
    public void CashAndSumWithoutVatOfAShift()
    {
        var report = new ZReportContent
        {
            Sales = new ZReportPay
            {
                Sum = 170m,
                PayForms = new List<ZReportPayForm> { new() { Code = 0, Name = "ГОТІВКА", Sum = 100m }, new() { Code = 1, Name = "КАРТКА", Sum = 70m } },
                Taxes = new List<ZReportTax>
                {
                    new() { Type = 0, Letter = "А", Percent = 20m, SourceSum = 120m, Sum = 20m },
                    new() { Type = 1, Letter = "Б", Percent = 5m, SourceSum = 50m, Sum = 2.38m }
                }
            },
            Refunds = new ZReportPay { Sum = 10m, PayForms = new List<ZReportPayForm> { new() { Code = 0, Name = "ГОТІВКА", Sum = 10m } } },
            Body = new ZReportBody { ServiceInput = 200m, ServiceOutput = 30m }
        };

        // Only the cash form (code 0) counts, so the result is 100 and the 70 paid by card is left
        // out.
        Assert.Equal(100m, report.Sales.GetTotalCash());
        // The expected values match Sum minus the source sum of VAT taxes: 170 − 120 = 50 for
        // sales, and 10 − 0 = 10 for refunds, which have no tax rows.
        Assert.Equal(50m, report.Sales.GetSumWithoutTaxVat());
        Assert.Equal(10m, report.Refunds.GetSumWithoutTaxVat());
        // 500 initial + 100 cash sales − 10 cash refund + 200 deposited − 30 issued = 760.
        Assert.Equal(760m, new ShiftEntity { InitialBalance = 500m }.GetShiftTotalCash(report));
    }

    [Fact]
    public void UktzedValidatorRefusesBadCodes()
    {
        Assert.True(UktzedValidator.IsValid("0101210000"));
        // Ten digits yet refused, so the validator checks more than length and digits.
        Assert.False(UktzedValidator.IsValid("7701000000"));
        // Only nine digits.
        Assert.False(UktzedValidator.IsValid("010121000"));
        // A letter among the digits.
        Assert.False(UktzedValidator.IsValid("01012A0000"));
    }
}
