/*
 * Covers the manager's side of setup over HTTP: uploading and managing signing keys, listing and
 * activating registers, store settings, tax-office and KATOTTG lookups, and submitting register
 * and cashier registration forms with their tickets and PDFs. IClassFixture shares one ApiFixture
 * among all tests here, so each test calls Manager() to save a company and sign in a manager of
 * its own, keeping its keys and registers apart from the other tests. Key() builds the PKCS#12
 * upload, and Upload() posts it and returns the certificate's serial number, which later calls
 * need in their routes.
 */
using System.Net;
using System.Net.Http.Json;
using System.Xml.Linq;
using AltaLia.EReceipt.SharedModels.Certificates.State;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.Tests.Signing;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Core.Settings;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.KATOTTG;
using AltaLia.Prro.Documents.Models.XmlForms;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.Prro.Dto.Report;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebApi;

/// <summary>
/// Keys, registers, store settings and the registration forms through the API, as a manager of a company of
/// the taxpayer the fiscal server stand-in knows (EDRPOU 34554363); the company is saved behind the licence gate.
/// </summary>
public class KeysDocumentsTests : IClassFixture<ApiFixture>
{
    /// <summary>
    /// The container is always encrypted with this password. Key() may send a different one to test
    /// refusal.
    /// </summary>
    private const string KeyPassword = "Пароль-1";
    /// <summary>
    /// Shared by every test in the class through IClassFixture.
    /// </summary>
    private readonly ApiFixture _api;

    public KeysDocumentsTests(ApiFixture api) => _api = api;

    /// <summary>
    /// Each call saves a company with the same tax number but gets a new company id. The manager's
    /// name is derived from that id, so each test gets a separate user.
    /// </summary>
    private async Task<(Guid CompanyId, HttpClient Client)> Manager()
    {
        var company = await _api.SaveCompany("34554363");
        await _api.CreateUser("manager-" + company.Id, RoleType.Manager, company.Id);
        return (company.Id, await _api.SignedIn("manager-" + company.Id));
    }

    /// <summary>
    /// The password field is independent of the container's real password, so any value other than
    /// KeyPassword should fail to open the key. CmpIndex "1" matches the single CA index listed by
    /// CmpInfo.
    /// </summary>
    private static MultipartFormDataContent Key(string password = KeyPassword) => new()
    {
        { new ByteArrayContent(TestKeys.Pkcs12("Петренко Петро", "34554363", KeyPassword)), "PrivatePart", "key.p12" },
        { new StringContent(password), "Password" }, { new StringContent("1"), "CmpIndex" }, { new StringContent("File"), "KeyType" }
    };

    /// <summary>
    /// Single() assumes a company that has just been created has no other certificate, so it holds
    /// exactly the one uploaded here.
    /// </summary>
    private static async Task<string> Upload(HttpClient client, Guid companyId)
    {
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync($"api/Certificates/Create/{companyId}", Key())).StatusCode);
        return (await client.GetFromJsonAsync<List<CertificateViewModel>>($"api/Certificates/GetAll/{companyId}"))!.Single().SerialNumber!;
    }

    [Fact]
    public async Task Key_IsUploaded_Listed_Read_Reloaded_AndDeleted()
    {
        var (companyId, client) = await Manager();

        var serialNumber = await Upload(client, companyId);
        var key = await client.GetFromJsonAsync<PrivateKeyEntity>($"api/Certificates/Get/{serialNumber}/{companyId}");
        var states = await client.GetFromJsonAsync<List<CertificateStateModel>>("api/CertificateState/Get");
        var reload = await client.PostAsJsonAsync($"api/Certificates/ReloadPrivateKeyInformation/{companyId}", serialNumber);
        var delete = await client.DeleteAsync($"api/Certificates/Delete/{serialNumber}/{companyId}");

        Assert.Equal("Петренко Петро", key!.FullName);
        // 100001 is the business unit later used when registering a register.
        Assert.Equal(100001, Assert.Single(key.BusinessUnits).Entity);
        Assert.Equal("Петренко Петро", Assert.Single(states!).FullName);
        Assert.Equal(HttpStatusCode.NoContent, reload.StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, delete.StatusCode);
        Assert.Empty((await client.GetFromJsonAsync<List<CertificateViewModel>>($"api/Certificates/GetAll/{companyId}"))!);
    }

    [Fact]
    public async Task Key_WithWrongPassword_IsRefused()
    {
        var (companyId, client) = await Manager();

        var response = await client.PostAsync($"api/Certificates/Create/{companyId}", Key("не-той-пароль"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The expected text, including its leading space, is compared exactly. It says the private
        // key or password is wrong.
        Assert.Equal(" Невірний особистий ключ або пароль. Cпробуйте знову.", Assert.Single((await ApiFixture.Errors(response))["UnknownError"]));
        // A refused upload leaves no certificate behind.
        Assert.Empty((await client.GetFromJsonAsync<List<CertificateViewModel>>($"api/Certificates/GetAll/{companyId}"))!);
    }

    [Fact]
    public async Task BusinessUnitsOfKey_CaList_AndHardwareKeyProviders()
    {
        var (_, client) = await Manager();

        // Reads business units straight from the uploaded container without storing it.
        var units = await (await client.PostAsync("api/Certificates/GetBusinessUnitsFromPrivateKey", Key())).Content.ReadFromJsonAsync<List<BusinessUnitEntity>>();
        var cas = await _api.Client.GetFromJsonAsync<List<CASettings>>("api/Certificates/CmpInfo");
        var providers = await _api.Client.GetFromJsonAsync<List<KeyProvider>>("api/Certificates/HardwareKeyProviders");

        Assert.Contains(Assert.Single(units!).PrroInfos, p => p.FiscalNumber == 4000000001);
        Assert.Equal(1, Assert.Single(cas!).Index);
        // No hardware key providers are expected in this environment.
        Assert.Empty(providers!);
    }

    [Fact]
    public async Task Registers_AreListed_ByCompanyAndCashier_ActivationIsRefusedThroughLicenceServer()
    {
        var (companyId, client) = await Manager();
        var serialNumber = await Upload(client, companyId);
        // The first eight characters of the company id make the cashier name differ for each
        // company.
        var cashierName = "kasyr-" + companyId.ToString()[..8];
        var cashier = await client.PostAsJsonAsync("api/User/Create", new
        {
            UserName = cashierName, FirstName = "Олена", LastName = "Коваль", ApiFixture.Password, ConfirmPassword = ApiFixture.Password,
            Role = RoleType.Cashier, CompanyId = companyId, PrivateKeySerialNumber = serialNumber
        });

        // Activation goes through the licence server, which refuses. The error key and the message
        // are both LicenseServer.Refusal.
        var activate = await client.PostAsJsonAsync("api/CheckOut/ChangeCheckOutStatus", new { FiscalNumber = 4000000001, IsActive = true, CompanyId = companyId });
        var setInactiveAll = await client.PostAsJsonAsync("api/CheckOut/SetInactiveAll", companyId.ToString());
        var all = await _api.Client.GetFromJsonAsync<List<CheckoutViewModel>>($"api/CheckOut/GetAll/{companyId}");
        var byCashier = await (await _api.Client.PostAsJsonAsync("api/CheckOut/GetAllByCashierName", cashierName)).Content.ReadFromJsonAsync<List<CheckoutViewModel>>();

        Assert.Equal(HttpStatusCode.NoContent, cashier.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, activate.StatusCode);
        Assert.Equal(LicenseServer.Refusal, Assert.Single((await ApiFixture.Errors(activate))[LicenseServer.Refusal]));
        Assert.Equal(HttpStatusCode.NoContent, setInactiveAll.StatusCode);
        // After SetInactiveAll, register 4000000001 is listed inactive under its business unit's
        // name.
        Assert.Contains(all!, c => c.FiscalNumber == 4000000001 && c.BusinessUnitName == "Магазин \"Тестовий\"" && !c.IsActive);
        // Both lists are sorted before comparing, so their order does not matter. The cashier,
        // tied to the company's key, sees the same registers as the company.
        Assert.Equal(all!.Select(c => c.FiscalNumber).Order(), byCashier!.Select(c => c.FiscalNumber).Order());
    }

    [Fact]
    public async Task StoreSettings_AreUpdated_AndRead()
    {
        // Starts from the stored settings so that fields not set here are sent back unchanged.
        var (companyId, client) = await Manager();
        var settings = (await client.GetFromJsonAsync<StoreSettingsModel>($"api/StoreSettings/Get/{companyId}"))!;
        settings.CompanyId = companyId;
        settings.HeaderLines = "Магазин \"Тестовий\"\nм. Київ";
        settings.FooterLines = "Дякуємо за покупку";
        settings.SmtpHost = "127.0.0.1";
        settings.SmtpPort = 2525;
        settings.SmtpLogin = "shop@example.com";
        settings.IsAutoCashOutEnabled = true;

        var update = await client.PostAsJsonAsync("api/StoreSettings/CreateOrUpdate", settings);
        var read = await client.GetFromJsonAsync<StoreSettingsModel>($"api/StoreSettings/Get/{companyId}");

        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        Assert.Equal(settings.HeaderLines, read!.HeaderLines);
        Assert.Equal(2525, read.SmtpPort);
        Assert.True(read.IsAutoCashOutEnabled);
    }

    [Fact]
    public async Task TaxOffices_AndKatottg()
    {
        var regions = await _api.Client.GetFromJsonAsync<List<Region>>("api/Documents/GetTaxOfficePlacing");
        var top = await _api.Client.GetFromJsonAsync<List<KATOTTGItem>>("api/Documents/GetRegionKATOTTG");
        var kyiv = await _api.Client.GetFromJsonAsync<List<KATOTTGItem>>("api/Documents/GetKATOTTGByParentId/UA80000000000093317");

        // Region 26 with district 50 is the pair the registration forms below submit.
        Assert.Contains(regions!, r => r.Code == 26 && r.Departments.Any(d => d.DistrictCode == 50));
        // Only the top-level item named Київ is checked for its child count.
        Assert.Equal(10, top!.Single(i => i.Name == "Київ").ChildrenCount);
        Assert.Contains(kyiv!, i => i.Code == "UA80000000001078669" && i.Name == "Шевченківський");
    }

    [Fact]
    public async Task PrroForm_RegistersTheRegister_WithItsTicket_AndPdf()
    {
        var (companyId, client) = await Manager();
        var serialNumber = await Upload(client, companyId);
        // The defaults are filled from the company and the uploaded key, so the form's tax number
        // is the company's.
        var form = (await _api.Client.GetFromJsonAsync<CreatePrroForm>($"api/Documents/GetDefaultPrroFormData/{companyId}/{serialNumber}"))!;

        // Submits a first registration of a register with local number 3 under business unit
        // 100001, the key's own unit.
        var registered = await _api.Client.PostAsJsonAsync("api/Documents/RegisterPrroForm", new
        {
            form.TaxNumber, form.CompanyName, form.SignerName, form.SignerType, form.DocumentStan, form.PeriodType, form.DocumentCNT,
            form.DocumentNumberInPeriod, RegionCode = 26, DistrictCode = 50, Action = CreatePrroFormActionType.FirstRegistration,
            CheckoutName = "Каса 3", PrroLocalNumber = 3, BusinessUnit = 100001, KATOTTG = "UA80000000001078669",
            SerialNumber = serialNumber, CompanyId = companyId
        });
        var tickets = await _api.Client.GetFromJsonAsync<List<Ticket>>($"api/Documents/GetTickets/{companyId}/{serialNumber}");
        // The register form must be the company's only stored document.
        var document = Assert.Single((await (await _api.Client.PostAsJsonAsync("api/Documents/GetDocumentsByFilter", new { CompanyId = companyId, Take = 10 }))
            .Content.ReadFromJsonAsync<List<Report>>())!);
        var pdf = await _api.Client.GetFromJsonAsync<byte[]>($"api/Documents/GetPdfDocumentById/{document.Id}/{companyId}");
        var units = await (await client.PostAsync("api/Certificates/GetBusinessUnitsFromPrivateKey", Key())).Content.ReadFromJsonAsync<List<BusinessUnitEntity>>();

        Assert.Equal("34554363", form.TaxNumber);
        Assert.True(await registered.Content.ReadFromJsonAsync<bool>());
        // The file name is a fixed prefix, plus the form's creation month and year as MMyyyy, plus
        // a fixed suffix.
        Assert.Equal("26500034554363J131660410100000011" + form.CreatedDate.ToString("MMyyyy") + "2650.XML", document.FileName);
        // The ticket body is XML, and a RESULT element of "1" means the document was accepted.
        Assert.Equal("1", (string)XElement.Parse(Assert.Single(tickets!, t => t.DocumentId == document.Id).Response).Element("RESULT")!);
        // A PDF starts with the ASCII bytes %PDF.
        Assert.Equal("%PDF"u8.ToArray(), pdf![..4]);
        // Once registered, the new register appears among the key's business unit registers under
        // the given local number and name.
        Assert.Contains(Assert.Single(units!).PrroInfos, p => p.LocalNumber == 3 && p.Name == "Каса 3");
    }

    [Fact]
    public async Task CashierForm_IsAccepted_AndPrroFormOfUnknownBusinessUnit_IsRefusedInItsTicket()
    {
        var (companyId, client) = await Manager();
        var serialNumber = await Upload(client, companyId);
        var form = (await _api.Client.GetFromJsonAsync<CreateCashierForm>($"api/Documents/GetDefaultCashierFormData/{companyId}/{serialNumber}"))!;

        var cashiers = await _api.Client.PostAsJsonAsync("api/Documents/RegisterCashierForm", new
        {
            form.TaxNumber, form.CompanyName, form.SignerName, form.DocumentCNT, RegionCode = 26, DistrictCode = 50, SerialNumber = serialNumber,
            CompanyId = companyId, DocumentNumber = 1,
            CashierModels = new[] { new CashierModel { ResponsiblePersonTaxNumber = "2345678901", ResponsiblePersonName = "Коваль Олена" } }
        });
        // Business unit 999 is not among the key's units, so this submission is refused.
        var prro = await _api.Client.PostAsJsonAsync("api/Documents/RegisterPrroForm", new
        {
            form.TaxNumber, form.CompanyName, form.SignerName, form.DocumentCNT, RegionCode = 26, DistrictCode = 50, SerialNumber = serialNumber,
            CompanyId = companyId, PrroLocalNumber = 9, BusinessUnit = 999
        });
        var tickets = await (await _api.Client.PostAsJsonAsync("api/Documents/GetTicketsByFilter", new { CompanyId = companyId, Take = 10 })).Content.ReadFromJsonAsync<List<Ticket>>();

        Assert.True(await cashiers.Content.ReadFromJsonAsync<bool>());
        Assert.False(await prro.Content.ReadFromJsonAsync<bool>());
        // Tickets are sorted by document type so the comparison does not depend on arrival order.
        // The cashier form's RESULT is "1" (accepted) and the register form's is "0" (refused).
        Assert.Equal(new[] { (XmlDocumentSubType.RegisterCashierForm, "1"), (XmlDocumentSubType.RegisterPrroForm, "0") },
            tickets!.Select(t => ((XmlDocumentSubType)t.Type, (string)XElement.Parse(t.Response).Element("RESULT")!)).OrderBy(t => t.Item1));
    }
}
