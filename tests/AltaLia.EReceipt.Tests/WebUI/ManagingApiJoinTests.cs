/*
 * Runs the UI's http services, resolved from the fixture's UI service provider, against the real
 * Web API hosted by the shared ApiFixture. For the store settings calls, the bearer token is
 * lifted from the client returned by Support() and wrapped in a TokenModel passed on each call.
 */
using AltaLia.EReceipt.SharedModels.Documents;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.Tests.WebApi;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Documents.Models.XmlForms;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebUI;

/// <summary>
/// The store settings and registration documents as the UI's http services send and read them, answered by
/// the Web API's own Program.
/// </summary>
public class ManagingApiJoinTests : IClassFixture<ApiFixture>
{
    private readonly ApiFixture _api;

    public ManagingApiJoinTests(ApiFixture api) => _api = api;

    [Fact]
    public async Task ANewCompanysStoreSettings_TakeATaxGroup()
    {
        var company = await _api.SaveCompany();
        var token = new TokenModel { AccessToken = (await _api.Support()).DefaultRequestHeaders.Authorization!.Parameter! };
        var storeSettings = _api.Ui().GetRequiredService<StoreSettingsHttpService>();

        // the list TaxGroup adds to
        var settings = await storeSettings.Get(company.Id, token);
        settings.DefaultTaxSymbols.Add(new TaxDefinition { Letter = 'А', Name = "ПДВ", Percent = 20 });
        // CompanyId is set before saving so the write targets this company; re-reading the
        // settings must then yield exactly the one added definition.
        settings.CompanyId = company.Id;
        await storeSettings.CreateOrUpdate(settings, token);

        Assert.Equal('А', Assert.Single((await storeSettings.Get(company.Id, token)).DefaultTaxSymbols).Letter);
    }

    [Fact]
    public async Task AManuallyFilledCashierForm_IsRegisteredAsAMonthlyReport_AndOpensAsPdf()
    {
        // Only the user from the Cashier() tuple is used; its company and key serial fill the
        // form.
        var (_, _, user) = await _api.Cashier();
        var documents = _api.Ui().GetRequiredService<DocumentsHttpService>();

        Assert.True(await documents.RegisterCashierForm(new ExtendedCreateCashierForm
        {
            CompanyId = user.CompanyId!.Value, SerialNumber = user.PrivateKeySerialNumber, RegionCode = 26, DistrictCode = 50, TaxNumber = "34554363",
            CashierModels = [new CashierModel { ResponsiblePersonTaxNumber = "1234567890", ResponsiblePersonName = "Петренко Іван", ResponsiblePersonRole = "Касир" }]
        }));
        // The cashier's company has no other documents, so exactly one is expected after
        // registration.
        var document = Assert.Single((await documents.GetDocumentsByFilter(new DocumentsFilterModel { CompanyId = user.CompanyId.Value, Take = 10 }))!);
        var pdf = await documents.GetPdfReportById(document.Id, user.CompanyId.Value);

        // The registered XML is checked for the tag values the test name ties to a monthly report.
        Assert.Contains("<PERIOD_TYPE>1</PERIOD_TYPE>", document.Xml);
        Assert.Contains("<C_DOC_STAN>1</C_DOC_STAN>", document.Xml);
        // The PDF is checked only by its first four bytes matching the ASCII text %PDF.
        Assert.Equal("%PDF"u8.ToArray(), pdf[..4]);
    }
}
