/*
 * Runs one cashier's flow against the Web API that ApiFixture hosts, then reads the results back
 * through the UI's ReceiptHttpService and ReportHttpService, resolved from the provider that
 * _api.Ui() returns. The cashier opens a shift and posts a one-line cash receipt of 30. The fiscal
 * number in the response body feeds the text-receipt request. The support user's token, not the
 * cashier's, is passed to every UI call, along with the cashier's Id and CompanyId.
 */
using System.Net.Http.Json;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.SalesReport;
using AltaLia.EReceipt.Tests.WebApi;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebUI;

/// <summary>
/// A receipt and the X report of a cashier's open shift as the UI's http services read them from the Web API's
/// own Program, for a support user who chose that cashier (the UI's "client" sends no Accept header).
/// </summary>
public class ReceiptsReportsApiJoinTests : IClassFixture<ApiFixture>
{
    private readonly ApiFixture _api;

    public ReceiptsReportsApiJoinTests(ApiFixture api) => _api = api;

    [Fact]
    public async Task TheReceiptAsTxt_AndTheXReportOfTheChosenCashier_ReachTheUi()
    {
        // Only the cashier's client and user record are used; the user's Id and CompanyId choose
        // whose X report and receipt the UI asks for.
        var (cashier, _, user) = await _api.Cashier();
        // The shift is opened first so that the receipt below and the X report read after it
        // belong to one open shift.
        await cashier.GetAsync("api/Shift/Open");
        var fiscalNumber = await (await cashier.PostAsJsonAsync("api/Receipt/Create/v2", new CreateReceiptExtended
        {
            TotalAmount = 30m,
            Products = new List<FiscalProduct> { new() { Code = "1", Name = "Хліб", Quantity = 1, Price = 30m, TotalPrice = 30m, TaxLetters = "А" } },
            PaymentInfos = new List<FiscalPayment> { new() { Type = PaymentType.Cash, Name = "Готівка", Paid = 30m } }
        })).Content.ReadAsStringAsync();
        // Takes the support user's bare token string from its Authorization header, because the UI
        // services take the token as a separate argument.
        var token = (await _api.Support()).DefaultRequestHeaders.Authorization!.Parameter!;
        var ui = _api.Ui();

        var txt = await ui.GetRequiredService<ReceiptHttpService>().GetTxt(new GetVisualReceiptModel
        {
            PRROFiscalNumber = 4000000001, ReceiptFiscalNumber = fiscalNumber, PaperWidth = PaperWidth.Width80, CompanyId = user.CompanyId
        }, token);
        var reports = ui.GetRequiredService<ReportHttpService>();
        // The result is cast to ZReportContent to read Sales and Head; the single receipt of 30
        // gives a sum of 30 and an order count of 1.
        var xReport = (ZReportContent)await reports.GetXReport(user.Id, token);
        var xTxt = await reports.GetTxtXReport(new GetTxtXReportModel { UserId = user.Id, PaperWidth = PaperWidth.Width80, CompanyId = user.CompanyId }, token);

        Assert.Contains($"ЧЕК № {fiscalNumber} ОНЛАЙН", txt);
        Assert.Equal((30m, 1u, 4000000001L), (xReport.Sales.Sum, xReport.Sales.OrdersCount, xReport.Head.FiscalrroNumber));
        Assert.Contains("X-ЗВІТ", xTxt);
    }
}
