/*
 * Renders the UI's Settings, Managing, Documents, Tickets and LicenseSettings components with
 * bUnit. They run inside a WebUiContext whose fake API answers from ctx.Api.Routes, keyed by
 * method and path, and records each call. Context() prepares what every page needs: a stored
 * token, the current company in AppState and routes for the data the settings page loads. Each
 * test then overrides single routes before rendering, acts on the DOM, and checks what a route
 * captured or what the page shows. The class joins the AppState collection because the current
 * company is set through AppState.
 */
using System.Net;
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.WebUI.Pages;
using AltaLia.EReceipt.WebUI.Shared;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Settings;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.Report;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static AltaLia.EReceipt.Tests.WebUI.WebUiContext;

namespace AltaLia.EReceipt.Tests.WebUI;

/// <summary>Companies and keys, checkouts and store settings, and the registration documents.</summary>
[Collection(nameof(AppState))]
public class ManagingDocumentsTests
{
    /// <summary>
    /// Static and shared by every test; its Id is expected in request URLs and bodies.
    /// </summary>
    private static readonly CompanyEntity Company = new() { Id = Guid.NewGuid(), Name = "ТОВ Перша", EDRPOU = "12345678" };
    /// <summary>
    /// The key the certificate listings return; its SerialNumber is checked in bodies, paths and
    /// page text.
    /// </summary>
    private static readonly CertificateViewModel Key = new() { SerialNumber = "58E2D9E7", CertificateUserFullName = "Коваль Олена", CmpName = "АЦСК Тест" };

    private static async Task<WebUiContext> Context()
    {
        var ctx = new WebUiContext();
        // DocumentsBase reads "ReceiptsCount" (10 when unset).
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        // A token stored under TokenModel lets the pages make their API calls.
        await ctx.Storage.SetAsync("TokenModel", WebUiContext.Token());
        AppState.SetCurrentCompany(Company);
        // Two authorities, of which only the first has a CMP address; the no-file test picks the
        // second.
        ctx.Api.Routes["GET api/Certificates/CmpInfo"] = _ => (HttpStatusCode.OK, new[]
        {
            new CASettings { Index = 1, IssuerCNs = ["АЦСК Тест"], CmpAddress = "ca.test" },
            new CASettings { Index = 2, IssuerCNs = ["АЦСК Без CMP"] },
        });
        ctx.Api.Routes["GET api/Certificates/HardwareKeyProviders"] = _ => (HttpStatusCode.OK, Array.Empty<KeyProvider>());
        // What the settings page reads besides the part a test looks at.
        ctx.Api.Routes["GET api/Certificates/GetAll/"] = _ => (HttpStatusCode.OK, Array.Empty<CertificateViewModel>());
        // Keys ending in a slash serve URLs that continue with ids, as the path recorded in the
        // tickets test shows.
        ctx.Api.Routes["GET api/StoreSettings/Get/"] = _ => (HttpStatusCode.OK, new StoreSettingsModel());
        ctx.Api.Routes["GET api/User/GetAll/"] = _ => (HttpStatusCode.OK, Array.Empty<object>());
        ctx.Api.Routes["GET api/CheckOut/GetAll/"] = _ => (HttpStatusCode.OK, Array.Empty<CheckoutViewModel>());
        ctx.Api.Routes["GET api/System/LicenseStatus/"] = _ => (HttpStatusCode.OK, new { IsValid = true });
        ctx.Api.Routes["GET api/System/HardwareId/"] = _ => (HttpStatusCode.OK, "HW-1");
        return ctx;
    }

    /// <summary>
    /// Opens the add-key form, selects the authority by name, optionally uploads three bytes as
    /// Key-6.dat, types a password and submits the form that contains the password field.
    /// </summary>
    private static void ChooseKey(IRenderedComponent<Settings> page, string ca, bool withFile)
    {
        page.WaitForElement("#add-certificate").Click();
        page.WaitForElement(".certificate-cmp select").Change(ca);
        if (withFile)
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary([1, 2, 3], "Key-6.dat"));
        page.Find("#password").Change("secret1");
        page.Find("#password").Closest("form")!.Submit();
    }

    [Fact]
    public async Task AddingAKeyShowsItsCompanyAndBusinessUnitsAndListsTheKey()
    {
        using var ctx = await Context();
        var saved = false;
        // saved flips only when the Create route is hit, so the key appears in the list only after
        // the page has saved it and listed again.
        ctx.Api.Routes["GET api/Certificates/GetAll/"] = _ => (HttpStatusCode.OK, saved ? new[] { Key } : []);
        ctx.Api.Routes["POST api/Certificates/GetBusinessUnitsFromPrivateKey"] = _ => (HttpStatusCode.OK, new[]
        {
            new BusinessUnitEntity { Entity = 7, OrgName = "ТОВ Перша", Name = "Магазин №1", Address = "Київ", PrroInfos = [] },
        });
        ctx.Api.Routes[$"POST api/Certificates/Create/{Company.Id}"] = _ => { saved = true; return (HttpStatusCode.NoContent, ""); };
        var page = ctx.Render<Settings>();

        ChooseKey(page, "АЦСК Тест", withFile: true);

        page.WaitForAssertion(() => Assert.Contains("ТОВ Перша", page.Find(".business-units").TextContent));
        Assert.Contains("Магазин №1", page.Find(".business-units").TextContent);
        // Clicking the business-unit button is what posts the key, and the refreshed list must
        // then show its serial.
        page.Find(".business-units button").Click();
        page.WaitForAssertion(() => Assert.Contains(Key.SerialNumber, page.Find(".certificates").TextContent));
    }

    [Fact]
    public async Task SubmittingAKeyWithNoFileShowsTheErrorAndSendsNothing()
    {
        using var ctx = await Context();
        // Collects the error messages the page displays, for comparison below.
        var errors = ctx.ShownErrors();
        var page = ctx.Render<Settings>();

        ChooseKey(page, "АЦСК Без CMP", withFile: false);

        page.WaitForAssertion(() => Assert.Equal(["Потрібно імпортувати файл сертифіката"], errors));
        // No POST of any kind went out, so the missing file stopped the submit before any API
        // call.
        Assert.DoesNotContain(ctx.Api.Calls, c => c.StartsWith("POST"));
    }

    [Fact]
    public async Task AddingACompanyFromAKeyListsIt()
    {
        using var ctx = await Context();
        var companies = new List<CompanyEntity> { Company };
        // Both routes share the companies list: Create appends a second company, so the next
        // GetAll returns it.
        ctx.Api.Routes["GET api/Company/GetAll"] = _ => (HttpStatusCode.OK, companies);
        ctx.Api.Routes["POST api/Company/Create"] = _ =>
        {
            companies.Add(new CompanyEntity { Id = Guid.NewGuid(), Name = "ТОВ Друга", EDRPOU = "87654321" });
            return (HttpStatusCode.OK, "");
        };
        var page = ctx.Render<Managing>();

        // The management action opens the key form, which is filled here step by step as ChooseKey
        // does on the settings page.
        page.WaitForElement(".management-info__action").Click();
        page.Find(".certificate-cmp select").Change("АЦСК Тест");
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary([1, 2, 3], "Key-6.dat"));
        page.Find("#password").Change("secret1");
        page.Find("#password").Closest("form")!.Submit();

        page.WaitForAssertion(() => Assert.Contains("ТОВ Друга", page.Find(".management-block").TextContent));
        // No popup stays open once the create succeeds.
        Assert.Empty(page.FindAll(".custom-popup"));
    }

    [Fact]
    public async Task CheckoutsAreListedAndStoreSettingsChangesAreSaved()
    {
        using var ctx = await Context();
        ctx.Api.Routes["GET api/CheckOut/GetAll/"] = _ => (HttpStatusCode.OK, new[]
        {
            new CheckoutViewModel { FiscalNumber = 4000123456, Name = "Каса 1", IsActive = true },
            new CheckoutViewModel { FiscalNumber = 4000123457, Name = "Каса 2" },
        });
        ctx.Api.Routes["GET api/StoreSettings/Get/"] = _ => (HttpStatusCode.OK, new StoreSettingsModel
        {
            StoreName = "Магазин", DefaultTaxSymbols = [new TaxDefinition { Letter = 'А', Name = "ПДВ", Percent = 20 }],
        });
        string sent = null;
        // Captures the raw body of the save request for the checks at the end.
        ctx.Api.Routes["POST api/StoreSettings/CreateOrUpdate"] = r => { sent = Body(r); return (HttpStatusCode.OK, new StoreSettingsModel()); };
        var page = ctx.Render<Settings>();

        page.WaitForAssertion(() => Assert.Contains("4000123457", page.Find(".checkouts").TextContent));
        page.Find("#edit-store-settings").Click();
        // The first element with id email-host is the field whose value becomes StoreName in the
        // sent body.
        page.FindAll("#email-host")[0].Change("Магазин №2");
        // Saving through the footer button must close the popup, and the sent body must carry the
        // new name and the current company's Id.
        page.Find(".footer__button").Click();

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".custom-popup")));
        Assert.Contains("\"StoreName\":\"Магазин №2\"", sent);
        Assert.Contains(Company.Id.ToString(), sent);
    }

    private static async Task<WebUiContext> DocumentsContext()
    {
        var ctx = await Context();
        // The Documents page loads one stored report, the one key and one region with one
        // department, as set here for both registration tests and the PDF test.
        ctx.Api.Routes["POST api/Documents/GetDocumentsByFilter"] = _ => (HttpStatusCode.OK, new[]
        {
            new Report { Id = Guid.NewGuid(), FileName = "26590012345678J1316604.XML", CreatedAt = DateTime.Now },
        });
        ctx.Api.Routes["GET api/Certificates/GetAll/"] = _ => (HttpStatusCode.OK, new[] { Key });
        ctx.Api.Routes["GET api/Documents/GetTaxOfficePlacing"] = _ => (HttpStatusCode.OK, new[]
        {
            new Region { Code = 26, Name = "Київ", Departments = [new Department { Code = 59, DistrictCode = 59, Name = "ДПІ" }] },
        });
        return ctx;
    }

    [Fact]
    public async Task TheRegistrarFormImportedFromTheKeyIsSentToRegistration()
    {
        using var ctx = await DocumentsContext();
        // The business unit with Entity 7 is the option value chosen later in the registrar form.
        ctx.Api.Routes["POST api/User/GetBusinessUnits"] = _ => (HttpStatusCode.OK, new[] { new BusinessUnitEntity { Entity = 7, Name = "Магазин №1" } });
        ctx.Api.Routes["GET api/Documents/GetRegionKATOTTG"] = _ => (HttpStatusCode.OK, Array.Empty<object>());
        ctx.Api.Routes["GET api/Documents/GetDefaultPrroFormData/"] = _ => (HttpStatusCode.OK, new AltaLia.Prro.Documents.Models.XmlForms.CreatePrroForm { TaxNumber = "12345678", CompanyName = "ТОВ Перша" });
        string sent = null;
        ctx.Api.Routes["POST api/Documents/RegisterPrroForm"] = r => { sent = Body(r); return (HttpStatusCode.OK, true); };
        var page = ctx.Render<Documents>();

        // Open the registrar dialog and confirm its footer button. Submit once to import data from
        // the key, pick business unit 7, then submit again to register.
        page.WaitForElement("#register-prro").Click();
        page.WaitForElement(".custom-popup__footer .success").Click();
        page.Find("form").Submit();
        page.WaitForElement("select.form-control").Change("7");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.NotNull(sent));
        // TaxNumber comes from the default form data route, BusinessUnit from the chosen option
        // and SerialNumber from the listed key.
        Assert.Contains("\"TaxNumber\":\"12345678\"", sent);
        Assert.Contains("\"BusinessUnit\":7", sent);
        Assert.Contains($"\"SerialNumber\":\"{Key.SerialNumber}\"", sent);
    }

    [Fact]
    public async Task TheCashierFormWithAnAddedCashierIsSentToRegistration()
    {
        using var ctx = await DocumentsContext();
        string sent = null;
        ctx.Api.Routes["POST api/Documents/RegisterCashierForm"] = r => { sent = Body(r); return (HttpStatusCode.OK, true); };
        var page = ctx.Render<Documents>();

        // Open the cashier dialog, confirm and submit the first form. Add a cashier through the
        // inner popup's form and wait for the row in the table, then submit the outer form.
        page.WaitForElement("#register-cashier").Click();
        page.WaitForElement(".custom-popup__footer button").Click();
        page.Find("form").Submit();
        page.WaitForElement(".create_button[type=button]").Click();
        page.Find("#cashier-tin").Change("1234567890");
        page.Find("#cashier-name").Change("Петренко Іван");
        page.Find("#cashier-role").Change("Касир");
        page.Find(".custom-popup form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Петренко Іван", page.Find("table").TextContent));
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.NotNull(sent));
        Assert.Contains("\"ResponsiblePersonTaxNumber\":\"1234567890\"", sent);
        // CompanyId in the body is the AppState company set in Context().
        Assert.Contains($"\"CompanyId\":\"{Company.Id}\"", sent);
    }

    [Fact]
    public async Task OpeningADocumentSavesItsPdf()
    {
        using var ctx = await DocumentsContext();
        ctx.Api.Routes["GET api/Documents/GetPdfDocumentById/"] = _ => (HttpStatusCode.OK, new byte[] { 0x25, 0x50, 0x44, 0x46 });
        var page = ctx.Render<Documents>();

        // The button in a table cell opens the single listed report.
        page.WaitForElement("td button").Click();

        // The file is saved through the PRRO.SaveAsFile JS call, with the report's .XML name
        // changed to .PDF and the content passed as base64, compared here with the base64 of %PDF.
        page.WaitForAssertion(() => Assert.Equal(["26590012345678J1316604.PDF", Convert.ToBase64String("%PDF"u8.ToArray())],
            ctx.JSInterop.VerifyInvoke("PRRO.SaveAsFile").Arguments));
    }

    [Fact]
    public async Task TicketsAreListedAndFetchedFromTheTaxServiceWithAKey()
    {
        using var ctx = await Context();
        // Stored tickets are listed when the page opens; fetching new ones through the key is a
        // separate dialog.
        ctx.Api.Routes["POST api/Documents/GetTicketsByFilter/"] = _ => (HttpStatusCode.OK, new[] { new Ticket { Number = "1", Response = "Прийнято" } });
        ctx.Api.Routes["GET api/Certificates/GetAll/"] = _ => (HttpStatusCode.OK, new[] { Key });
        string asked = null;
        // Records the request path so the company Id and key serial inside it can be checked.
        ctx.Api.Routes["GET api/Documents/GetTickets/"] = r => { asked = r.RequestUri!.AbsolutePath; return (HttpStatusCode.OK, new[] { new Ticket { Number = "2", Response = "Зареєстровано" } }); };
        var page = ctx.Render<Tickets>();
        page.WaitForAssertion(() => Assert.Contains("Прийнято", page.Find("table").TextContent));

        // The get-tickets button opens a dialog whose primary button sends the fetch.
        page.Find("#get-tickets").Click();
        page.WaitForElement(".custom-popup__footer .primary").Click();

        page.WaitForAssertion(() => Assert.Contains("Зареєстровано", page.Find("table").TextContent));
        Assert.Equal($"/api/Documents/GetTickets/{Company.Id}/{Key.SerialNumber}", asked);
    }

    [Fact]
    public async Task TheLicenceRequestSendsTheCheckoutCountAndShowsTheRefusal()
    {
        using var ctx = await Context();
        string sent = null;
        // the Web API's answer when the licence server stand-in refuses the request
        const string refusal = "Licence server stand-in: every request is refused.";
        // The error dictionary uses the refusal text as both key and message, as the API answers;
        // the page is expected to show its own fixed message instead.
        ctx.Api.Routes["POST api/System/UploadLicense/"] = r => { sent = Body(r); return (HttpStatusCode.BadRequest, new Dictionary<string, string[]> { [refusal] = [refusal] }); };
        var block = ctx.Render<LicenseSettings>();

        block.Find("#license-request").Click();
        block.Find("#checkout-count").Change("3");
        block.Find(".custom-popup form").Submit();

        block.WaitForAssertion(() => Assert.Equal("Помилка під час оновлення ліцензії", block.Find(".custom-popup .management-error-message").TextContent));
        // The body is multipart form data, so each field appears as its name, a blank line and
        // then its value.
        Assert.Contains("name=CheckoutCount\r\n\r\n3", sent);
        Assert.Contains($"name=CompanyId\r\n\r\n{Company.Id}", sent);
    }
}
