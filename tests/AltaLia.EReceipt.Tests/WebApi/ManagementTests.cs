/*
 * Drives the Web API's user and company endpoints over HTTP through the ApiFixture that xUnit
 * builds once for this class and hands to all three tests. Each test first saves a fresh company
 * and takes the client from Support(). It then issues its requests in order and checks the
 * collected responses at the end. Because all three tests share one API, checks on global lists
 * use Contains rather than exact equality.
 */
using System.Net;
using System.Net.Http.Json;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.Tests.Signing;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebApi;

public class ManagementTests : IClassFixture<ApiFixture>
{
    private readonly ApiFixture _api;

    public ManagementTests(ApiFixture api) => _api = api;

    [Fact]
    public async Task Users_AreCreated_Listed_Read_Updated_AndDeleted()
    {
        var company = await _api.SaveCompany();
        var client = await _api.Support();

        // Both password fields take ApiFixture.Password, and the company's EDRPOU in the user name
        // keeps the name distinct from other tests' users.
        var create = await client.PostAsJsonAsync("api/User/Create", new
        {
            UserName = "manager-" + company.EDRPOU, FirstName = "Петро", LastName = "Іваненко", ApiFixture.Password,
            ConfirmPassword = ApiFixture.Password, Role = RoleType.Manager, CompanyId = company.Id
        });
        // Exactly one user is expected because the listing is filtered by the company just saved,
        // which has no other users.
        var user = Assert.Single((await client.GetFromJsonAsync<List<UserViewModel>>($"api/User/GetAll/{company.Id}"))!);
        // The patch repeats the current UserName and LastName and changes only FirstName, so the
        // next read shows whether just that field was stored.
        var update = await client.PatchAsJsonAsync($"api/User/Update/{user.Id}", new { user.UserName, FirstName = "Павло", user.LastName, IsActive = true });
        var updated = await client.GetFromJsonAsync<UserViewModel>($"api/User/Get/{user.Id}");
        var delete = await client.DeleteAsync($"api/User/Delete/{user.Id}");

        Assert.Equal(HttpStatusCode.NoContent, create.StatusCode);
        // The role is sent as RoleType.Manager and read back as its upper-case name.
        Assert.Equal("MANAGER", user.RoleName);
        Assert.Equal(HttpStatusCode.NoContent, update.StatusCode);
        Assert.Equal("Павло", updated!.FirstName);
        Assert.Equal(HttpStatusCode.NoContent, delete.StatusCode);
        // Once the user is deleted, reading it answers BadRequest rather than NotFound.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"api/User/Get/{user.Id}")).StatusCode);
    }

    [Fact]
    public async Task Companies_AreListed_FoundByIdAndEdrpou_AndDeleted()
    {
        var company = await _api.SaveCompany();
        var client = await _api.Support();

        var all = await client.GetFromJsonAsync<List<CompanyEntity>>("api/Company/GetAll");
        var byId = await client.GetFromJsonAsync<CompanyEntity>($"api/Company/GetById/{company.Id}");
        var byEdrpou = await client.GetFromJsonAsync<CompanyEntity>($"api/Company/GetByEDRPOU/{company.EDRPOU}");
        var delete = await client.DeleteAsync($"api/Company/Delete/{company.Id}");

        // Contains, not equality, because companies saved by the other tests in this class live in
        // the same API.
        Assert.Contains(all!, c => c.Id == company.Id);
        Assert.Equal(company.EDRPOU, byId!.EDRPOU);
        Assert.Equal(company.Id, byEdrpou!.Id);
        Assert.Equal(HttpStatusCode.NoContent, delete.StatusCode);
        Assert.DoesNotContain((await client.GetFromJsonAsync<List<CompanyEntity>>("api/Company/GetAll"))!, c => c.Id == company.Id);
    }

    [Fact]
    public async Task CompanyCreate_IsRefused_ThroughLicenceServer()
    {
        // The administrator (a licence-server client) that company creation is made for.
        await _api.CreateUser("admin@example.com", RoleType.Admin, clientId: 7);
        var client = await _api.Support();
        // The multipart fields are the key file generated for EDRPOU 87654321, the password that
        // key was sealed with, and CmpIndex and KeyType sent as form strings.
        var form = new MultipartFormDataContent
        {
            { new ByteArrayContent(TestKeys.Pkcs12("Іваненко Іван", "87654321", "пароль-1")), "PrivatePart", "key.p12" },
            { new StringContent("пароль-1"), "Password" }, { new StringContent("1"), "CmpIndex" }, { new StringContent("File"), "KeyType" }
        };

        var response = await client.PostAsync("api/Company/Create", form);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The error dictionary is keyed by the refusal text itself and holds that same text as its
        // only message.
        Assert.Equal(LicenseServer.Refusal, Assert.Single((await ApiFixture.Errors(response))[LicenseServer.Refusal]));
        // The refusal leaves behind no company with the key's EDRPOU.
        Assert.DoesNotContain((await client.GetFromJsonAsync<List<CompanyEntity>>("api/Company/GetAll"))!, c => c.EDRPOU == "87654321");
    }
}
