/*
 * Exercises the Web API's receipt mail and support endpoints through ApiFixture's shared
 * application. Mail tests start a local SMTP server on a free port that writes each message as an
 * .eml file into a temp folder, point the company's settings at it, and read the file back.
 * Support tests first seed one register's offline session straight into the company's SQLite
 * database with OfflineSession: a begin document, two sales and an empty Z report, none uploaded.
 * They then call an endpoint as a support user and check the stored documents, including that
 * changed ones were signed again in a chain.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.EReceipt.Tests.Signing;
using AltaLia.EuSignCpWrapper;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Documents.Utils;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;
using Dapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebApi;

/// <summary>
/// Receipts by e-mail through the SMTP stand-in (STARTTLS with the certificate stubs/Smtp/install-certificate.sh
/// makes the machine trust) and the support tools on a register's unsent (offline) documents.
/// </summary>
public class EmailSupportTests : IClassFixture<ApiFixture>, IDisposable
{
    /// <summary>
    /// Prro is the register's fiscal number and Session its offline session, and every seeded
    /// document carries both.
    /// </summary>
    private const long Prro = 4000000001, Session = 77;
    private const string KeyPassword = "Пароль-1", Serial = "SUPPORT-TEST-KEY";
    private readonly ApiFixture _api;
    /// <summary>
    /// A key file for each test instance, written by OfflineSession and removed by Dispose.
    /// </summary>
    private readonly string _keyPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.p12");

    public EmailSupportTests(ApiFixture api) => _api = api;

    public void Dispose() => File.Delete(_keyPath);

    /// <summary>
    /// An offline receipt of one bread line and one cash payment, both equal to sum. Its time is
    /// 09:00 plus orderNumber minutes, so order 3 is timed 09:03 and the seeded documents run in
    /// order.
    /// </summary>
    private static ReceiptBase Check(string fiscalNumber, long orderNumber, decimal sum, DocumentType type = DocumentType.SaleGoods) => new()
    {
        Head = new ReceiptHead
        {
            DocumentType = type, DocumentSubType = CheckDocumentSubType.CheckGoods, Tin = "34554363", OrganizationName = "ТОВ Тест",
            PointName = "Магазин", PointAddress = "Київ", Date = DateTime.Today, Time = DateTime.Today.AddHours(9).AddMinutes(orderNumber),
            FiscalNumber = fiscalNumber, OrderNumber = orderNumber, FiscalrroNumber = Prro, CashierName = "Іваненко Іван", Offline = true
        },
        Total = new ReceiptTotal { TotalSum = sum },
        Body = new List<ReceiptBodyItem> { new() { Name = "Хліб", Amount = 1, Price = sum, Cost = sum, Letters = "А" } },
        Pay = new List<ReceiptPayItem> { new() { Name = "ГОТІВКА", Sum = sum, Provided = sum } }
    };

    /// <summary>
    /// The storage resolved from the application's root services is switched to this company before
    /// it is returned, so the calls that follow read and write that company's database.
    /// </summary>
    private IPrroStorage Storage(Guid companyId)
    {
        var storage = _api.Factory.Services.GetRequiredService<IPrroStorage>();
        storage.SetCompanyId(companyId.ToString());
        return storage;
    }

    /// <summary>
    /// A company with a cashier whose key is stored, and a shift of the register with an offline session not yet sent:
    /// its begin, sales 10.00 and 20.00 and a Z report that does not count them.
    /// </summary>
    private async Task<(Guid Company, AppIdentityUser Cashier, ShiftEntity Shift)> OfflineSession()
    {
        var company = (await _api.SaveCompany()).Id;
        await File.WriteAllBytesAsync(_keyPath, TestKeys.Pkcs12("Іваненко Іван", "34554363", KeyPassword));
        // The concrete SQLite storage is needed for InsertOrUpdatePrivateKey here and for
        // GetNotUploadedReceipts in the tests.
        var storage = (PrroSqLiteStorage)Storage(company);
        // The key record points at the file just written under Serial, the serial every seeded
        // document names.
        await storage.InsertOrUpdatePrivateKey(new PrivateKeyEntity
        {
            SerialNumber = Serial, Path = _keyPath, PasswordHash = KeyPassword, CertificateAuthorityId = 1, FullName = "Іваненко Іван",
            ValidFrom = DateTime.Today, ValidTo = DateTime.Today.AddYears(1), BusinessUnits = new()
        });
        var cashier = new AppIdentityUser
        {
            UserName = "kasyr-" + Guid.NewGuid(), Role = RoleType.Cashier, CompanyId = company, IsActive = true, FirstName = "Іван",
            LastName = "Іваненко", PrivateKeySerialNumber = Serial, ProgramRegistrarFiscalNumber = Prro
        };
        using (var scope = _api.Factory.Services.CreateScope())
            Assert.True((await scope.ServiceProvider.GetRequiredService<UserManager<AppIdentityUser>>().CreateAsync(cashier, ApiFixture.Password)).Succeeded);

        // An offline-capable register state with an open offline session, and shift 5 of that
        // register, opened at 08:00 and not closed.
        var state = new PrroStateEntity { Id = Guid.NewGuid(), PrroFiscalNumber = Prro, OfflineSessionId = Session, OfflineSupported = true };
        var shift = new ShiftEntity { Id = Guid.NewGuid(), ShiftId = 5, PrroStateId = state.Id, OpenedAt = DateTime.Today.AddHours(8) };
        Assert.True(await storage.SaveOrUpdatePrroState(state));
        Assert.True(await storage.SaveOrUpdateShift(shift));
        var zReport = new ZReportContent
        {
            Head = new ZReportHead { Tin = "34554363", FiscalNumber = "77.4.1", OrderNumber = 4, FiscalrroNumber = Prro, Date = DateTime.Today, Time = DateTime.Today.AddHours(9).AddMinutes(4), Offline = true },
            Sales = new ZReportPay(), Body = new ZReportBody()
        };
        // Order numbers run from 1 to 4. The begin document and the Z report count no sum, and the
        // Z report's empty totals leave out the 10.00 and 20.00 sales.
        var documents = new (object Entry, XmlEntityType Type, decimal Sum)[]
        {
            (Check("77.1.1", 1, 0, DocumentType.OfflineBegin), XmlEntityType.OfflineBegin, 0), (Check("77.2.1", 2, 10), XmlEntityType.Receipt, 10),
            (Check("77.3.1", 3, 20), XmlEntityType.Receipt, 20), (zReport, XmlEntityType.ZReport, 0)
        };
        foreach (var (entry, type, sum) in documents)
        {
            // Receipts and the Z report have no common head type, so the head's fields are read
            // through dynamic.
            var head = (dynamic)((dynamic)entry).Head;
            // No SignedXml or Hash is set, so the seeded documents stay unsigned until an endpoint
            // signs them again.
            Assert.True(await storage.SaveReceipt(new ReceiptEntity
            {
                Id = Guid.NewGuid(), ShiftId = shift.Id, Type = type, FiscalNumber = head.FiscalNumber, PrroFiscalNumber = Prro, OrderNumber = head.OrderNumber,
                Xml = XmlConvertor.Serialize(entry), TotalSum = sum, OfflineSessionId = Session, PrivateKeySerialNumber = Serial, CreatedAt = head.Time
            }));
        }
        return (company, cashier, shift);
    }

    private static StringContent Body(object model) => new(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

    // Each unsent document is signed over its own XML and carries the hash of the one before it.
    private static void AssertSignedInChain(List<ReceiptEntity> unsent)
    {
        // Verify returns the signed data, which must be exactly the stored XML. From the second
        // document on, the head's PreviousDocumentHash must equal the Hash stored for the document
        // before it.
        var library = EuSignCpLibraryFactory.Create();
        for (var i = 0; i < unsent.Count; i++)
        {
            Assert.Equal(unsent[i].Xml, Encoding.UTF8.GetString(library.Verify(unsent[i].SignedXml).Data));
            if (i > 0) Assert.Equal(unsent[i - 1].Hash, ((dynamic)unsent[i].ToRegistrarEntry().Head).PreviousDocumentHash);
        }
    }

    // The company's mail settings: the SMTP stand-in on this machine.
    private async Task MailSettings(Guid companyId, int port)
    {
        var settings = _api.Factory.Services.GetRequiredService<StoreSettingsStorage>();
        // The company's settings are read, only the SMTP fields and company id are changed, and
        // the whole model is written back.
        var model = await settings.Get(companyId.ToString());
        (model.SmtpHost, model.SmtpPort, model.SmtpLogin, model.SmtpPassword, model.CompanyId) = ("localhost", port, "shop@example.com", "secret", companyId);
        await settings.Update(model);
    }

    [Fact]
    public async Task ReceiptSentByEmail_ArrivesWithItsImage()
    {
        var mail = Directory.CreateTempSubdirectory().FullName;
        // Port 0 lets the server take a free port, which smtp.Port then passes to the mail
        // settings.
        using var smtp = SmtpServer.Start("--port", "0", "--folder", mail);
        var company = await _api.SaveCompany();
        await MailSettings(company.Id, smtp.Port);
        var client = await _api.Support();

        var response = await client.PostAsync("api/MessageSender/SendReceiptByEmail", Body(new ReceiptSendModel
        {
            CompanyId = company.Id, Receipt = new ReceiptExtended { Receipt = Check("1001", 1, 30), RecipientEmailAddress = "buyer@example.com" }
        }));

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        // Exactly one message file must have been written. It names the recipient in its envelope
        // header and carries the receipt image as a JPEG named after the receipt's fiscal number.
        var eml = await File.ReadAllTextAsync(Assert.Single(Directory.GetFiles(mail, "*.eml")));
        Assert.Contains("X-Envelope-To: <buyer@example.com>", eml);
        Assert.Contains("Content-Type: image/jpeg; name=1001.jpg", eml);
        Directory.Delete(mail, true);
    }

    [Fact]
    public async Task ReceiptCreated_WithItsFileAsked_IsSentByEmail()
    {
        var mail = Directory.CreateTempSubdirectory().FullName;
        using var smtp = SmtpServer.Start("--port", "0", "--folder", mail);
        // The cashier from ApiFixture is signed in on register 4000000001 of the taxpayer the
        // fiscal server knows, and the shift must be open before a sale.
        var (client, _, user) = await _api.Cashier();
        await MailSettings(user.CompanyId!.Value, smtp.Port);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/Shift/Open")).StatusCode);

        // IsNeedToSendReceiptFile with an address makes the create call itself mail the receipt,
        // and no separate send request is made.
        var sale = await client.PostAsJsonAsync("api/Receipt/Create/v2", new CreateReceiptExtended
        {
            TotalAmount = 30m, IsNeedToSendReceiptFile = true, RecipientEmailAddress = "buyer@example.com",
            Products = new List<FiscalProduct> { new() { Code = "1", Name = "Хліб", Quantity = 1, Price = 30m, TotalPrice = 30m, TaxLetters = "А" } },
            PaymentInfos = new List<FiscalPayment> { new() { Type = PaymentType.Cash, Name = "Готівка", Paid = 30m } }
        });

        Assert.Equal(HttpStatusCode.OK, sale.StatusCode);
        // The body is the fiscal number as a JSON string, so the quotes are trimmed before it is
        // matched against the attachment name.
        var fiscalNumber = (await sale.Content.ReadAsStringAsync()).Trim('"');
        Assert.Contains($"name={fiscalNumber}.jpg", await File.ReadAllTextAsync(Assert.Single(Directory.GetFiles(mail, "*.eml"))));
        Directory.Delete(mail, true);
    }

    [Fact]
    public async Task ReceiptByEmail_WithNoAddress_IsRefused()
    {
        var company = await _api.SaveCompany();
        // No SMTP server is started here, so the empty address has to be refused as a bad request
        // before any mail is sent.
        await MailSettings(company.Id, 2525);
        var client = await _api.Support();

        var response = await client.PostAsync("api/MessageSender/SendReceiptByEmail", Body(new ReceiptSendModel
        {
            CompanyId = company.Id, Receipt = new ReceiptExtended { Receipt = Check("1002", 1, 30), RecipientEmailAddress = "" }
        }));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The validation errors are keyed by field, and the single message sits under MailMessage.
        Assert.Equal("Некоректні дані для надсилання документа на електронну пошту", Assert.Single((await ApiFixture.Errors(response))["MailMessage"]));
    }

    [Fact]
    public async Task Support_CreatesUpdatesAndDeletesAnUnsentReceipt_SigningTheChainAgain()
    {
        var (company, cashier, _) = await OfflineSession();
        var client = await _api.Support();
        var storage = (PrroSqLiteStorage)Storage(company);

        // A service deposit of 5.00, added as order 9 of the session for the cashier and register
        // seeded above.
        var created = await client.PostAsync("api/Support/Create", Body(new CreateSupportReceiptModel
        {
            RegistrarEntry = Check("77.9.1", 9, 5m), DocumentType = DocumentType.SaleGoods, CheckDocumentSubType = CheckDocumentSubType.ServiceDeposit,
            OfflineSessionId = Session, UserId = cashier.Id.ToString(), FiscalNumberPrro = Prro, CompanyId = company
        }));
        // This has the same fiscal and order number as the seeded 10.00 sale, now at 12.00, so the
        // update replaces that document.
        var changed = Check("77.2.1", 2, 12m);
        var updated = await client.PostAsync("api/Support/UpdateReceipt", Body(new UpdateReceipt { RegistrarEntry = changed, CompanyId = company }));
        // The 20.00 sale, order 3, is removed by its fiscal number and register.
        var deleted = await client.PostAsync("api/Support/Delete", Body(new GetSupportReceipt { FiscalNumber = "77.3.1", FiscalPrroNumber = Prro, CompanyId = company }));

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        var unsent = await storage.GetNotUploadedReceipts(Prro);
        // Order 3 is gone and order 9 comes last: 1, 2, 4, 9.
        Assert.Equal(new[] { "77.1.1", "77.2.1", "77.4.1", "77.9.1" }, unsent.Select(r => r.FiscalNumber));
        Assert.Equal(XmlEntityType.ServiceDeposit, unsent[3].Type);
        Assert.Equal(12m, ((ReceiptBase)unsent[1].ToRegistrarEntry()).Total.TotalSum);
        // The begin document was seeded unsigned and is not checked. The documents from order 2 on
        // must all have been signed again in one chain, including the Z report, which was not
        // changed itself.
        AssertSignedInChain(unsent.Skip(1).ToList());
    }

    [Fact]
    public async Task Support_ChangesTheTimesOfUnsentDocuments_StepByStep()
    {
        var (company, _, _) = await OfflineSession();
        var client = await _api.Support();
        // 09:01:30 is the new time for order 2.
        var first = DateTime.Today.AddHours(9).AddSeconds(90);

        // Orders 2 to 3 get times from InitialTimestamp on, each 10 seconds after the one before.
        var response = await client.PostAsJsonAsync("api/Support/ChangeDocumentsTimestamp", new ChangeDocumentsTimestampModel
        {
            InitialTimestamp = first, CycleType = CycleType.Seconds, Cycle = 10, PrroFiscalNumber = Prro, OrderNumberFrom = 2, OrderNumberTo = 3, CompanyId = company
        });

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        var unsent = await ((PrroSqLiteStorage)Storage(company)).GetNotUploadedReceipts(Prro);
        // Order numbers stay as they were, and only the times change.
        Assert.Equal(new[] { 1L, 2, 3, 4 }, unsent.Select(r => r.OrderNumber));
        // Order 2 moves to 09:01:30 and order 3 to 09:01:40, both in the stored CreatedAt and, for
        // order 3, in the head of its XML.
        Assert.Equal(new[] { first, first.AddSeconds(10) }, unsent.Skip(1).Take(2).Select(r => r.CreatedAt));
        Assert.Equal(first.AddSeconds(10), unsent[2].ToRegistrarEntry().Head.Time);
        AssertSignedInChain(unsent.Skip(1).ToList());
    }

    [Fact]
    public async Task Support_UpdatesTheZReport_ToTheShiftsChecks()
    {
        var (company, _, shift) = await OfflineSession();
        var client = await _api.Support();

        var response = await client.PostAsJsonAsync("api/Support/UpdateZReport", new UpdateZReportModel { ShiftId = shift.Id, CompanyId = company.ToString() });

        Assert.True(await response.Content.ReadFromJsonAsync<bool>());
        // The seeded Z report, empty at first, must now hold the shift's two sales: 10 + 20 = 30
        // in 2 orders, with one cash pay form of 30.
        var report = (ZReportContent)(await Storage(company).GetReceiptsByShift(shift.Id)).Single(r => r.Type == XmlEntityType.ZReport).ToRegistrarEntry();
        Assert.Equal((30m, 2u, 30m), (report.Sales.Sum, report.Sales.OrdersCount, report.Sales.PayForms.Single().Sum));
    }

    [Fact]
    public async Task Support_SetsTheCashiersManualOffline_OnTheLiveOrStoredRegister_AndInTheUsersList()
    {
        // A register of its own: the other cashier of this fixture's fiscal server works on 4000000001.
        var (cashierClient, _, cashier) = await _api.Cashier(4000000002);
        var company = cashier.CompanyId!.Value;
        var client = await _api.Support();
        // Sets the mode through the support endpoint, checks that the call returned true, and
        // reads the cashier's flag back from the user list.
        async Task<bool> SetAndList(bool isOffline)
        {
            var response = await client.PostAsJsonAsync("api/Support/SetManualOffline", new SetManualOffline { UserId = cashier.Id.ToString(), IsOffline = isOffline, CompanyId = company });
            Assert.True(await response.Content.ReadFromJsonAsync<bool>());
            return (await client.GetFromJsonAsync<List<UserViewModel>>($"api/User/GetAll/{company}"))!.Single(u => u.Id == cashier.Id).IsManualOffline;
        }

        Assert.True(await SetAndList(true));
        // While the cashier is signed in, the change reaches the live register, which reports
        // ManualOffline.
        Assert.Equal(WorkMode.ManualOffline, (await cashierClient.GetFromJsonAsync<PRROInfo>("api/PRRO/GetInfo"))!.Mode);
        Assert.False(await SetAndList(false));
        Assert.Equal(WorkMode.Online, (await cashierClient.GetFromJsonAsync<PRROInfo>("api/PRRO/GetInfo"))!.Mode);
        // Signed out, the cashier's default register keeps the mode for its next start.
        Assert.Equal(HttpStatusCode.NoContent, (await cashierClient.PostAsync("api/Auth/Logout", null)).StatusCode);
        Assert.True(await SetAndList(true));
        // The flag is read straight from the company's SQLite file beside the binaries. 4000000001
        // is the default register ApiFixture.CreateUser gives every user, while this cashier's
        // live register was 4000000002.
        using var connection = new SqliteConnection($"Data Source={Path.Combine(AppContext.BaseDirectory, $"company_{company}_info.db")}");
        Assert.True(await connection.ExecuteScalarAsync<bool>("SELECT IsManualOfflineMode FROM PrroInformations WHERE FiscalNumber = 4000000001"));
    }

    [Fact]
    public async Task Support_ListsTheUnsentOfflineSessions()
    {
        var (company, _, _) = await OfflineSession();
        var client = await _api.Support();

        // With OnlyNotUploaded set, the seeded session is expected to be the only one returned.
        var response = await client.PostAsJsonAsync("api/Support/GetOfflineSessions", new GetOfflineSessionsModel { FiscalNumber = Prro, CompanyId = company, OnlyNotUploaded = true });

        Assert.Equal(Session, Assert.Single((await response.Content.ReadFromJsonAsync<List<OfflineSession>>())!).OfflineSessionId);
    }

    [Fact]
    public async Task Support_ListsTheShiftsWithUnsentDocuments()
    {
        var (company, _, shift) = await OfflineSession();
        var client = await _api.Support();

        // The seeded shift 5 is the only shift this register has, and it holds unsent documents.
        var response = await client.PostAsJsonAsync("api/Support/GetAllShifts", new GetShiftsModel { FiscalNumber = Prro, CompanyId = company });

        Assert.Equal(shift.Id, Assert.Single((await response.Content.ReadFromJsonAsync<List<ShiftEntity>>())!).Id);
    }

    [Fact]
    public async Task Support_ReadsTheStoredRegisterState()
    {
        var (company, _, _) = await OfflineSession();
        var client = await _api.Support();

        var response = await client.PostAsJsonAsync("api/Support/GetPRROStateFromStorage", new GetPrroState { FiscalNumberPrro = Prro, CompanyId = company });

        var state = await response.Content.ReadFromJsonAsync<PrroStateEntity>();
        // The state row saved by OfflineSession comes back with its register and offline session.
        Assert.Equal((Prro, Session), (state!.PrroFiscalNumber, state.OfflineSessionId));
    }
}
