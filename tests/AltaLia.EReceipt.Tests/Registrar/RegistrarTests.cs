/*
 * Runs a registrar from RegistrarTestBase through a shift: opening, a sale, cash moves, and X and
 * Z reports. Each step is checked both in the registrar's answers and in the SQLite storage, and
 * the fiscal server's refusals come back as PrroServerException with its ErrorCode.
 */
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Exceptions;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto.Enums;
using Xunit;

namespace AltaLia.EReceipt.Tests.Registrar;

public class RegistrarTests : RegistrarTestBase
{
    [Fact]
    public async Task OpenShift_IsStoredAndCannotBeOpenedTwice()
    {
        var shiftId = await _registrar.OpenShift();

        Assert.Equal(ShiftState.Opened, _registrar.GetCurrentState().CurrentShiftState);
        // The shift id the server returned is the one stored as the register's last shift.
        Assert.Equal(shiftId, (await _storage.GetLastShiftForPrro(_registrar.CurrentRegistrarInfo.FiscalNumber)).ShiftId);
        var refusal = await Assert.ThrowsAsync<PrroServerException>(() => _registrar.OpenShift());
        Assert.Equal(ErrorCode.ShiftAlreadyOpened, refusal.ErrorCode);
    }

    [Fact]
    public async Task Sale_GetsFiscalNumberAndIsStored()
    {
        await _registrar.OpenShift();

        var fiscalNumber = await _registrar.CreateReceipt(Sale());

        var stored = (ReceiptBase)await _registrar.GetReceiptByFiscalNumber(_registrar.CurrentRegistrarInfo.FiscalNumber, fiscalNumber);
        Assert.False(string.IsNullOrEmpty(fiscalNumber));
        Assert.Equal(fiscalNumber, stored.Head.FiscalNumber);
        Assert.Equal(2, stored.Body.Count);
        // The expected sums fit tax held inside the price: 120 × 20 / 120 = 20 for bread and 50 ×
        // 5 / 105 ≈ 2.38 for water.
        Assert.Equal(new[] { 20m, 2.38m }, stored.Tax.Select(t => t.Sum));
    }

    [Fact]
    public async Task CashInThenXReport_ShowsTheShiftTotals()
    {
        await _registrar.OpenShift();
        await _registrar.CashIn(200m, null);
        await _registrar.CreateReceipt(Sale());

        var report = (ZReportContent)await _registrar.XReport();

        Assert.Equal(200m, report.Body.ServiceInput);
        Assert.Equal(170m, report.Sales.Sum);
        Assert.Equal(100m, report.Sales.GetTotalCash());
        // 200 brought in plus the 100 the sale paid in cash gives 300, and the 70 paid by card
        // does not add to the cash.
        Assert.Equal(300m, await _registrar.GetCashCurrentValue());
    }

    [Fact]
    public async Task CloseShift_RegistersZReportMatchingTheShift()
    {
        var shiftId = await _registrar.OpenShift();
        await _registrar.CreateReceipt(Sale());
        await _registrar.CashOut(100m, null);

        Assert.Equal(shiftId, await _registrar.CloseShift());

        var shift = await _storage.GetLastShiftForPrro(_registrar.CurrentRegistrarInfo.FiscalNumber);
        var report = (ZReportContent)(await _storage.GetReceiptsByShift(shift.Id)).Single(r => r.Type == XmlEntityType.ZReport).ToRegistrarEntry();
        Assert.NotNull(shift.ClosedAt);
        // The 100 cash from the sale less the 100 taken out leaves 0.
        Assert.Equal(decimal.Zero, shift.FinishBalance);
        Assert.False(string.IsNullOrEmpty(report.Head.FiscalNumber));
        // One sale of 170 and 100 taken out, read from the registered Z report.
        Assert.Equal((170m, 1u, 100m), (report.Sales.Sum, report.Sales.OrdersCount, report.Body.ServiceOutput));
        Assert.Equal(ShiftState.Closed, _registrar.GetCurrentState().CurrentShiftState);
    }

    [Fact]
    public async Task Sale_WithNoOpenShift_IsRefused()
    {
        // There is no OpenShift call, so the sale is refused with ShiftNotOpened.
        var refusal = await Assert.ThrowsAsync<PrroServerException>(() => _registrar.CreateReceipt(Sale()));

        Assert.Equal(ErrorCode.ShiftNotOpened, refusal.ErrorCode);
    }
}
