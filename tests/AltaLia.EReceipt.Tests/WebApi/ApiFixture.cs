extern alias WebApi;

using System.Net.Http.Headers;
using System.Net.Http.Json;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebApi;

/// <summary>
/// The Web API through its own Program (its project is referenced under the alias WebApi, as every web
/// project's Program is public): the main database in a temp folder (MainDatabaseName), company databases
/// beside the binaries (removed at the end), the "license" client on the licence server stand-in.
/// </summary>
public sealed class ApiFixture : IAsyncLifetime
{
    public const string Password = "Passw0rd!";
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly List<Guid> _companies = new();
    private WebApplication _licenseServer = null!;

    public WebApplicationFactory<WebApi::Program> Factory { get; private set; } = null!;
    public HttpClient Client { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        _licenseServer = LicenseServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await _licenseServer.StartAsync();
        Factory = new WebApplicationFactory<WebApi::Program>().WithWebHostBuilder(b => b
            .UseSetting("MainDatabaseName", Path.Combine(_folder, "companies_information"))
            .UseSetting("LicenseServer:Url", _licenseServer.Urls.First()));
        Client = Factory.CreateClient();
    }

    // A company saved as the licence-gated Company/Create does once the licence server has answered.
    public async Task<CompanyEntity> SaveCompany()
    {
        var company = new CompanyEntity { Id = Guid.NewGuid(), Name = "ТОВ Тест", EDRPOU = Random.Shared.Next(10000000, 99999999).ToString() };
        _companies.Add(company.Id);
        await Factory.Services.GetRequiredService<CompaniesService>().SaveCompany(company);
        return company;
    }

    public async Task<AppIdentityUser> CreateUser(string userName, RoleType role, Guid? companyId = null, int? clientId = null)
    {
        using var scope = Factory.Services.CreateScope();
        var user = new AppIdentityUser
        {
            UserName = userName, Role = role, CompanyId = companyId, ClientId = clientId, IsActive = true,
            FirstName = "Тест", LastName = "Тестовий", DefaultFiscalNumber = 4000000001
        };
        Assert.True((await scope.ServiceProvider.GetRequiredService<UserManager<AppIdentityUser>>().CreateAsync(user, Password)).Succeeded);
        return user;
    }

    public async Task<HttpResponseMessage> UILogin(string userName, string password = Password) =>
        await Client.PostAsJsonAsync("api/Auth/UILogin", new { UserName = userName, Password = password });

    // A client carrying the bearer token UILogin gives.
    public async Task<HttpClient> SignedIn(string userName)
    {
        var token = await (await UILogin(userName)).Content.ReadFromJsonAsync<TokenModel>();
        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token!.AccessToken);
        return client;
    }

    public static async Task<Dictionary<string, string[]>> Errors(HttpResponseMessage response) =>
        (await response.Content.ReadFromJsonAsync<Dictionary<string, string[]>>())!;

    public async Task DisposeAsync()
    {
        Factory.Dispose();
        await _licenseServer.DisposeAsync();
        SqliteConnection.ClearAllPools();
        foreach (var company in _companies)
            File.Delete(Path.Combine(AppContext.BaseDirectory, $"company_{company}_info.db"));
        Directory.Delete(_folder, true);
    }
}
