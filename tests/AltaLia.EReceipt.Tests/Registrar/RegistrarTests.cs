using AltaLia.EReceipt.DataAccess;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Tests.Signing;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Exceptions;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto.Enums;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace AltaLia.EReceipt.Tests.Registrar;

/// <summary>
/// Each test starts its own fiscal server stand-in and company database, and works through a
/// registrar signed in with a key of a taxpayer (EDRPOU 34554363) that the stand-in's data file knows.
/// </summary>
public class RegistrarTests : IAsyncLifetime
{
    private const string Password = "Пароль-1";
    private readonly string _companyId = Guid.NewGuid().ToString();
    private readonly string _keyPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.p12");
    private WebApplication _fiscalServer;
    private PrroSqLiteStorage _storage;
    private ProgramRegistrar _registrar;

    public async Task InitializeAsync()
    {
        _fiscalServer = FiscalServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await _fiscalServer.StartAsync();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["UseMsSql"] = "false",
            ["FiscalServer:Url"] = $"{_fiscalServer.Urls.First()}/fs"
        }).Build();
        Assert.True(await new DatabaseEditor(configuration, NullLogger<DatabaseEditor>.Instance).CreateCompanyDatabase(_companyId));
        _storage = new PrroSqLiteStorage(configuration);
        _registrar = new ProgramRegistrar(_storage, configuration);

        await File.WriteAllBytesAsync(_keyPath, TestKeys.Pkcs12("Тестовий Касир", "34554363", Password));
        Assert.True(_registrar.Login(_keyPath, Password, 1));
        var businessUnit = (await _registrar.GetBusinessUnits(_companyId)).Single();
        await _registrar.Initialize(new ProgramRegistrarInitParameters
        {
            CompanyId = _companyId,
            BusinessUnit = businessUnit,
            Information = businessUnit.PrroInfos[0],
            TaxDefinitions = new List<TaxDefinition>
            {
                new() { Letter = 'А', Name = "ПДВ", Percent = 20, Type = TaxType.Tax },
                new() { Letter = 'Б', Name = "Акциз", Percent = 5, Type = TaxType.Excise }
            },
            UserId = Guid.NewGuid().ToString()
        });
    }

    public async Task DisposeAsync()
    {
        _registrar.Dispose();
        File.Delete(_keyPath);
        await _fiscalServer.DisposeAsync();
    }

    /// <summary>
    /// Bread 120.00 under VAT (А) and water 50.00 under excise (Б), paid 100.00 in cash and 70.00 by card.
    /// </summary>
    private static CreateReceiptModel Sale() => new()
    {
        TotalAmount = 170m,
        Products = new List<FiscalProduct>
        {
            new() { Code = "1", Name = "Хліб", Quantity = 2, Price = 60m, TotalPrice = 120m, TaxLetters = "А" },
            new() { Code = "2", Name = "Вода", Quantity = 1, Price = 50m, TotalPrice = 50m, TaxLetters = "Б" }
        },
        PaymentInfos = new List<FiscalPayment>
        {
            new() { Type = PaymentType.Cash, Name = "Готівка", Paid = 100m },
            new() { Type = PaymentType.Сashless, Name = "Картка", Paid = 70m }
        }
    };

    [Fact]
    public async Task OpenShift_IsStoredAndCannotBeOpenedTwice()
    {
        var shiftId = await _registrar.OpenShift();

        Assert.Equal(ShiftState.Opened, _registrar.GetCurrentState().CurrentShiftState);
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
        Assert.Equal(decimal.Zero, shift.FinishBalance);
        Assert.False(string.IsNullOrEmpty(report.Head.FiscalNumber));
        Assert.Equal((170m, 1u, 100m), (report.Sales.Sum, report.Sales.OrdersCount, report.Body.ServiceOutput));
        Assert.Equal(ShiftState.Closed, _registrar.GetCurrentState().CurrentShiftState);
    }

    [Fact]
    public async Task Sale_WithNoOpenShift_IsRefused()
    {
        var refusal = await Assert.ThrowsAsync<PrroServerException>(() => _registrar.CreateReceipt(Sale()));

        Assert.Equal(ErrorCode.ShiftNotOpened, refusal.ErrorCode);
    }
}
