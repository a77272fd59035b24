/*
 * Drives a cashier's fiscal work end to end over HTTP: opening and closing a shift, sales,
 * refunds, cancellation, cash in and out, X and Z reports, receipt rendering and export,
 * filtering, offline mode and refusals. xUnit builds a new instance for each test, so
 * InitializeAsync starts a fresh ApiFixture and signs in its cashier before every test, and
 * DisposeAsync tears it down afterwards. Most tests begin with OpenShiftAndSell and then read
 * results back through the report, receipt and support endpoints. The cashier's register is
 * addressed by fiscal number 4000000001 throughout.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.Models.BackwardCompatibility;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.EReceipt.SharedModels.Receipt.Filters;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.PrroState;
using Newtonsoft.Json;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebApi;

/// <summary>
/// The fiscal jobs of a cashier through the API, each test with its own API and fiscal server stand-in
/// (the stand-in remembers the register's shift), beginning behind the licence gate (ApiFixture.Cashier).
/// </summary>
public class FiscalTests : IAsyncLifetime
{
    /// <summary>
    /// Created per test instance, so no shift, receipt or setting carries over between tests.
    /// </summary>
    private readonly ApiFixture _api = new();
    private HttpClient _client = null!;
    private Guid _companyId;
    private string _userId = null!;

    public async Task InitializeAsync()
    {
        // The fixture must be started before Cashier() can hand out a signed-in client.
        await _api.InitializeAsync();
        (_client, _, var user) = await _api.Cashier();
        (_companyId, _userId) = (user.CompanyId!.Value, user.Id.ToString());
    }

    /// <summary>
    /// xUnit calls this after each test, releasing the API started in InitializeAsync.
    /// </summary>
    public Task DisposeAsync() => _api.DisposeAsync();

    /// <summary>
    /// Bread 120.00 under VAT (А) and water 50.50 under excise (Б), paid by card: a sum with kopecks
    /// beside the whole ones of the shift's other documents.
    /// </summary>
    private static CreateReceiptExtended Sale() => new()
    {
        TotalAmount = 170.5m,
        Products = new List<FiscalProduct>
        {
            new() { Code = "1", Name = "Хліб", Quantity = 2, Price = 60m, TotalPrice = 120m, TaxLetters = "А" },
            new() { Code = "2", Name = "Вода", Quantity = 2, Price = 25.25m, TotalPrice = 50.5m, TaxLetters = "Б" }
        },
        PaymentInfos = new List<FiscalPayment> { new() { Type = PaymentType.Cashless, Name = "Картка", Paid = 170.5m } }
    };

    /// <summary>
    /// Returns the sale's response body as a raw string. Tests use it as the receipt's fiscal
    /// number, both as a refund reference and as a header value.
    /// </summary>
    private async Task<string> OpenShiftAndSell()
    {
        Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync("api/Shift/Open")).StatusCode);
        var sale = await _client.PostAsJsonAsync("api/Receipt/Create/v2", Sale());
        Assert.Equal(HttpStatusCode.OK, sale.StatusCode);
        return await sale.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Uses Newtonsoft rather than System.Net.Http.Json for these models. The null-forgiving
    /// operator hides a null result, which appears only if the body is the literal null.
    /// </summary>
    private static async Task<T> Read<T>(HttpResponseMessage response) =>
        JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync())!;

    [Fact]
    public async Task Shift_Sale_XReport_Refund_Close_ZReportMatches()
    {
        var fiscalNumber = await OpenShiftAndSell();
        // The X report is taken before the refund, so it should show only the one sale of 170.50.
        var xReport = await Read<OldGetReportModel>(await _client.PostAsync("api/SalesReport/GetXReport", null));
        var refund = await _client.PostAsJsonAsync("api/Receipt/Refund/v2", new RefundReceiptExtended
        {
            FiscalNumber = fiscalNumber, TotalAmount = 60m,
            Products = new List<FiscalProduct> { new() { Code = "1", Name = "Хліб", Quantity = 1, Price = 60m, TotalPrice = 60m, TaxLetters = "А" } },
            PaymentInfos = new List<FiscalPayment> { new() { Type = PaymentType.Cashless, Name = "Картка", Paid = 60m } }
        });
        var close = await _client.GetAsync("api/Shift/Close");
        // The close response body is the closed shift's id, which is then posted as the Z report's
        // argument.
        var shiftId = await close.Content.ReadFromJsonAsync<long>();
        var zReport = await Read<OldGetReportModel>(await _client.PostAsJsonAsync("api/SalesReport/GetZReport", shiftId));

        Assert.Equal((170.5m, 1u), (xReport.SumReal.TotalSumReal, xReport.OrderCount));
        Assert.Equal(HttpStatusCode.OK, refund.StatusCode);
        Assert.Equal(HttpStatusCode.OK, close.StatusCode);
        // The Z report keeps the sale and the refund apart: 170.50 sold in one receipt, and 60.00
        // returned in one return receipt, rather than a netted 110.50.
        Assert.Equal((170.5m, 60m, 1u, 1u), (zReport.SumReal.TotalSumReal, zReport.SumReturn.TotalSumRet, zReport.OrderCount, zReport.OrderExpCount));
        // The refund changes no sales-side tax, so the tax total taken before it must still equal
        // the Z report's.
        Assert.Equal(xReport.SumReal.Tax.Sum(t => t.TaxTotal), zReport.SumReal.Tax.Sum(t => t.TaxTotal));
        Assert.False(string.IsNullOrEmpty(zReport.ReportTaxNumber));
    }

    [Fact]
    public async Task TxtXReport_LeavesACancelledReceiptOutOfTheTaxByReceipts()
    {
        // The shift ends up with two sales of Sale(): the first is kept, and the second is created
        // inline below and then cancelled.
        await OpenShiftAndSell();
        var storno = new HttpRequestMessage(HttpMethod.Post, "api/Receipt/Storno");
        // Storno takes the fiscal number of the receipt to cancel from a request header, not from
        // the body.
        storno.Headers.Add("fiscalNumber", await (await _client.PostAsJsonAsync("api/Receipt/Create/v2", Sale())).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await _client.SendAsync(storno)).StatusCode);

        var txt = await (await _client.PostAsJsonAsync("api/SalesReport/GetTxtXReport", new { PaperWidth = PaperWidth.Width80 })).Content.ReadFromJsonAsync<string>();
        // Keeps the report lines that start with the given label and takes the last
        // space-separated token of each, the printed amount. Labels are Ukrainian: tax from
        // turnover, and tax by receipts.
        string[] Sums(string line) => txt!.Split('\n').Where(l => l.StartsWith(line)).Select(l => l.Split(' ').Last()).ToArray();

        // The two tax amounts match one sale. Had the cancelled second sale been counted, they
        // would be higher.
        Assert.Equal(["20.00", "2.40"], Sums("СУМА ПОДАТКУ ВІД ОБОР"));
        Assert.Equal(Sums("СУМА ПОДАТКУ ВІД ОБОР"), Sums("СУМА ПОДАТКУ ПО ЧЕКАХ"));
    }

    [Fact]
    public async Task XReport_IsBuilt_ForAStoreWithNoFooterLines()
    {
        await OpenShiftAndSell();
        var settings = (await _client.GetFromJsonAsync<StoreSettingsModel>($"api/StoreSettings/Get/{_companyId}"))!;
        (settings.CompanyId, settings.FooterLines) = (_companyId, null);
        Assert.Equal(HttpStatusCode.OK, (await _client.PostAsJsonAsync("api/StoreSettings/CreateOrUpdate", settings)).StatusCode);

        var txt = await _client.PostAsJsonAsync("api/SalesReport/GetTxtXReport", new { PaperWidth = PaperWidth.Width80 });
        var jpg = await _client.PostAsJsonAsync("api/SalesReport/GetJpgXReport", new { PaperWidth = PaperWidth.Width80 });

        Assert.Equal((HttpStatusCode.OK, HttpStatusCode.OK), (txt.StatusCode, jpg.StatusCode));
    }

    [Fact]
    public async Task CashIn_ThenCashOut_ChangeTheTill()
    {
        // The status is not checked here. Cash operations only need the shift to be open.
        await _client.GetAsync("api/Shift/Open");

        var cashIn = await (await _client.PostAsJsonAsync("api/Cash/CashIn", 200m)).Content.ReadFromJsonAsync<CashStatus>();
        var cashOut = await (await _client.PostAsJsonAsync("api/Cash/CashOut", 50m)).Content.ReadFromJsonAsync<CashStatus>();
        var tooMuch = await _client.PostAsJsonAsync("api/Cash/CashOut", 500m);

        // The till starts at 0, so the cash-in of 200 moves it from 0 to 200, and the cash-out of
        // 50 moves it from 200 to 150.
        Assert.Equal((0m, 200m), (cashIn!.InitialBalance, cashIn.FinalBalance));
        Assert.Equal((200m, 150m), (cashOut!.InitialBalance, cashOut.FinalBalance));
        // 500 exceeds the 150 left in the till, so the API refuses with the InvalidValueNotEnough
        // error key.
        Assert.Contains("InvalidValueNotEnough", (await ApiFixture.Errors(tooMuch)).Keys);
    }

    [Fact]
    public async Task StoredReceipt_AsTxtAndJpg()
    {
        var fiscalNumber = await OpenShiftAndSell();
        // The stored receipt is looked up by both the register's fiscal number and the receipt's
        // fiscal number.
        var request = new { PRROFiscalNumber = 4000000001, ReceiptFiscalNumber = fiscalNumber, PaperWidth = PaperWidth.Width80 };

        var txt = await (await _client.PostAsJsonAsync("api/Receipt/GetTxt", request)).Content.ReadFromJsonAsync<string>();
        var jpg = await _client.PostAsJsonAsync("api/Receipt/GetJpg", request);
        var image = await jpg.Content.ReadAsByteArrayAsync();

        Assert.Contains($"ЧЕК № {fiscalNumber} ОНЛАЙН", txt);
        Assert.Contains("Хліб", txt);
        Assert.Equal("image/jpg", jpg.Content.Headers.ContentType!.MediaType);
        // FF D8 is the JPEG start-of-image marker, which confirms the body is a real JPEG and not
        // an error text.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Take(2));
    }

    [Fact]
    public async Task Receipts_AreExportedAsJpgInZip()
    {
        await OpenShiftAndSell();

        // The export runs in the background. The response body is the folder name, which is later
        // passed unescaped as the download path.
        var folder = await (await _client.PostAsJsonAsync("api/Receipt/GetJpgByFilter", new { Take = 10 })).Content.ReadAsStringAsync();
        ProgressStatusModel? progress;
        // Polls every 200 ms until the status leaves InProgress. There is no timeout, so a job
        // that never finishes hangs the test.
        do
        {
            await Task.Delay(200);
            progress = await _client.GetFromJsonAsync<ProgressStatusModel>("api/Receipt/GetProgress");
        } while (progress!.StatusType == RestoreStatusType.InProgress);
        // Waits a further 200 ms after the status changes before downloading the archive.
        await Task.Delay(200);
        var zip = await _client.GetAsync($"api/Receipt/DownloadFile?path={folder}");
        using var archive = new ZipArchive(await zip.Content.ReadAsStreamAsync());

        Assert.Equal(RestoreStatusType.Done, progress.StatusType);
        // Two JPEG entries are expected, although only one sale was made, so the export counts
        // more than sales.
        Assert.Equal(2, archive.Entries.Count);
    }

    [Fact]
    public async Task Receipts_AreFilteredByDateAndRegistrar()
    {
        var fiscalNumber = await OpenShiftAndSell();
        // Both bounds are relative to this moment: the sale lies just before it, and the upper
        // bound is an hour after.
        var now = DateTime.Now;

        async Task<InternalFilterReceiptsResultModel> Filter(DateTime from, long registrar) => await Read<InternalFilterReceiptsResultModel>(
            await _client.PostAsJsonAsync("api/Receipt/GetByFilter/v2", new { From = from, To = now.AddHours(1), RegistrarFiscalNumbers = new[] { registrar }, Take = 10 }));

        var found = await Filter(now.AddHours(-1), 4000000001);
        // The list holds entries of several kinds, so the sale is picked out by its fiscal number
        // and cast to ReceiptBase to reach its product lines.
        var sale = (ReceiptBase)found.Receipts.Single(r => r.RegistrarEntry.Head.FiscalNumber == fiscalNumber).RegistrarEntry;

        // As in the export test, the filter finds two documents for one sale.
        Assert.Equal(2, found.TotalCount);
        Assert.Equal(new[] { "Хліб", "Вода" }, sale.Body.Select(b => b.Name));
        // Filtering by another register finds nothing, and so does a window starting a minute from
        // now, which begins after the sale.
        Assert.Equal(0, (await Filter(now.AddHours(-1), 4000000002)).TotalCount);
        Assert.Equal(0, (await Filter(now.AddMinutes(1), 4000000001)).TotalCount);
    }

    [Fact]
    public async Task OfflineMode_IsSwitchedOn_SupportAsksTheServersState_AndBack()
    {
        var offline = await _client.PostAsync("api/PRRO/Offline", null);
        var offlineInfo = await _client.GetFromJsonAsync<PRROInfo>("api/PRRO/GetInfo");
        // A shift opened offline is open here, and on the server only once the offline package is sent.
        await _client.GetAsync("api/Shift/Open");
        var support = await _api.Support();
        var query = new GetPrroState { UserId = _userId, FiscalNumberPrro = 4000000001 };
        // The tax server's view and the local store's view of the same register are read through a
        // separate support client.
        var fromTax = await (await support.PostAsJsonAsync("api/Support/GetPRROStateFromTax", query)).Content.ReadFromJsonAsync<PrroStateEntity>();
        var stored = await (await support.PostAsJsonAsync("api/Support/GetPRROStateFromStorage", query)).Content.ReadFromJsonAsync<PrroStateEntity>();
        var online = await _client.PostAsync("api/PRRO/Online", null);
        var onlineInfo = await _client.GetFromJsonAsync<PRROInfo>("api/PRRO/GetInfo");

        Assert.Equal(HttpStatusCode.NoContent, offline.StatusCode);
        Assert.Equal(WorkMode.ManualOffline, offlineInfo!.Mode);
        Assert.Equal((ShiftState.Closed, ShiftState.Opened), (fromTax!.CurrentShiftState, stored!.CurrentShiftState));
        // The offline shift opening used up a local number only in storage, so the server still
        // reports a lower next number.
        Assert.True(fromTax.NextLocalNumber < stored.NextLocalNumber);
        Assert.Equal(HttpStatusCode.NoContent, online.StatusCode);
        Assert.Equal(WorkMode.Online, onlineInfo!.Mode);
    }

    [Fact]
    public async Task Sale_WithNoProducts_IsRefused()
    {
        await _client.GetAsync("api/Shift/Open");
        var sale = Sale();
        // Products is a List, so Clear leaves a receipt whose totals and payments remain but which
        // has no lines.
        sale.Products.Clear();

        var response = await _client.PostAsJsonAsync("api/Receipt/Create/v2", sale);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The Ukrainian message says the receipt contains no product.
        Assert.Equal("Чек не містить жодного товару", Assert.Single((await ApiFixture.Errors(response))["ProductNotFound"]));
    }

    [Fact]
    public async Task TestingMode_OfRegistrarWithOpenShift_IsRefusedToManager()
    {
        await _client.GetAsync("api/Shift/Open");
        // The user name includes the company id, making it unique for this company.
        await _api.CreateUser("manager-" + _companyId, RoleType.Manager, _companyId);
        var manager = await _api.SignedIn("manager-" + _companyId);

        var response = await manager.PostAsJsonAsync("api/CheckOut/SwitchTestingMode", new { FiscalNumber = 4000000001, Enabled = true, CompanyId = _companyId });

        // The message says the register's work mode cannot change because its shift is open in
        // fiscal mode.
        Assert.Equal("Неможливо змінити режим роботи прро 4000000001, зміна відкрита в фіскальному режимі",
            Assert.Single((await ApiFixture.Errors(response))["ChangePrroWorkModeError"]));
    }
}
