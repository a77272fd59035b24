/*
 * Drives the registrar from RegistrarTestBase through full shifts against the fiscal server. The
 * tests cover refunding a sale and an unknown number, cancelling the last receipt, working offline
 * until the server returns, restoring receipts into another registrar, and a periodic report over
 * two shifts. Most tests open a shift first and close it at the end; totals are checked on X
 * reports and on stored receipts. The expected totals treat each Sale() as 170, with 100 of it in
 * cash.
 */
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Exceptions;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using Xunit;

namespace AltaLia.EReceipt.Tests.Registrar;

/// <summary>
/// Refunds, storno, offline work, restore from the server and the periodic report.
/// </summary>
public class RegistrarRefundsOfflineRestoreTests : RegistrarTestBase
{
    /// <summary>
    /// The fiscal number of the registrar in use, needed for every lookup by receipt number.
    /// </summary>
    private long FiscalNumber => _registrar.CurrentRegistrarInfo.FiscalNumber;

    /// <summary>
    /// Water 50.00 back in cash.
    /// </summary>
    private static RefundReceiptModel Refund(string saleFiscalNumber) => new()
    {
        FiscalNumber = saleFiscalNumber,
        TotalAmount = 50m,
        Products = new List<FiscalProduct> { new() { Code = "2", Name = "Вода", Quantity = 1, Price = 50m, TotalPrice = 50m, TaxLetters = "Б" } },
        PaymentInfos = new List<FiscalPayment> { new() { Type = PaymentType.Cash, Name = "Готівка", Paid = 50m } }
    };

    [Fact]
    public async Task Refund_OfASoldReceipt_IsRegisteredAndCountedInTheShift()
    {
        await _registrar.OpenShift();
        var sale = await _registrar.CreateReceipt(Sale());

        // RefundReceipt returns the refund's own fiscal number, which is then read back as a
        // receipt.
        var refund = (ReceiptBase)await _registrar.GetReceiptByFiscalNumber(FiscalNumber, await _registrar.RefundReceipt(Refund(sale)));

        // The refund must point back at the sale through RefundNumber.
        Assert.Equal((CheckDocumentSubType.ReturnGoods, sale), (refund.Head.DocumentSubType, refund.Head.RefundNumber));
        var report = (ZReportContent)await _registrar.XReport();
        // One refund of 50, all in cash, shows in the open shift's X report.
        Assert.Equal((50m, 1u, 50m), (report.Refunds.Sum, report.Refunds.OrdersCount, report.Refunds.GetTotalCash()));
        await _registrar.CloseShift();
    }

    [Fact]
    public async Task Refund_NamingAnUnknownFiscalNumber_IsRefused()
    {
        await _registrar.OpenShift();

        // No sale has this number, so the server rejects the document with a validation error
        // code.
        var refusal = await Assert.ThrowsAsync<PrroServerException>(() => _registrar.RefundReceipt(Refund("999999")));

        Assert.Equal(ErrorCode.DocumentValidation, refusal.ErrorCode);
    }

    [Fact]
    public async Task Storno_OfTheLastReceipt_CancelsItAndLeavesItOutOfTheShiftTotals()
    {
        await _registrar.OpenShift();
        await _registrar.CreateReceipt(Sale());
        var last = await _registrar.CreateReceipt(Sale());

        // Cancelling returns a non-empty result. The receipt is then flagged Canceled in storage,
        // and only the first sale, 170 in one order, stays in the totals.
        Assert.False(string.IsNullOrEmpty(await _registrar.CancelReceiptByFiscalNumber(last)));

        Assert.True((await _storage.GetReceiptByFiscalNumber(FiscalNumber, last)).Canceled);
        var report = (ZReportContent)await _registrar.XReport();
        Assert.Equal((170m, 1u), (report.Sales.Sum, report.Sales.OrdersCount));
        await _registrar.CloseShift();
    }

    [Fact]
    public async Task Receipt_MadeOffline_IsSentWhenTheServerIsBack()
    {
        await _registrar.OpenShift();
        var url = _configuration["FiscalServer:Url"];
        // The server URL is switched to an address the test expects no answer from, so the next
        // receipt is made offline and kept unsent.
        _configuration["FiscalServer:Url"] = "http://127.0.0.1:9/fs";

        var fiscalNumber = await _registrar.CreateReceipt(Sale());

        Assert.Equal(WorkMode.Offline, _registrar.CurrentWorkMode);
        Assert.False((await _storage.GetReceiptByFiscalNumber(FiscalNumber, fiscalNumber)).Uploaded);
        // With the real URL back, the next operation, a cash-in of 10, returns the registrar to
        // online and uploads the held receipt.
        _configuration["FiscalServer:Url"] = url;
        await _registrar.CashIn(10m, null);
        Assert.Equal(WorkMode.Online, _registrar.CurrentWorkMode);
        Assert.True((await _storage.GetReceiptByFiscalNumber(FiscalNumber, fiscalNumber)).Uploaded);
        await _registrar.CloseShift();
    }

    [Fact]
    public async Task RestoreByDate_BringsTheServersReceiptsIntoAnEmptyDatabase()
    {
        await _registrar.OpenShift();
        var sale = await _registrar.CreateReceipt(Sale());
        await _registrar.CloseShift();
        // A second registrar over a fresh storage on the same configuration restores what the
        // server holds for the last hour. Progress events are collected so the last one can be
        // checked as Done.
        var restoring = await NewRegistrar(new PrroSqLiteStorage(_configuration));
        var progress = new List<ProgressStatusModel>();
        restoring.RestoreReceiptStatus += progress.Add;

        await restoring.RestoreReceiptByDateFromServer(DateTime.Now.AddHours(-1), DateTime.Now);

        Assert.Equal(170m, ((ReceiptBase)await restoring.GetReceiptByFiscalNumber(FiscalNumber, sale)).Total.TotalSum);
        // The restored current shift is the closed shift of the first registrar.
        Assert.Equal(_registrar.CurrentShift.ShiftId, restoring.CurrentShift.ShiftId);
        Assert.NotNull(restoring.CurrentShift.ClosedAt);
        Assert.Equal(RestoreStatusType.Done, progress.Last().StatusType);
    }

    [Fact]
    public async Task PeriodicReport_SumsTheZReportsOfTwoShifts()
    {
        // Two shifts with one sale each.
        for (var i = 0; i < 2; i++)
        {
            await _registrar.OpenShift();
            await _registrar.CreateReceipt(Sale());
            await _registrar.CloseShift();
        }

        var report = await _registrar.GetPeriodicReport(new FilterReceiptsModel
        {
            From = DateTime.Now.AddHours(-1),
            To = DateTime.Now,
            RegistrarFiscalNumbers = new List<long> { FiscalNumber }
        });

        // Two shifts give 2 × 170 = 340 in two orders, and 2 × 100 = 200 in cash.
        Assert.Equal((2, 340m, 2u, 200m), (report.ShiftsCount, report.Sales.Sum, report.Sales.OrdersCount, report.Sales.GetTotalCash()));
    }
}
