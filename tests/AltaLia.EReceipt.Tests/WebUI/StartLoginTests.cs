/*
 * Renders the start page and MainLayout inside a WebUiContext and drives sign-in, company choice,
 * sign-out and first-run client creation through the UI's forms. The tests check the stored token,
 * the static AppState and the messages raised by the error service. Each test registers only the
 * routes its flow calls, and the handler answers any other path with a 404. Joining the AppState
 * collection keeps these tests from running in parallel with other classes that change the current
 * company.
 */
using System.Net;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Util;
using Bunit;
using Xunit;
using static AltaLia.EReceipt.Tests.WebUI.WebUiContext;

namespace AltaLia.EReceipt.Tests.WebUI;

/// <summary>Start page, sign-in, company choice, sign-out and first run, rendered in the UI's own layout.</summary>
[Collection(nameof(AppState))]
public class StartLoginTests
{
    [Fact]
    public async Task SignInWithTheRightPasswordStoresTheTokenAndShowsTheSignedInView()
    {
        using var ctx = new WebUiContext();
        // True lets the start page offer sign-in; the first-run test below sends false and gets
        // the registration form.
        ctx.Api.Routes["GET api/User/CheckIfAdminAvailable"] = _ => (HttpStatusCode.OK, true);
        // A successful login returns a fresh token, whose names the header then shows.
        ctx.Api.Routes["POST api/Auth/UIlogin"] = _ => (HttpStatusCode.OK, WebUiContext.Token());
        var page = ctx.RenderStartPage();

        SignIn(page, "password1");

        page.WaitForAssertion(() => Assert.Contains("Олена Коваль", page.Find(".header__user").TextContent));
        Assert.Empty(page.FindAll("#username"));
        // The token is kept in protected local storage under the TokenModel key.
        Assert.NotNull((await ctx.Storage.GetAsync<TokenModel>("TokenModel")).Value);
    }

    [Fact]
    public async Task AWrongPasswordShowsTheErrorAndKeepsTheSignInForm()
    {
        using var ctx = new WebUiContext();
        ctx.Api.Routes["GET api/User/CheckIfAdminAvailable"] = _ => (HttpStatusCode.OK, true);
        // The API's error shape is a 400 with a key-to-messages map; the test expects the UI to
        // show its own wrong-credentials text for this key rather than the message sent.
        ctx.Api.Routes["POST api/Auth/UIlogin"] = _ => (HttpStatusCode.BadRequest, new Dictionary<string, string[]> { ["UserNotFound"] = ["Користувача не знайдено"] });
        var page = ctx.RenderStartPage();
        // Subscribing before sign-in captures the error raised by the failed login.
        var errors = ctx.ShownErrors();

        SignIn(page, "wrongpass");

        page.WaitForAssertion(() => Assert.Equal(["Невірне ім'я користувача або пароль"], errors));
        Assert.NotNull(page.Find("#username"));
        Assert.Null((await ctx.Storage.GetAsync<TokenModel>("TokenModel")).Value);
    }

    [Fact]
    public async Task ChoosingACompanyMakesItTheCurrentOne()
    {
        using var ctx = new WebUiContext();
        var first = new CompanyEntity { Id = Guid.NewGuid(), Name = "ТОВ Перша", EDRPOU = "12345678" };
        var second = new CompanyEntity { Id = Guid.NewGuid(), Name = "ТОВ Друга", EDRPOU = "87654321" };
        ctx.Api.Routes["GET api/Company/GetAll"] = _ => (HttpStatusCode.OK, new[] { first, second });
        // Answers by the last path segment, so the page gets the company it asked for; any other
        // id falls back to the first.
        ctx.Api.Routes["GET api/Company/GetById/"] = r => (HttpStatusCode.OK, r.RequestUri!.AbsolutePath.EndsWith(second.Id.ToString()) ? second : first);
        await ctx.Storage.SetAsync("TokenModel", WebUiContext.Token());
        // With a stored token, the layout loads the companies and makes the first one current.
        var layout = ctx.RenderLayout(b => { });

        layout.WaitForAssertion(() => Assert.Equal(2, layout.FindAll("#company option").Count));
        Assert.Equal(first.Id, AppState.SelectedCompany.Id);
        // Changing the select loads that company by Id and sets it in AppState, and the header
        // then shows its name.
        layout.Find("#company").Change(second.Id.ToString());

        layout.WaitForAssertion(() => Assert.Equal(second.Id, AppState.SelectedCompany.Id));
        layout.WaitForAssertion(() => Assert.Equal("ТОВ Друга", layout.Find(".header__company").TextContent));
    }

    [Fact]
    public async Task SigningOutCallsLogoutAndForgetsTheUser()
    {
        using var ctx = new WebUiContext();
        ctx.Api.Routes["GET api/Company/GetAll"] = _ => (HttpStatusCode.OK, Array.Empty<CompanyEntity>());
        ctx.Api.Routes["POST api/Auth/logout"] = _ => (HttpStatusCode.OK, true);
        await ctx.Storage.SetAsync("TokenModel", WebUiContext.Token());
        var layout = ctx.RenderLayout(b => { });

        // The user button opens a confirmation popup, and its primary button signs out.
        layout.WaitForElement(".header__user button").Click();
        layout.WaitForElement(".custom-popup__footer .primary").Click();

        layout.WaitForAssertion(() => Assert.Empty(layout.FindAll(".header")));
        // The logged call ends in a slash and the route key does not; the handler matches by
        // prefix, so both agree.
        layout.WaitForAssertion(() => Assert.Contains("POST api/Auth/logout/", ctx.Api.Calls));
        Assert.Null((await ctx.Storage.GetAsync<TokenModel>("TokenModel")).Value);
    }

    [Fact]
    public void FirstRunShowsClientCreationAndTheLicenceServersRefusal()
    {
        using var ctx = new WebUiContext();
        // False means no admin exists yet, so the start page shows the client registration form.
        ctx.Api.Routes["GET api/User/CheckIfAdminAvailable"] = _ => (HttpStatusCode.OK, false);
        // The API's exception handler passes the licence server's refusal on as {text: [text]}.
        ctx.Api.Routes["POST api/User/CreateClient"] = _ => (HttpStatusCode.BadRequest, new Dictionary<string, string[]> { [LicenseServer.Refusal] = [LicenseServer.Refusal] });
        var page = ctx.RenderStartPage();
        var errors = ctx.ShownErrors();

        page.WaitForElement("#register");
        page.Find("#firstname").Change("Олена");
        page.Find("#lastname").Change("Коваль");
        page.Find("#email").Change("admin@example.com");
        page.Find("#password").Change("password12");
        page.Find("#confirmpassword").Change("password12");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Equal([LicenseServer.Refusal], errors));
        Assert.Contains("POST api/User/CreateClient/", ctx.Api.Calls);
        // The registration form stays after the refusal.
        Assert.NotNull(page.Find("#register"));
    }
}
