/*
 * Drives the Web API's login, logout, first-run administrator and system status endpoints over
 * HTTP through a shared ApiFixture, then checks status codes, tokens and error maps. Each test
 * creates its own user or company under a name no other test uses. Failures are read through
 * ApiFixture.Errors as a map from error key to messages.
 */
using System.Net;
using System.Net.Http.Json;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebApi;

/// <summary>
/// xUnit gives every test in this class the same ApiFixture instance, so users and companies
/// created by one test remain present for the others.
/// </summary>
public class SessionTests : IClassFixture<ApiFixture>
{
    private readonly ApiFixture _api;

    public SessionTests(ApiFixture api) => _api = api;

    [Fact]
    public async Task UILogin_ThenApiState_ThenLogout_EndsTheToken()
    {
        // The token is read from the UI login response, while the later calls use a separately
        // signed-in client for the same user.
        await _api.CreateUser("support-session", RoleType.Support);
        var login = await _api.UILogin("support-session");
        var token = await login.Content.ReadFromJsonAsync<TokenModel>();
        var client = await _api.SignedIn("support-session");

        var state = await client.GetFromJsonAsync<ApiStateModel>("api/Auth/GetApiState");
        var logout = await client.PostAsync("api/Auth/Logout", null);
        var afterLogout = await client.GetAsync("api/Company/GetAll");
        // The UI's own certificate service is called with the client's bearer token after logout,
        // and the expected null result shows that the ended token is unusable from the UI side
        // too.
        var keysAfterLogout = await _api.Ui().GetRequiredService<CertificateStateHttpService>().GetCertificatesState(client.DefaultRequestHeaders.Authorization!.Parameter!);

        // The role is expected as the upper-case string "SUPPORT" in the token, even though the
        // user was created with RoleType.Support.
        Assert.Equal("SUPPORT", token!.Role);
        Assert.False(state!.InProgress);
        Assert.Equal(HttpStatusCode.NoContent, logout.StatusCode);
        // The same client still sends its old token here, so the 401 shows that logout ended the
        // token on the server and not only on the client.
        Assert.Equal(HttpStatusCode.Unauthorized, afterLogout.StatusCode);
        Assert.Null(keysAfterLogout);
    }

    [Fact]
    public async Task UILogin_WithAPasswordOfLettersAndDigits_AsTheFormsAllow()
    {
        using var scope = _api.Factory.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<AppIdentityUser>>();
        // The user is created through UserManager with a letters-and-digits password, and
        // Succeeded being true means the identity password rules accept it.
        Assert.True((await users.CreateAsync(new AppIdentityUser { UserName = "support-simple", Role = RoleType.Support, IsActive = true }, "password12")).Succeeded);

        Assert.Equal(HttpStatusCode.OK, (await _api.UILogin("support-simple", "password12")).StatusCode);
    }

    [Fact]
    public async Task UILogin_WithWrongPassword_IsRefused()
    {
        await _api.CreateUser("support-wrong", RoleType.Support);

        // A wrong password for an existing user is reported under the same UserNotFound key as an
        // unknown user name.
        var response = await _api.UILogin("support-wrong", "Wrong0rd!");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Користувача не знайдено", Assert.Single((await ApiFixture.Errors(response))["UserNotFound"]));
    }

    [Fact]
    public async Task Login_OfCashier_IsRefused_ForCompanyWithoutLicence()
    {
        // The company is saved without a licence, which is why the cashier login below is refused.
        var company = await _api.SaveCompany();
        await _api.CreateUser("kasyr-" + company.EDRPOU, RoleType.Cashier, company.Id);

        // This posts to api/Auth/Login directly rather than through the UI login helper.
        var response = await _api.Client.PostAsJsonAsync("api/Auth/Login", new { UserName = "kasyr-" + company.EDRPOU, ApiFixture.Password });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Ліцензія не валідна", Assert.Single((await ApiFixture.Errors(response))["LicenseInvalid"]));
    }

    [Fact]
    public async Task FirstRunAdministrator_IsRefused_ThroughLicenceServer()
    {
        // Admin availability is checked before and after the refused request, so the refusal is
        // shown to leave no administrator behind.
        var before = await _api.Client.GetFromJsonAsync<bool>("api/User/CheckIfAdminAvailable");

        var response = await _api.Client.PostAsJsonAsync("api/User/CreateClient", new
        {
            Email = "admin@example.com", FirstName = "Олена", LastName = "Коваль", ApiFixture.Password, ConfirmPassword = ApiFixture.Password
        });

        Assert.False(before);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(LicenseServer.Refusal, Assert.Single((await ApiFixture.Errors(response))[LicenseServer.Refusal]));
        Assert.False(await _api.Client.GetFromJsonAsync<bool>("api/User/CheckIfAdminAvailable"));
    }

    [Fact]
    public async Task System_LicenseStatus_HardwareId_AndDatabaseMove()
    {
        var company = await _api.SaveCompany();

        var status = await _api.Client.GetFromJsonAsync<LicenceStatusModel>($"api/System/LicenseStatus/{company.Id}");
        var hardwareId = await _api.Client.GetFromJsonAsync<string>("api/System/HardwareId"); // JSON, as the UI reads it
        var isNeedMove = await _api.Client.GetFromJsonAsync<bool>("api/System/IsNeedMoveFromSqLiteToMsSql");

        // A company without a licence still reports its own EDRPOU as the identifier, while
        // IsValid is false.
        Assert.False(status!.IsValid);
        Assert.Equal(company.EDRPOU, status.CompanyIdentifier);
        Assert.False(string.IsNullOrWhiteSpace(hardwareId));
        Assert.False(isNeedMove);
    }
}
