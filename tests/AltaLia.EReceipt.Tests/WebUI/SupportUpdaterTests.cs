/*
 * Renders the support popups and the start page's update flow in a WebUiContext and checks the
 * bodies they post. SupportContext prepares a stored token with the SUPPORT role and a current
 * company in the static AppState, which is why the class joins the AppState collection. The popups
 * are rendered alone with a ClosePopup callback that sets a flag, which separates success (closed)
 * from a refused request (left open). The update test holds the update route on an event, so the
 * screen can be checked while the update is still running.
 */
using System.Net;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.WebUI.Shared;
using AltaLia.EReceipt.WebUI.Shared.Popups;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Dto.Enums;
using Bunit;
using Xunit;
using static AltaLia.EReceipt.Tests.WebUI.WebUiContext;

namespace AltaLia.EReceipt.Tests.WebUI;

/// <summary>Support tools (edit, create, document timestamps) and the update screen on the start page.</summary>
[Collection(nameof(AppState))]
public class SupportUpdaterTests
{
    private static async Task<WebUiContext> SupportContext()
    {
        var ctx = new WebUiContext();
        // The support tools are rendered under a token with the SUPPORT role.
        await ctx.Storage.SetAsync("TokenModel", WebUiContext.Token("SUPPORT"));
        AppState.SetCurrentCompany(new CompanyEntity { Id = Guid.NewGuid(), Name = "ТОВ Перша", EDRPOU = "12345678" });
        return ctx;
    }

    [Fact]
    public async Task EditingAReceiptNotYetUploadedSavesIt()
    {
        using var ctx = await SupportContext();
        string sent = null;
        ctx.Api.Routes["POST api/Support/UpdateReceipt/"] = r => { sent = Body(r); return (HttpStatusCode.OK, true); };
        // A receipt with empty lines, payments and taxes; only its order number is edited.
        var receipt = new ReceiptBase
        {
            Head = new ReceiptHead { DocumentType = DocumentType.SaleGoods, DocumentSubType = CheckDocumentSubType.CheckGoods, FiscalNumber = "TEST-1", OrderNumber = 5 },
            Body = [], Pay = [], Tax = [], Total = new ReceiptTotal(),
        };
        var closed = false;
        var popup = ctx.Render<SupportPopup>(p => p
            .Add(x => x.SupportReceipt, new SupportReceiptModel { Document = receipt, Uploaded = false })
            .Add(x => x.ClosePopup, () => closed = true));

        // The first text input is the order number, changed from 5 to 7; the fiscal number must be
        // posted unchanged.
        popup.FindAll("input.form-control")[0].Change("7");
        popup.Find("button.edit").Click();

        popup.WaitForAssertion(() => Assert.True(closed));
        Assert.Contains("\"OrderNumber\":7", sent);
        Assert.Contains("\"FiscalNumber\":\"TEST-1\"", sent);
    }

    [Fact]
    public async Task CreatingACashDepositSendsItForTheChosenUser()
    {
        using var ctx = await SupportContext();
        var cashier = new UserViewModel { Id = Guid.NewGuid(), UserName = "kasir@example.com", RoleName = "CASHIER" };
        ctx.Api.Routes["GET api/User/GetAll/"] = _ => (HttpStatusCode.OK, new[] { cashier });
        string sent = null;
        ctx.Api.Routes["POST api/Support/Create/"] = r => { sent = Body(r); return (HttpStatusCode.OK, "TEST-2"); };
        var closed = false;
        var popup = ctx.Render<SupportCreate>(p => p.Add(x => x.ClosePopup, () => closed = true));

        // Two selects appear once the user list has loaded: the document type first, then the
        // user.
        popup.WaitForAssertion(() => Assert.Equal(2, popup.FindAll("select").Count));
        // The type select takes the enum's numeric value as its option value.
        popup.FindAll("select")[0].Change(((int)XmlEntityType.ServiceDeposit).ToString());
        popup.FindAll("select")[1].Change(cashier.Id.ToString());
        popup.Find("#fiscal-number").Change("TEST-2");
        popup.Find("#total-sum").Change("150");
        popup.Find(".custom-popup__footer button").Click();

        popup.WaitForAssertion(() => Assert.True(closed));
        Assert.Contains("\"FiscalNumber\":\"TEST-2\"", sent);
        Assert.Contains("\"TotalSum\":150", sent);
        Assert.Contains($"\"UserId\":\"{cashier.Id}\"", sent);
        // Choosing the ServiceDeposit entity type posts the matching ServiceDeposit check sub
        // type.
        Assert.Contains($"\"CheckDocumentSubType\":{(int)CheckDocumentSubType.ServiceDeposit}", sent);
    }

    [Fact]
    public async Task ChangingTimestampsOfAnEmptyRangeShowsTheRefusalAndKeepsThePopup()
    {
        using var ctx = await SupportContext();
        string sent = null;
        const string refusal = "Невідправлених документів у вказаному діапазоні не знайдено";
        // Refuses with a 400 under the UnknownError key; the assertion expects the refusal text to
        // reach the shown errors.
        ctx.Api.Routes["POST api/Support/ChangeDocumentsTimestamp"] = r => { sent = Body(r); return (HttpStatusCode.BadRequest, new Dictionary<string, string[]> { ["UnknownError"] = [refusal] }); };
        var errors = ctx.ShownErrors();
        var closed = false;
        var popup = ctx.Render<SupportUpdateDateTime>(p => p.Add(x => x.PrroFiscalNum, 4000000001).Add(x => x.ClosePopup, () => closed = true));

        popup.Find("#change-timestamps").Click();

        popup.WaitForAssertion(() => Assert.Contains(errors, e => e.Contains(refusal)));
        // The range fields are left untouched and are sent as 0 to 0, the range that the route
        // refuses.
        Assert.Contains("\"OrderNumberFrom\":0,\"OrderNumberTo\":0", sent);
        // A refusal must leave the popup open.
        Assert.False(closed);
    }

    [Fact]
    public void TheUpdateScreenShowsBothVersionsAndStartsTheUpdate()
    {
        using var ctx = new WebUiContext();
        // The version route reads this variable on each call, so finishing the update changes what
        // GetCurrentVersion returns.
        var current = "1.0.0.0";
        using var release = new ManualResetEventSlim();
        ctx.Api.Routes["GET api/User/CheckIfAdminAvailable"] = _ => (HttpStatusCode.OK, true);
        ctx.Api.Routes["POST api/Auth/UIlogin"] = _ => (HttpStatusCode.OK, WebUiContext.Token());
        ctx.Api.Routes["GET api/Update/GetCurrentVersion/"] = _ => (HttpStatusCode.OK, current);
        ctx.Api.Routes["GET api/Update/GetLastVersion/"] = _ => (HttpStatusCode.OK, "1.1.0.0");
        // Blocks until release is set, for ten seconds at most, which keeps the screen updating
        // while both versions are checked; after that it moves the current version forward.
        ctx.Api.Routes["POST api/Update/UpdateServices/"] = _ => { release.Wait(TimeSpan.FromSeconds(10)); current = "1.1.0.0"; return (HttpStatusCode.OK, true); };
        string reported = null;
        ctx.Api.Routes["POST api/User/UpdateVersion/"] = r => { reported = Body(r); return (HttpStatusCode.OK, true); };
        var page = ctx.RenderStartPage();

        SignIn(page, "password1");
        page.WaitForElement(".custom-popup__footer .primary").Click();

        page.WaitForAssertion(() => Assert.Equal("1.1.0.0", page.Find("#last-version").TextContent));
        Assert.Equal("1.0.0.0", page.Find("#current-version").TextContent);
        page.WaitForAssertion(() => Assert.Contains("POST api/Update/UpdateServices/", ctx.Api.Calls));
        // The route is released only after its call has been seen, so the version checks above ran
        // during the update.
        release.Set();
        // The reported body is the new version as a JSON string, quotes included.
        page.WaitForAssertion(() => Assert.Equal("\"1.1.0.0\"", reported));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".updater")));
        // Once the update ends, the updater is gone and the sign-in form is back.
        Assert.NotNull(page.Find("#username"));
    }
}
