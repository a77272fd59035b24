/*
 * Builds SQLite backup databases beside the test binaries, in the table layouts the restore reads.
 * It then runs the restore against a freshly started API and checks what arrived in identity,
 * company, key, settings and receipt storage. Each test instance owns its own ApiFixture, started
 * in InitializeAsync and disposed in DisposeAsync, so every test begins with an empty main
 * database. Database records each file it writes, and DisposeAsync deletes those files, the
 * per-company databases and the generated key file. A third test builds a DatabaseEditor set up
 * for SQL Server and checks that a failed move shows in the state the API reports.
 */
using System.Net;
using System.Net.Http.Json;
using AltaLia.EReceipt.DataAccess;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.Exceptions;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.Tests.Signing;
using AltaLia.EReceipt.Utils;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Utils;
using Dapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace AltaLia.EReceipt.Tests.WebApi;

// The backup databases lie beside the binaries, where any API would find them, and the restore's progress (the
// move to SQL Server's too) is process-wide: these tests run alone.
[CollectionDefinition(nameof(RestoreTests), DisableParallelization = true)]
public class RestoreCollection;

/// <summary>
/// Restore from the two older products' backup databases, made here in the layouts their storages read, into an
/// API with an empty main database, the fiscal server and licence server stand-ins; and the move to SQL Server.
/// </summary>
[Collection(nameof(RestoreTests))]
public class RestoreTests : IAsyncLifetime
{
    /// <summary>
    /// The password the generated PKCS#12 key is sealed with; the backup rows store it beside the
    /// key path so the restore can open the key.
    /// </summary>
    private const string KeyPassword = "Пароль-1";
    private const long Prro = 4000000001;
    private static readonly string Base = AppContext.BaseDirectory;
    /// <summary>
    /// Created per test instance rather than taken as a class fixture, so each test gets a new API
    /// and an empty main database.
    /// </summary>
    private readonly ApiFixture _api = new();
    private readonly List<string> _files = new();
    /// <summary>
    /// A unique temp path for the key file; the backup PrivateKeys rows point at it through their
    /// Path column.
    /// </summary>
    private readonly string _keyPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.p12");

    public async Task InitializeAsync()
    {
        await _api.InitializeAsync();
        // The key is issued for EDRPOU 34554363, the same code the backup company rows and the
        // created company carry.
        await File.WriteAllBytesAsync(_keyPath, TestKeys.Pkcs12("Іваненко Іван", "34554363", KeyPassword));
    }

    public async Task DisposeAsync()
    {
        // Company ids are read while the API's services are still alive, because disposing the
        // fixture first would make them unreachable.
        var companies = (await _api.Factory.Services.GetRequiredService<CompaniesService>().GetAllCompanies()).Select(c => c.Id).ToList();
        await _api.DisposeAsync();
        // Removes the backups, the company_{id}_info.db file for each company the API knew, and
        // the key file together.
        _files.Concat(companies.Select(c => Path.Combine(Base, $"company_{c}_info.db"))).Append(_keyPath).ToList().ForEach(File.Delete);
    }

    /// <summary>
    /// Creates or opens the SQLite file at Base/name, remembers it for cleanup and runs the whole
    /// multi-statement script through Dapper. The properties of rows bind to the @-named
    /// parameters; null means the script takes none.
    /// </summary>
    private void Database(string name, string sql, object? rows = null)
    {
        var path = Path.Combine(Base, name);
        _files.Add(path);
        using var connection = new SqliteConnection($"Data Source={path}");
        connection.Execute(sql, rows);
    }

    /// <summary>
    /// Converts a time to Unix milliseconds using its local offset, since DateTime.Today has Local
    /// kind. For example, 08:00 local at UTC+2 counts as 06:00 UTC.
    /// </summary>
    private static long Ms(DateTime time) => new DateTimeOffset(time).ToUnixTimeMilliseconds();

    [Fact]
    public async Task From4_StartedByCreateClient_RestoresCompanyUsersKeysAndReceipts()
    {
        // The subject key id computed from the same key file is written on both backup receipts.
        // This lets the restore tie them to the cashier's key, and the test later expects the
        // receipt to carry the cashier's PrivateKeySerialNumber.
        var subjectKeyId = _api.Factory.Services.GetRequiredService<PrivateKeysService>()
            .GetCertificateByPrivateKey(PrivateKeyUtils.GetPrivateKeyInfo(_keyPath, KeyPassword, 1)).PublicKeyID;
        var sale = new ReceiptBase
        {
            Head = new ReceiptHead
            {
                DocumentType = DocumentType.SaleGoods, DocumentSubType = CheckDocumentSubType.CheckGoods, Tin = "34554363", Date = DateTime.Today,
                Time = DateTime.Today.AddHours(9), OrderNumber = 2, FiscalNumber = "3001", FiscalrroNumber = Prro, CashierName = "Іваненко Іван"
            },
            Total = new ReceiptTotal { TotalSum = 30 }
        };
        // The main backup holds one company and three users. Afterwards only manager-old and
        // kasyr-old are expected in identity, and kasyr-old's Id 3 is the CompanyUserId the
        // company database's user row points to.
        Database("main_info.db", @"
CREATE TABLE Companies (Id INTEGER, Name TEXT, Edrpou TEXT, CompanyLicensePath TEXT);
CREATE TABLE Users (Id INTEGER, Role INTEGER, CompanyId INTEGER, UserName TEXT, PasswordHash TEXT, PrivateKeyEntityId INTEGER, IsActive INTEGER, FirstName TEXT, LastName TEXT);
INSERT INTO Companies VALUES (7001, 'ТОВ ""ТЕСТОВА ТОРГІВЛЯ""', '34554363', NULL);
INSERT INTO Users VALUES (1, 0, 7001, 'admin-old', 'h', 0, 1, 'А', 'А'), (2, 2, 7001, 'manager-old', 'h', 0, 1, 'М', 'М'), (3, 4, 7001, 'kasyr-old', 'h', 0, 1, 'К', 'К');");
        // Two documents of the shift: each keeps its own row.
        var xml = XmlConvertor.Serialize(sale);
        (sale.Head.FiscalNumber, sale.Head.OrderNumber) = ("3002", 3);
        // xml was serialized before the tuple assignment above, so Xml holds receipt 3001 with
        // order number 2, while Xml2, serialized inside the parameters object, holds 3002 with
        // order number 3. The state row's NextLocalNum of 4 is checked after the restore, and the
        // shift spans 08:00 to 20:00 today.
        Database("company_7001_info.db", @"
CREATE TABLE PrivateKeys (Id INTEGER, CertificateAuthorityId INTEGER, Path TEXT, Password TEXT, FullName TEXT, ValidFrom INTEGER, ValidTo INTEGER, CreatedAt INTEGER);
CREATE TABLE Users (Id INTEGER, CompanyId INTEGER, CompanyUserId INTEGER, TinName TEXT, ProgramRegistrarFiscalNumber INTEGER, PrivateKeyEntityId INTEGER, TaxDefinitions TEXT);
CREATE TABLE Checkouts (Id INTEGER, Name TEXT, FiscalNumber INTEGER, IsActive INTEGER, IsManualOffline INTEGER);
CREATE TABLE PrroStates (Id INTEGER, PrroFiscalNumber INTEGER, JsonPrroState TEXT, CreatedAt INTEGER);
CREATE TABLE Shifts (Id INTEGER, PrroShiftId INTEGER, InitialBalance INTEGER, FinishBalance INTEGER, OpenedAt INTEGER, ClosedAt INTEGER, PrroFiscalNumber INTEGER, IsTestingMode INTEGER);
CREATE TABLE XmlEntities (Id INTEGER, FiscalNumber TEXT, Uploaded INTEGER, Type INTEGER, Xml TEXT, SignedXml BLOB, Hash TEXT, OfflineSessionId INTEGER, CreatedAt INTEGER);
CREATE TABLE Receipts (Id INTEGER, XmlEntityId INTEGER, StorageShiftId INTEGER, CreateSubjectKeyId TEXT, CashierName TEXT, TotalSum REAL, IsTestingMode INTEGER, PrroFiscalNumber INTEGER);
CREATE TABLE StoreSettings (StoreName TEXT, HeaderLines TEXT, FooterLines TEXT, HeaderAlign INTEGER, FooterAlign INTEGER, SmtpLogin TEXT, SmtpPassword TEXT, SmtpHost TEXT, SmtpPort INTEGER, DefaultTaxSymbols TEXT);
INSERT INTO PrivateKeys VALUES (11, 1, @Key, @Password, 'Іваненко Іван', 0, 0, 0);
INSERT INTO Users VALUES (1, 7001, 3, 'Іваненко Іван', @Prro, 11, '[]');
INSERT INTO Checkouts VALUES (1, 'Каса 1', @Prro, 1, 0);
INSERT INTO PrroStates VALUES (1, @Prro, '{""ShiftState"":0,""NextLocalNum"":4}', 0);
INSERT INTO Shifts VALUES (21, 1, 0, 30, @Opened, @Closed, @Prro, 0);
INSERT INTO XmlEntities VALUES (31, '3001', 1, 0, @Xml, x'00', 'hash', NULL, @Opened), (32, '3002', 1, 0, @Xml2, x'00', 'hash', NULL, @Opened);
INSERT INTO Receipts VALUES (41, 31, 21, @SubjectKeyId, 'Іваненко Іван', 30, 0, @Prro), (42, 32, 21, @SubjectKeyId, 'Іваненко Іван', 30, 0, @Prro);
INSERT INTO StoreSettings VALUES ('Магазин з архіву', 'Вітаємо', 'Дякуємо', 1, 1, NULL, NULL, NULL, NULL, '[]');",
            new { Key = _keyPath, Password = KeyPassword, Prro, Opened = Ms(DateTime.Today.AddHours(8)), Closed = Ms(DateTime.Today.AddHours(20)), Xml = xml, Xml2 = XmlConvertor.Serialize(sale), SubjectKeyId = subjectKeyId });

        // Registering the first client on an API with an empty main database starts the restore;
        // this response is asserted further down.
        var started = await _api.Client.PostAsJsonAsync("api/User/CreateClient", new { Email = "owner@example.com", Password = "Passw0rd!", ConfirmPassword = "Passw0rd!", FirstName = "Власник", LastName = "Власник", Version = "1" });
        ApiStateModel? state;
        // Polls until InProgress is false. The 200 ms delay runs only when a poll reports
        // progress, because && short-circuits, and ContinueWith turns the finished delay into the
        // true that keeps looping.
        do state = await _api.Client.GetFromJsonAsync<ApiStateModel>("api/Auth/GetApiState");
        while (state!.InProgress && await Task.Delay(200).ContinueWith(_ => true));

        // The response body serves as the assertion message, so an unexpected status shows what
        // the API said.
        Assert.True(started.StatusCode == HttpStatusCode.BadRequest, await started.Content.ReadAsStringAsync());
        Assert.Equal("Зачекайте відбувається відновлення даних", Assert.Single((await ApiFixture.Errors(started))["RestoringData"]));
        Assert.True(state.Percent > 0);
        var company = await _api.Factory.Services.GetRequiredService<CompaniesService>().GetCompanyByEdrpou("34554363");
        using var scope = _api.Factory.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<AppIdentityUser>>();
        var cashier = await users.FindByNameAsync("kasyr-old");
        Assert.NotNull(await users.FindByNameAsync("manager-old"));
        // admin-old from the main backup is not brought into identity, while manager-old is.
        Assert.Null(await users.FindByNameAsync("admin-old"));
        // The cashier belongs to the company recreated with EDRPOU 34554363, and its registrar
        // number comes from the company database's user row.
        Assert.Equal((company!.Id, Prro), (cashier!.CompanyId!.Value, cashier.ProgramRegistrarFiscalNumber!.Value));
        Assert.Equal("Магазин з архіву", (await _api.Factory.Services.GetRequiredService<AltaLia.EReceipt.DataAccess.Repository.StoreSettingsStorage>().Get(company.Id.ToString())).StoreName);
        var storage = _api.Factory.Services.GetRequiredService<IPrroStorage>();
        // IPrroStorage must be pointed at a company with SetCompanyId before any read.
        storage.SetCompanyId(company.Id.ToString());
        var receipt = await storage.GetReceiptByFiscalNumber(Prro, "3001");
        // Order number 2 comes from receipt 3001's XML. The key serial must equal the restored
        // cashier's.
        Assert.Equal((2L, cashier.PrivateKeySerialNumber), (receipt.OrderNumber, receipt.PrivateKeySerialNumber));
        // Both XmlEntities rows come back as separate receipts; Order() makes the comparison
        // independent of storage order.
        Assert.Equal(new[] { "3001", "3002" }, (await storage.GetReceiptsByFilter(new FilterReceiptsModel { Take = 10 })).Select(r => r.FiscalNumber).Order());
        Assert.Equal(4, (await storage.GetPrroStateByFiscalNumber(Prro)).NextLocalNumber);
    }

    [Fact]
    public async Task From3_IntoTheCompanyCreatedBehindTheLicenceGate_RestoresKeysAndCashiers_ThenStopsAtTheLicence()
    {
        // The company is saved before the restore runs; the restored cashier is expected to belong
        // to this company's Id.
        var company = new AltaLia.EReceipt.SharedModels.Company.CompanyEntity { Id = Guid.NewGuid(), Name = "ТОВ Тест", EDRPOU = "34554363" };
        await _api.Factory.Services.GetRequiredService<CompaniesService>().SaveCompany(company);
        // This backup uses the other product's layout: two checkouts, the second inactive, plus an
        // administrator and cashier kasyr3, who holds key 11 and registrar @Prro.
        Database("first_instance_paymentInfo.db", @"
CREATE TABLE PrivateKeys (Id INTEGER, CertificateAuthorityId INTEGER, Path TEXT, Password TEXT, FullName TEXT, ValidFrom INTEGER, ValidTo INTEGER, CreatedAt INTEGER);
CREATE TABLE Checkouts (Id INTEGER, Name TEXT, FiscalNumber INTEGER, IsActive INTEGER, IsManualOffline INTEGER);
CREATE TABLE Users (Id INTEGER, IsAdministrator INTEGER, Role INTEGER, UserName TEXT, PasswordHash TEXT, PrivateKeyEntityId INTEGER, IsActive INTEGER, FirstName TEXT, LastName TEXT, TaxDefinitions TEXT, ProgramRegistrarFiscalNumber INTEGER);
INSERT INTO PrivateKeys VALUES (11, 1, @Key, @Password, 'Іваненко Іван', 0, 0, 0);
INSERT INTO Checkouts VALUES (1, 'Каса 1', @Prro, 1, 0), (2, 'Каса 2', 4000000002, 0, 0);
INSERT INTO Users VALUES (1, 1, 1, 'admin3', 'h', 0, 1, 'А', 'А', '[]', 0), (2, 0, 4, 'kasyr3', 'h', 11, 1, 'К', 'К', '[]', @Prro);",
            new { Key = _keyPath, Password = KeyPassword, Prro });

        // The licence is asked for last, and the stand-in refuses it.
        var refusal = await Assert.ThrowsAsync<RestoreDataException>(() => _api.Factory.Services.GetRequiredService<RestoreService>().RestoreData());

        // The restore's own exception wraps the HTTP failure from the licence request.
        Assert.IsType<HttpResponseException>(refusal.InnerException);

        // Although the restore threw, what it wrote before the licence request is still there to
        // check.
        using var scope = _api.Factory.Services.CreateScope();
        var cashier = await scope.ServiceProvider.GetRequiredService<UserManager<AppIdentityUser>>().FindByNameAsync("kasyr3");
        // In this layout the registrar number ends up in DefaultFiscalNumber, whereas the other
        // backup's cashier is checked through ProgramRegistrarFiscalNumber.
        Assert.Equal((company.Id, Prro), (cashier!.CompanyId!.Value, cashier.DefaultFiscalNumber!.Value));
        // Exactly one key is restored for the company, and the cashier points at its serial.
        var key = Assert.Single(await _api.Factory.Services.GetRequiredService<PrivateKeysService>().GetAll(company.Id.ToString()));
        Assert.Equal(key.SerialNumber, cashier.PrivateKeySerialNumber);
        var storage = _api.Factory.Services.GetRequiredService<IPrroStorage>();
        storage.SetCompanyId(company.Id.ToString());
        var registrars = (await storage.GetBusinessUnitByPrivateKeySerialNumber(key.SerialNumber)).SelectMany(b => b.PrroInfos);
        // Both checkouts show up as registrars of the key's business units and keep their active
        // flags; ordering by fiscal number fixes the compared order.
        Assert.Equal(new[] { (Prro, true), (4000000002L, false) }, registrars.Select(p => (p.FiscalNumber, p.IsActive)).OrderBy(p => p.FiscalNumber));
    }

    [Fact]
    public async Task MoveToSqlServer_IsOffered_OnlyOnSqlServerWithTheSqLiteDatabaseStillThere_AndShowsItsFailure()
    {
        // The test API runs on SQLite, so no move is offered there.
        var onSqLite = await _api.Client.GetFromJsonAsync<bool>("api/System/IsNeedMoveFromSqLiteToMsSql");
        var folder = Directory.CreateTempSubdirectory().FullName;
        // An empty file carrying the main database's name is enough for the editor to treat the
        // SQLite database as still present.
        await File.WriteAllBytesAsync(Path.Combine(folder, "companies_information.db"), Array.Empty<byte>());
        var onSqlServer = new DatabaseEditor(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["UseMsSql"] = "true", ["MainDatabaseName"] = Path.Combine(folder, "companies_information"),
            ["ConnectionStrings:DefaultConnection"] = "Server=127.0.0.1;Database={DbName};Connect Timeout=1"
        }).Build(), NullLogger<DatabaseEditor>.Instance);
        var offered = await onSqlServer.IsNeedMoveFromSqLiteToMsSql();

        // No SQL Server here: the move stops at the main database, and the state the UI polls tells so.
        await Assert.ThrowsAnyAsync<Exception>(onSqlServer.MoveSqLiteToSqlServer);
        // The state is read through the separate API, which sees the editor's failure because
        // progress state is process-wide.
        var state = await _api.Client.GetFromJsonAsync<ApiStateModel>("api/Auth/GetApiState");

        Assert.False(onSqLite);
        Assert.True(offered);
        Assert.False(state!.InProgress);
        Assert.StartsWith("Помилка перенесення даних до SQL Server", state.Message);
        Directory.Delete(folder, true);
    }
}
