extern alias WebApi;

using System.Net.Http.Headers;
using System.Net.Http.Json;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.Tests.Signing;
using AltaLia.EReceipt.WebUI;
using WebApi::AltaLia.EReceipt.WebApi.Classes;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebApi;

/// <summary>
/// The Web API through its own Program (its project is referenced under the alias WebApi, as every web
/// project's Program is public): the main database in a temp folder (MainDatabaseName), company databases
/// beside the binaries (removed at the end), the "license" client on the licence server stand-in, the
/// registrars on the fiscal server stand-in.
/// </summary>
public sealed class ApiFixture : IAsyncLifetime
{
    public const string Password = "Passw0rd!";
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly List<Guid> _companies = new();
    private WebApplication _licenseServer = null!;
    private WebApplication _fiscalServer = null!;

    public WebApplicationFactory<WebApi::Program> Factory { get; private set; } = null!;
    public HttpClient Client { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        _licenseServer = LicenseServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await _licenseServer.StartAsync();
        _fiscalServer = FiscalServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await _fiscalServer.StartAsync();
        Factory = new WebApplicationFactory<WebApi::Program>().WithWebHostBuilder(b => b
            .UseSetting("MainDatabaseName", Path.Combine(_folder, "companies_information"))
            .UseSetting("LicenseServer:Url", _licenseServer.Urls.First())
            .UseSetting("FiscalServer:Url", $"{_fiscalServer.Urls.First()}/fs"));
        Client = Factory.CreateClient();
    }

    // A company saved as the licence-gated Company/Create does once the licence server has answered.
    public async Task<CompanyEntity> SaveCompany(string? edrpou = null)
    {
        var company = new CompanyEntity { Id = Guid.NewGuid(), Name = "ТОВ Тест", EDRPOU = edrpou ?? Random.Shared.Next(10000000, 99999999).ToString() };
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

    // A support user of its own, signed in.
    public async Task<HttpClient> Support() => await SignedIn((await CreateUser("support-" + Guid.NewGuid(), RoleType.Support)).UserName);

    // The UI's services as its program joins them, their "client" answered by this API.
    public IServiceProvider Ui()
    {
        var services = new ServiceCollection();
        services.AddUiServices(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiUrl"] = Client.BaseAddress!.ToString(), ["UpdaterUrl"] = "http://127.0.0.1:9/"
        }).Build());
        services.AddHttpClient("client").ConfigurePrimaryHttpMessageHandler(() => Factory.Server.CreateHandler());
        return services.BuildServiceProvider().CreateScope().ServiceProvider;
    }

    /// <summary>
    /// A cashier signed in behind the licence gate: the company of the taxpayer the fiscal server stand-in
    /// knows (EDRPOU 34554363), its key saved as Certificates/Create saves it, the register made active as
    /// CheckOut/ChangeCheckOutStatus does once the licence server agrees, and then what Login does past its
    /// licence check: the registrar through FiscalServiceFactory.CreateNew and a token for it, kept as
    /// Login's filter keeps it.
    /// </summary>
    public async Task<(HttpClient Client, IProgramRegistrar Registrar, AppIdentityUser User)> Cashier(long fiscalNumber = 4000000001)
    {
        var company = await SaveCompany("34554363");
        using var scope = Factory.Services.CreateScope();
        var services = scope.ServiceProvider;
        var keys = services.GetRequiredService<PrivateKeysService>();
        var saved = await keys.ReadAndSave(new InternalCertificateCreateModel
        {
            PrivatePart = TestKeys.Pkcs12("Тестовий Касир", company.EDRPOU, Password), Password = Password, CmpIndex = 1
        }, company);
        var storage = services.GetRequiredService<IPrroStorage>();
        storage.SetCompanyId(company.Id.ToString());
        foreach (var prroInfo in (await storage.GetBusinessUnitByPrivateKeySerialNumber(saved.PrivateKeyEntity.SerialNumber)).SelectMany(b => b.PrroInfos))
        {
            prroInfo.IsActive = true;
            await storage.SaveOrUpdatePrroInfo(prroInfo);
        }

        var user = await CreateUser("kasyr-" + company.Id, RoleType.Cashier, company.Id);
        var userManager = services.GetRequiredService<UserManager<AppIdentityUser>>();
        user = (await userManager.FindByIdAsync(user.Id.ToString()))!;
        user.PrivateKeySerialNumber = saved.PrivateKeyEntity.SerialNumber;
        user.ProgramRegistrarFiscalNumber = fiscalNumber;
        user.TaxDefinitions = new List<TaxDefinition>
        {
            new() { Letter = 'А', Name = "ПДВ", Percent = 20, Type = TaxType.Tax },
            new() { Letter = 'Б', Name = "Акциз", Percent = 5, Type = TaxType.Excise }
        };
        await userManager.UpdateAsync(user);

        var registrar = await services.GetRequiredService<FiscalServiceFactory>().CreateNew(new InternalProgramRegistrarInitParameters
        {
            FiscalNumber = fiscalNumber,
            PrivateKey = await keys.Get(user.PrivateKeySerialNumber, company.Id.ToString()),
            TaxDefinition = user.TaxDefinitions,
            CompanyId = company.Id.ToString(),
            User = user
        });
        var token = services.GetRequiredService<JwtTokenService>().GetAuthToken(user, fiscalNumber, registrar.CurrentBusinessUnit.ChiefCashier);
        services.GetRequiredService<InMemoryTokenStorage>().AddOrUpdate(token);

        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
        return (client, registrar, user);
    }

    public static async Task<Dictionary<string, string[]>> Errors(HttpResponseMessage response) =>
        (await response.Content.ReadFromJsonAsync<Dictionary<string, string[]>>())!;

    public async Task DisposeAsync()
    {
        Factory.Dispose();
        await _licenseServer.DisposeAsync();
        await _fiscalServer.DisposeAsync();
        SqliteConnection.ClearAllPools();
        foreach (var company in _companies)
            File.Delete(Path.Combine(AppContext.BaseDirectory, $"company_{company}_info.db"));
        Directory.Delete(_folder, true);
    }
}
