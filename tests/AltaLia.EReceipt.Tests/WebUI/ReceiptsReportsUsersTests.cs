/*
 * Renders the receipt, report and user pages with bUnit inside a WebUiContext, whose handler
 * answers only the routes each test registers, and checks both the rendered markup and the JSON
 * bodies the pages send. Context() builds the common start: configuration, a stored admin token, a
 * current company in the static AppState, empty store settings and a two-user list. Because
 * AppState is static, the class joins the AppState collection, so it never runs in parallel with
 * other classes that change the current company. Route handlers copy request bodies into locals so
 * the assertions can inspect exactly what a page posted.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.Receipt.Filters;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.WebUI.Pages;
using AltaLia.EReceipt.WebUI.Shared;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto.Enums;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;
using static AltaLia.EReceipt.Tests.WebUI.WebUiContext;

namespace AltaLia.EReceipt.Tests.WebUI;

/// <summary>
/// Receipts (list, filter, one receipt and its files), reports (X report) and users (list, create,
/// change password) against a fake API answering as the Web API's controllers do.
/// </summary>
[Collection(nameof(AppState))]
public class ReceiptsReportsUsersTests
{
    /// <summary>
    /// Fiscal number of the one register that every route here returns; the tests check that it
    /// comes back in filter and user bodies.
    /// </summary>
    private const long Register = 4000000001;
    /// <summary>
    /// Only this user has IsShiftOpen set, and the user list test expects its row to show the
    /// open-shift text; the Ids stay fixed for the whole class because the fields are static.
    /// </summary>
    private static readonly UserViewModel Cashier = new()
    {
        Id = Guid.NewGuid(), UserName = "kasyr", FirstName = "Іван", LastName = "Петренко", RoleName = "CASHIER", IsActive = true, IsShiftOpen = true,
    };
    private static readonly UserViewModel Manager = new()
    {
        Id = Guid.NewGuid(), UserName = "manager", FirstName = "Олена", LastName = "Коваль", RoleName = "MANAGER", IsActive = true,
    };

    /// <summary>
    /// Each test builds its own context and disposes it with using; tests that need more routes add
    /// them to ctx.Api.Routes after this returns and before rendering.
    /// </summary>
    private static async Task<WebUiContext> Context()
    {
        var ctx = new WebUiContext();
        // The ReceiptsFileFormats:0 and :1 keys bind as a two-item list under the configuration
        // index-key convention, which is where the download test finds its txt and jpg choices.
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ReceiptsCount"] = "10", ["ReceiptsFileFormats:0"] = "txt", ["ReceiptsFileFormats:1"] = "jpg",
        }).Build());
        // Stores a token under the key the UI reads, so the pages render for a signed-in user with
        // Token's default ADMIN role.
        await ctx.Storage.SetAsync("TokenModel", WebUiContext.Token());
        // This is static state shared across contexts; tests later compare posted CompanyId values
        // against AppState.SelectedCompany.
        AppState.SetCurrentCompany(new CompanyEntity { Id = Guid.NewGuid(), Name = "ТОВ Перша", EDRPOU = "12345678" });
        // The route keys end in a slash and match by prefix, so each one answers whatever company
        // Id or query follows it.
        ctx.Api.Routes["GET api/StoreSettings/Get/"] = _ => (HttpStatusCode.OK, Json(new StoreSettingsModel()));
        ctx.Api.Routes["GET api/User/GetAll/"] = _ => (HttpStatusCode.OK, new[] { Cashier, Manager });
        return ctx;
    }

    /// <summary>The body as the Web API writes it: each document under its own type.</summary>
    private static JsonElement Json(object value) => JsonDocument.Parse(JsonConvert.SerializeObject(value)).RootElement;

    /// <summary>
    /// Builds a one-line cash sale of 2 × 25 = 50 on Register; only the fiscal number and the sub
    /// type vary, and the sub type is ReturnGoods for the refund that the filtered list returns.
    /// </summary>
    private static ReceiptBase Receipt(string fiscalNumber, CheckDocumentSubType subType = CheckDocumentSubType.CheckGoods) => new()
    {
        Head = new ReceiptHead
        {
            FiscalNumber = fiscalNumber, FiscalrroNumber = Register, DocumentType = DocumentType.SaleGoods, DocumentSubType = subType,
            Date = DateTime.Today, Time = DateTime.Today.AddHours(10), CashierName = "Петренко Іван", OrganizationName = "ТОВ Перша",
            PointName = "Магазин", PointAddress = "Київ", Tin = "12345678",
        },
        Body = [new ReceiptBodyItem { Name = "Хліб", Amount = 2, Price = 25, Cost = 50, Letters = "А" }],
        Total = new ReceiptTotal { TotalSum = 50 },
        Pay = [new ReceiptPayItem { Code = 0, Name = "Готівка", Sum = 50 }],
    };

    /// <summary>
    /// Registers the single-receipt route before rendering, then hands ReceiptViewOne its request
    /// as a JSON string in the GetReceipt parameter.
    /// </summary>
    private static IRenderedComponent<ReceiptViewOne> OpenReceipt(WebUiContext ctx)
    {
        ctx.Api.Routes["POST api/Receipt/Get/"] = _ => (HttpStatusCode.OK, Json(new ReceiptExtended { Receipt = Receipt("0001"), TinName = "ЄДРПОУ" }));
        var model = new GetReceiptModel { PrroFiscalNumber = Register, ReceiptFiscalNumber = "0001", IsNeedToUseConvertors = false };
        return ctx.Render<ReceiptViewOne>(p => p.Add(x => x.GetReceipt, JsonConvert.SerializeObject(model)));
    }

    [Fact]
    public async Task TheReceiptListShowsTheRegistersDocumentsAndFiltersThemByType()
    {
        using var ctx = await Context();
        var filters = new List<string>();
        ctx.Api.Routes["GET api/CheckOut/GetAll/"] = _ => (HttpStatusCode.OK, new[] { new CheckoutViewModel { FiscalNumber = Register, IsActive = true } });
        // Records every filter body: the first comes from the initial load and later ones from
        // form submits, so filters.Last() is always the newest request.
        ctx.Api.Routes["POST api/Receipt/GetByFilter/v2/"] = r =>
        {
            filters.Add(Body(r));
            // Matches on the serialized filter text: a body with DocumentTypes [1] (the refund
            // type chosen below) gets one refund, and any other body, including the unfiltered
            // first load, gets a sale receipt and a Z report.
            IRegistrarEntry[] entries = filters.Last().Contains("\"DocumentTypes\":[1]")
                ? [Receipt("0002", CheckDocumentSubType.ReturnGoods)]
                : [Receipt("0001"), new ZReportContent { Head = new ZReportHead { FiscalNumber = "Z0001", FiscalrroNumber = Register } }];
            // Newtonsoft writes each RegistrarEntry with all the fields of the receipt or Z report
            // behind the interface; going through JsonElement lets the handler send that text
            // unchanged.
            return (HttpStatusCode.OK, Json(new InternalFilterReceiptsResultModel
            {
                Receipts = entries.Select(e => new InternalFilterReceiptItem { RegistrarEntry = e }).ToList(), TotalCount = entries.Length,
            }));
        };
        var page = ctx.Render<FetchData>();

        // Rows are read by their first cell, the document number, so the Z report appears as Z0001
        // after the receipt.
        page.WaitForAssertion(() => Assert.Equal(["0001", "Z0001"], page.FindAll("tbody tr td:first-child").Select(td => td.TextContent)));
        Assert.Contains("Z-звіти", page.Find("tr.report").TextContent);
        // Choosing the refund type and submitting sends a second filter request, which the route
        // answers with the refund alone.
        page.Find("#multiSelect").Change(nameof(XmlEntityType.RefundReceipt));
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Equal(["0002"], page.FindAll("tbody tr td:first-child").Select(td => td.TextContent)));
        Assert.Contains("Чек повернення", page.Find("tbody tr").TextContent);
        // The register listed by CheckOut/GetAll reaches the filter as a JSON number list.
        Assert.Contains($"\"RegistrarFiscalNumbers\":[{Register}]", filters.Last());
    }

    [Fact]
    public async Task AStoredFilterComesBackOnItsPageAndDates()
    {
        using var ctx = await Context();
        var from = DateTime.Today.AddDays(-3);
        // A saved filter of Skip 10 and Take 10 is page 2 (10 / 10 + 1); the test expects the page
        // to reopen there instead of on page 1.
        await ctx.Storage.SetAsync("FilterReceiptsModel", new FilterReceiptsModel
        {
            Skip = 10, Take = 10, From = from, To = DateTime.Today, CompanyId = AppState.SelectedCompany.Id.ToString(), RegistrarFiscalNumbers = [Register], DocumentTypes = [XmlEntityType.Receipt],
        });
        var filters = new List<string>();
        ctx.Api.Routes["GET api/CheckOut/GetAll/"] = _ => (HttpStatusCode.OK, new[] { new CheckoutViewModel { FiscalNumber = Register, IsActive = true } });
        ctx.Api.Routes["POST api/Receipt/GetByFilter/v2/"] = r =>
        {
            filters.Add(Body(r));
            // No rows but a total of 30, so with Take 10 the pager has three pages.
            return (HttpStatusCode.OK, Json(new InternalFilterReceiptsResultModel { Receipts = [], TotalCount = 30 }));
        };
        var page = ctx.Render<FetchData>();

        // The highlighted pager button is the current page, 2, restored from the stored Skip.
        page.WaitForAssertion(() => Assert.Equal("2", page.Find(".pagination .primary").TextContent));
        // The last button sits after the page numbers (the pager test below shows the numbers lie
        // between a first and a last button); from page 2 it requests Skip 20.
        page.FindAll(".pagination button").Last().Click();

        page.WaitForAssertion(() => Assert.Contains("\"Skip\":20", filters.Last()));
        // The stored From date must come back unchanged in the new request, at midnight.
        Assert.Contains($"\"From\":\"{from:yyyy-MM-dd}T00:00:00", filters.Last());
    }

    [Fact]
    public void OnTheLastPageThePagerShowsTheLastPagesNumber()
    {
        using var ctx = new WebUiContext();

        // Page 3 of 3 is the case where the current page is the last one.
        var pager = ctx.Render<Pagination>(p => p.Add(x => x.Page, 3).Add(x => x.PagesCount, 3));

        // Skip(1) and SkipLast(1) drop the buttons around the numbers, leaving pages 1 to 3 and
        // none beyond the last.
        Assert.Equal(["1", "2", "3"], pager.FindAll("button").Skip(1).SkipLast(1).Select(b => b.TextContent));
    }

    [Fact]
    public async Task OpeningAReceiptShowsItsLinesTotalAndQrCode()
    {
        using var ctx = await Context();

        var page = OpenReceipt(ctx);

        page.WaitForAssertion(() => Assert.Equal("Чек - 0001", page.Find("h3").TextContent));
        Assert.Contains("Хліб", page.Find(".receipt-image__body").TextContent);
        Assert.Contains("Фіскальний чек", page.Find(".header__title").TextContent);
        // The QR code is inlined as base64 PNG data, and its alt text carries the receipt number.
        Assert.StartsWith("data:image /png;base64,iVBOR", page.Find(".footer_image img").GetAttribute("src"));
        Assert.Contains("id=0001", page.Find(".footer_image img").GetAttribute("alt"));
    }

    [Fact]
    public async Task AReceiptIsDownloadedAsTxtAndAsJpg()
    {
        using var ctx = await Context();
        // Answers according to the paper width in the body, so the saved text shows that the
        // Width53 choice reached the API.
        ctx.Api.Routes["POST api/Receipt/GetTxt/"] = r => (HttpStatusCode.OK, Body(r).Contains("\"PaperWidth\":53") ? "ЧЕК 0001 53" : "ЧЕК 0001");
        // The handler writes this string as JSON, so the page receives "JPG" with its quotes.
        ctx.Api.Routes["POST api/Receipt/GetJpg/"] = _ => (HttpStatusCode.OK, "JPG");
        var page = OpenReceipt(ctx);
        page.WaitForElement(".receipt-image");

        // The first select is the paper width and the second the file format from
        // ReceiptsFileFormats; each download starts from the primary button after the format
        // changes.
        page.FindAll("select")[0].Change(nameof(SharedModels.Enums.PaperWidth.Width53));
        page.FindAll("select")[1].Change("txt");
        page.WaitForElement(".info-block__button.primary").Click();
        page.FindAll("select")[1].Change("jpg");
        page.WaitForElement(".info-block__button.primary").Click();

        // Each PRRO.SaveAsFile call gets a file name and base64 content; decoding the content as
        // UTF-8 recovers what the route returned.
        var saved = ctx.JSInterop.Invocations["PRRO.SaveAsFile"].Select(i => (i.Arguments[0], Encoding.UTF8.GetString(Convert.FromBase64String((string)i.Arguments[1]!))));
        // The txt file holds the text without JSON quotes, while the jpg file holds the response
        // bytes with them.
        Assert.Equal([("0001.txt", "ЧЕК 0001 53"), ("0001.jpg", "\"JPG\"")], saved);
    }

    [Fact]
    public async Task AManagerSeesTheXReportOfACashierWithAnOpenShift()
    {
        using var ctx = await Context();
        ctx.Api.Routes["GET api/CheckOut/GetAll/"] = _ => (HttpStatusCode.OK, new[] { new CheckoutViewModel { FiscalNumber = Register, IsActive = true } });
        // Names the report X0007 only when the request body carries the cashier's Id, so the
        // header text confirms that the page asked for that user's report.
        ctx.Api.Routes["POST api/SalesReport/GetXReportWithoutConvertors/"] = r => (HttpStatusCode.OK, Json(new ZReportContent
        {
            Head = new ZReportHead { FiscalNumber = Body(r).Contains(Cashier.Id.ToString()) ? "X0007" : "?", FiscalrroNumber = Register },
        }));
        ctx.Api.Routes["POST api/SalesReport/GetJpgXReport/"] = _ => (HttpStatusCode.OK, "JPG");
        var page = ctx.Render<Reports>(p => p.Add(x => x.Page, 1));

        // The user select is filled from Context()'s GetAll route; choosing the cashier is what
        // triggers the X report request.
        page.WaitForElement(".user-select-form select").Change(Cashier.Id.ToString());
        page.WaitForAssertion(() => Assert.Equal("X-звіт (X0007)", page.Find(".report-info").TextContent.Trim()));
        page.Find(".zoom__button").Click();

        // The expected source is the base64 of the five bytes of "JPG", quotes included, under a
        // PNG data URI.
        page.WaitForAssertion(() => Assert.Equal("data:image/png;base64," + Convert.ToBase64String("\"JPG\""u8.ToArray()), page.Find(".report-image").GetAttribute("src")));
        Assert.Contains("POST api/SalesReport/GetJpgXReport/", ctx.Api.Calls);
    }

    [Fact]
    public async Task APeriodicReportEndingTodayTakesTheWholeDay()
    {
        using var ctx = await Context();
        string? sent = null;
        ctx.Api.Routes["GET api/CheckOut/GetAll/"] = _ => (HttpStatusCode.OK, new[] { new CheckoutViewModel { FiscalNumber = Register, IsActive = true } });
        // Captures the body of the periodic report request that the zoom button sends.
        ctx.Api.Routes["POST api/SalesReport/GetJpgPeriodicReport/"] = r => { sent = Body(r); return (HttpStatusCode.OK, "JPG"); };
        var page = ctx.Render<Reports>(p => p.Add(x => x.Page, 1));

        page.WaitForElement(".user-select-form select").Change(Manager.Id.ToString());
        page.Find("input[name='ReportFilterModel.StartDate']").Change(DateTime.Today.ToString("yyyy-MM-dd"));
        page.Find("input[name='ReportFilterModel.EndDate']").Change(DateTime.Today.ToString("yyyy-MM-dd"));
        // The last select in the periodic block picks the register by its fiscal number.
        page.FindAll(".periodic-report-block select").Last().Change(Register.ToString());
        page.Find(".zoom__button").Click();

        // Start and end are both today: the start is sent at midnight, while the end is widened to
        // the last tick of the day, 23:59:59.9999999, so all of today falls in the range.
        page.WaitForAssertion(() => Assert.Contains($"\"EndDate\":\"{DateTime.Today:yyyy-MM-dd}T23:59:59.9999999\"", sent));
        Assert.Contains($"\"StartDate\":\"{DateTime.Today:yyyy-MM-dd}T00:00:00\"", sent);
    }

    [Fact]
    public async Task TheUserListShowsTheCompanysUsers()
    {
        using var ctx = await Context();

        var page = ctx.Render<UsersManaging>();

        // Both users from Context()'s GetAll route are listed, and the total text counts them.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".management-item").Count));
        Assert.Equal("Знайдено користувачів(2)", page.Find(".management-info__total").TextContent);
        // First and last name are joined by a non-breaking space (U+00A0), so an ordinary space
        // would not match.
        Assert.Contains("Іван\u00A0Петренко", page.Find(".management-item").TextContent);
        Assert.Contains("Зміна відкрита", page.Find(".management-item").TextContent);
    }

    /// <summary>
    /// Fills and submits the user form; the first select is set to value 2, which the create test
    /// then finds as "Role":2 in the posted body.
    /// </summary>
    private static void FillUserForm(IRenderedComponent<UserCreate> page, string password, string confirmPassword)
    {
        page.WaitForElement(".creating-user__selecting-certificate select").Change("2");
        page.Find("#username").Change("manager2");
        page.Find("#firstname").Change("Марія");
        page.Find("#lastname").Change("Шевченко");
        page.Find("#password").Change(password);
        page.Find("#confirm-password").Change(confirmPassword);
        page.Find("form").Submit();
    }

    [Fact]
    public async Task CreatingAManagerSendsTheUserAndReturnsToTheList()
    {
        using var ctx = await Context();
        string? sent = null;
        // An empty certificate list lets the form render with nothing to choose in it.
        ctx.Api.Routes["GET api/Certificates/GetAll/"] = _ => (HttpStatusCode.OK, Array.Empty<object>());
        ctx.Api.Routes["POST api/User/Create/"] = r => { sent = Body(r); return (HttpStatusCode.OK, true); };
        var page = ctx.Render<UserCreate>();

        FillUserForm(page, "password12", "password12");

        // A successful create navigates back to the user list; only the end of the URI is checked.
        page.WaitForAssertion(() => Assert.EndsWith("/usersmanagement", ctx.Services.GetRequiredService<NavigationManager>().Uri));
        Assert.Contains("\"UserName\":\"manager2\"", sent);
        Assert.Contains("\"Role\":2", sent);
        // The new user is tied to the company held in AppState.
        Assert.Contains($"\"CompanyId\":\"{AppState.SelectedCompany.Id}\"", sent);
    }

    [Fact]
    public async Task MismatchedPasswordsShowTheErrorAndCreateNoUser()
    {
        using var ctx = await Context();
        ctx.Api.Routes["GET api/Certificates/GetAll/"] = _ => (HttpStatusCode.OK, Array.Empty<object>());
        var page = ctx.Render<UserCreate>();

        // The passwords differ in their last character, and the form's validation has to stop the
        // submit.
        FillUserForm(page, "password12", "password13");

        page.WaitForAssertion(() => Assert.Equal("Пароль і підтвердження пароля не збігаються", page.Find(".validation-message").TextContent));
        // The call log shows that no create request left the page.
        Assert.DoesNotContain("POST api/User/Create/", ctx.Api.Calls);
    }

    [Fact]
    public async Task ChangingAPasswordUpdatesTheUser()
    {
        using var ctx = await Context();
        string? sent = null;
        // The route key ends with the cashier's Id, so only an update for that user is answered.
        ctx.Api.Routes["PATCH api/User/Update/" + Cashier.Id] = r => { sent = Body(r); return (HttpStatusCode.OK, true); };
        var page = ctx.Render<UsersManaging>();

        // WaitForElement returns the first key icon, the one on the cashier's row (first in
        // GetAll), which opens the password popup.
        page.WaitForElement(".management-edit.icons-key").Click();
        page.Find("#new-password").Change("newpass12");
        page.Find("#new-confirm-password").Change("newpass12");
        page.Find(".custom-popup form").Submit();

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".custom-popup")));
        Assert.Contains("\"Password\":\"newpass12\"", sent);
        // The update carries the user's existing user name along with the new password.
        Assert.Contains("\"UserName\":\"kasyr\"", sent);
    }

    [Fact]
    public async Task EditingAUserKeepsItsKeyAndRegisterRefusesAnEmptyNameAndDeletingAsksFirst()
    {
        using var ctx = await Context();
        string? sent = null;
        // The loaded user has a certificate id, a default register and tax symbols that the form
        // never edits; the assertions check that all three come back in the update.
        ctx.Api.Routes["GET api/User/Get/" + Cashier.Id] = _ => (HttpStatusCode.OK, new UserViewModel
        {
            Id = Cashier.Id, UserName = "kasyr", FirstName = "Іван", LastName = "Петренко", RoleName = "CASHIER", IsActive = true,
            CertificateId = "58E2D9E7", DefaultFiscalNumber = Register, TaxSymbols = [new TaxDefinition { Letter = 'А', Name = "ПДВ", Percent = 20 }],
        });
        ctx.Api.Routes["PATCH api/User/Update/" + Cashier.Id] = r => { sent = Body(r); return (HttpStatusCode.OK, true); };
        ctx.Api.Routes["DELETE api/User/Delete/" + Cashier.Id] = _ => (HttpStatusCode.NoContent, "");
        var page = ctx.Render<EditUser>(p => p.Add(x => x.UserId, Cashier.Id));

        // With the first name cleared, the submit must show the required-field message instead of
        // saving.
        page.WaitForElement("#firstname").Change("");
        page.Find("form").Submit();
        Assert.Equal("Поле обов'язкове", page.Find(".validation-errors").TextContent.Trim());
        page.Find("#firstname").Change("Петро");
        page.Find("#isactive").Change(false);
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.EndsWith("/usersmanagement", ctx.Services.GetRequiredService<NavigationManager>().Uri));
        Assert.Contains("\"FirstName\":\"Петро\"", sent);
        Assert.Contains("\"IsActive\":false", sent);
        // The loaded CertificateId is sent back under the name PrivateKeySerialNumber.
        Assert.Contains("\"PrivateKeySerialNumber\":\"58E2D9E7\"", sent);
        Assert.Contains("\"TaxSymbols\":[{\"Letter\":\"А\"", sent);
        Assert.Contains($"\"DefaultFiscalNumber\":{Register}", sent);
        // The first danger button only opens a confirmation popup; the delete request goes out
        // after the popup's own danger button.
        page.Find(".button.danger").Click();
        page.Find(".custom-popup .button.danger").Click();
        page.WaitForAssertion(() => Assert.Contains("DELETE api/User/Delete/" + Cashier.Id, ctx.Api.Calls));
    }
}
