/*
 * Sets up a sale that stays unsent by changing the FiscalServer:Url setting while the receipt is
 * created. The support endpoints are then called through the UI's SupportHttpService with a
 * support user's token. Each result is checked directly in IPrroStorage. One test walks through
 * listing and editing the unsent receipt, a refused timestamp change, a support deposit joined to
 * the sale's offline session, and descending order.
 */
using AltaLia.EReceipt.SharedModels.FilteringModels;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.Tests.WebApi;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Dto.Enums;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebUI;

/// <summary>
/// The support tools' requests as the UI's SupportHttpService sends them, answered by the Web API's own
/// Program (no page renders the support components, so their join is checked here), on a sale the register
/// kept unsent while the fiscal server stand-in was unreachable.
/// </summary>
public class SupportApiJoinTests : IClassFixture<ApiFixture>
{
    /// <summary>
    /// This is the register's fiscal number, and every storage lookup and support request uses it.
    /// </summary>
    private const long Prro = 4000000001;
    private readonly ApiFixture _api;

    public SupportApiJoinTests(ApiFixture api) => _api = api;

    /// <summary>
    /// Returns the company id, the cashier id as a string, storage already set to that company, the
    /// UI support service and the support user's bearer token.
    /// </summary>
    private async Task<(Guid Company, string CashierId, IPrroStorage Storage, SupportHttpService Ui, string Token)> OfflineSale()
    {
        var (_, registrar, cashier) = await _api.Cashier(Prro);
        await registrar.OpenShift();
        // The app's shared IConfiguration is changed at runtime, so the original URL is kept and
        // restored after the receipt is created, leaving later tests in the shared fixture
        // unaffected.
        var configuration = _api.Factory.Services.GetRequiredService<IConfiguration>();
        var url = configuration["FiscalServer:Url"];
        configuration["FiscalServer:Url"] = "http://127.0.0.1:9/fs";
        await registrar.CreateReceipt(new CreateReceiptModel
        {
            TotalAmount = 30m,
            Products = new List<FiscalProduct> { new() { Code = "1", Name = "Хліб", Quantity = 1, Price = 30m, TotalPrice = 30m, TaxLetters = "А" } },
            PaymentInfos = new List<FiscalPayment> { new() { Type = PaymentType.Cash, Name = "Готівка", Paid = 30m } }
        });
        configuration["FiscalServer:Url"] = url;

        var storage = _api.Factory.Services.GetRequiredService<IPrroStorage>();
        // Storage reads in this class run against the cashier's company, which is set here before
        // any query.
        storage.SetCompanyId(cashier.CompanyId.ToString());
        var support = await _api.Support();
        // The token comes from the support client's authorization header, so the UI service calls
        // run as the support user.
        return (cashier.CompanyId!.Value, cashier.Id.ToString(), storage, _api.Ui().GetRequiredService<SupportHttpService>(), support.DefaultRequestHeaders.Authorization!.Parameter!);
    }

    [Fact]
    public async Task AnUnsentReceipt_IsEdited_AnEmptyTimestampRangeIsRefused_AndASupportReceiptJoinsIt()
    {
        var (company, cashierId, storage, ui, token) = await OfflineSale();

        // Single is applied to SaleGoods because the unsent list may also hold other document
        // types from the same register.
        var listed = (await ui.GetAllReceiptsByFilter(token, new SupportFilterModel { CompanyId = company, OnlyNotUploaded = true, Take = 10 }))!
            .Single(r => ((ReceiptBase)r.Document).Head.DocumentType == DocumentType.SaleGoods);
        var receipt = (ReceiptBase)listed.Document;
        receipt.Head.CashierName = "Петренко Петро";
        Assert.False(listed.Uploaded);
        Assert.True(await ui.Update(new UpdateReceipt { RegistrarEntry = receipt, CompanyId = company }, token));
        // The receipt is reread from storage to show that the edit changed the cashier name while
        // keeping the total of 30 and the single product.
        var saved = (ReceiptBase)(await storage.GetReceiptByFiscalNumber(Prro, receipt.Head.FiscalNumber)).ToRegistrarEntry();
        Assert.Equal(("Петренко Петро", 30m, "Хліб"), (saved.Head.CashierName, saved.Total.TotalSum, saved.Body.Single().Name));

        // as SupportUpdateDateTime sends it with the order numbers left empty
        var before = (await storage.GetNotUploadedReceipts(Prro)).Select(r => r.CreatedAt).ToList();
        // Only InitialTimestamp is given, so the request is expected to return false, and the
        // CreatedAt values read before and after must match.
        Assert.False(await ui.ChangeDocumentsTimestamp(token, new ChangeDocumentsTimestampModel { CompanyId = company, PrroFiscalNumber = Prro, InitialTimestamp = DateTime.Today }));
        Assert.Equal(before, (await storage.GetNotUploadedReceipts(Prro)).Select(r => r.CreatedAt));

        // as SupportCreate sends a cash deposit into the sale's offline session
        var session = (await storage.GetReceiptByFiscalNumber(Prro, receipt.Head.FiscalNumber)).OfflineSessionId;
        Assert.True(await ui.Create(new CreateSupportReceiptModel
        {
            RegistrarEntry = new ReceiptBase { Head = new ReceiptHead { Date = DateTime.Today, Time = DateTime.Now, FiscalNumber = "SUPPORT-1" }, Total = new ReceiptTotal { TotalSum = 150m } },
            DocumentType = DocumentType.SaleGoods, CheckDocumentSubType = CheckDocumentSubType.ServiceDeposit,
            OfflineSessionId = session, UserId = cashierId, FiscalNumberPrro = Prro, CompanyId = company
        }, token));
        var created = (await storage.GetNotUploadedReceipts(Prro)).Single(r => r.FiscalNumber == "SUPPORT-1");
        // The ServiceDeposit subtype is stored as XmlEntityType.ServiceDeposit with the sent total
        // of 150.
        Assert.Equal((XmlEntityType.ServiceDeposit, 150m, session), (created.Type, created.TotalSum, created.OfflineSessionId));

        // newest first when the filter asks for Desc
        var newestFirst = (await ui.GetAllReceiptsByFilter(token, new SupportFilterModel { CompanyId = company, Take = 10, Desc = true }))!.Select(r => r.CreatedAt).ToList();
        // Matching descending order while differing from ascending order needs at least two
        // distinct CreatedAt values, which the sale and the support receipt provide.
        Assert.Equal(newestFirst.OrderDescending(), newestFirst);
        Assert.NotEqual(newestFirst.Order(), newestFirst);
    }
}
