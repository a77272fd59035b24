/*
 * Builds the main and per-company database schemas on whichever engine UseMsSql selects, and
 * copies existing SQLite data into SQL Server. CreateMainDatabase and CreateCompanyDatabase first
 * go through CreateSqlServerDatabase, which does nothing on SQLite. They then run the schema text,
 * adapted by ForCurrentEngine, inside a Transaction. For the move, IsNeedMoveFromSqLiteToMsSql
 * decides whether a move is due. MoveSqLiteToSqlServer then copies the main database, reads the
 * company ids from its SQLite copy and copies each company database in turn, reporting progress
 * through ApiState. The table name arrays set the copy order, and their first entry is the table
 * probed to see whether a schema already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.Utils;
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace AltaLia.EReceipt.DataAccess
{
    /// <summary>
    /// Creates the main database and each company's database, and moves the SQLite databases to
    /// SQL Server. The schema uses types both engines accept: Guids are upper-case text, DateTime
    /// is Unix milliseconds (see the Dapper type handlers), bools are 0/1; SQLite takes the
    /// (MAX) types without the size.
    /// </summary>
    public class DatabaseEditor : SqLiteRepository
    {
        /// <summary>
        /// Main schema: companies and sign-in users, whose CompanyId holds a company Id as text.
        /// NVARCHAR(36) fits the 36-character text form of a Guid. Only Companies is probed before
        /// this whole text runs.
        /// </summary>
        private const string MainDatabaseSchema = @"
CREATE TABLE Companies (Id NVARCHAR(36) NOT NULL PRIMARY KEY, Name NVARCHAR(450), EDRPOU NVARCHAR(20), CompanyLicensePath NVARCHAR(450));
CREATE TABLE Users (Id NVARCHAR(36) NOT NULL PRIMARY KEY, UserName NVARCHAR(256), PasswordHash NVARCHAR(450), ClientId INT, Role INT NOT NULL, IsActive BIT NOT NULL,
    FirstName NVARCHAR(256), LastName NVARCHAR(256), CompanyId NVARCHAR(36));";

        /// <summary>
        /// Per-company schema. BIGINT columns such as OpenedAt and CreatedAt hold times as Unix
        /// milliseconds, and DECIMAL(18,2) holds the sums. Rows link by text ids and fiscal numbers
        /// with no declared foreign keys, so deletes must clear related tables themselves.
        /// </summary>
        private const string CompanyDatabaseSchema = @"
CREATE TABLE Users (Id NVARCHAR(36) NOT NULL PRIMARY KEY, PrivateKeySerialNumber NVARCHAR(450), TaxDefinitions NVARCHAR(MAX), TinName NVARCHAR(450),
    DefaultFiscalNumber BIGINT, ProgramRegistrarFiscalNumber BIGINT, IsManualOffline BIT NOT NULL DEFAULT 0);
CREATE TABLE PrivateKeys (SerialNumber NVARCHAR(450) NOT NULL PRIMARY KEY, SubjectKeyId NVARCHAR(450), FullName NVARCHAR(450), KeyType INT NOT NULL,
    Path NVARCHAR(450), ProviderName NVARCHAR(450), DeviceName NVARCHAR(450), PasswordHash NVARCHAR(450), CertificateAuthorityId INT NOT NULL,
    ValidFrom BIGINT NOT NULL, ValidTo BIGINT NOT NULL);
CREATE TABLE BusinessUnitsEntity (Entity BIGINT NOT NULL PRIMARY KEY, Name NVARCHAR(450), OrgName NVARCHAR(450), Address NVARCHAR(450));
CREATE TABLE BusinessUnits (Id NVARCHAR(36) NOT NULL PRIMARY KEY, BusinessUnitEntity BIGINT NOT NULL, ChiefCashier BIT NOT NULL);
CREATE TABLE PrivateKeysToBusinessUnits (BusinessUnitId NVARCHAR(36) NOT NULL, PrivateKeySerialNumber NVARCHAR(450) NOT NULL);
CREATE TABLE PrroInformations (FiscalNumber BIGINT NOT NULL PRIMARY KEY, BusinessUnitEntity BIGINT NOT NULL, LocalNumber BIGINT NOT NULL, Name NVARCHAR(450),
    IsActive BIT NOT NULL, IsTestingMode BIT NOT NULL, IsManualOfflineMode BIT NOT NULL, IsPrroWasDeletedWithOpenedShift BIT NOT NULL);
CREATE TABLE PrroStates (Id NVARCHAR(36) NOT NULL PRIMARY KEY, PrroFiscalNumber BIGINT NOT NULL, CurrentShiftState INT NOT NULL, NextLocalNumber BIGINT NOT NULL,
    OfflineSupported BIT NOT NULL, OfflineNextLocalNumber BIGINT NOT NULL, OfflineSeed BIGINT NOT NULL, OfflineSessionId BIGINT NOT NULL,
    OfflineSessionDuration BIGINT, OfflineSessionsMonthlyDuration BIGINT);
CREATE TABLE Shifts (Id NVARCHAR(36) NOT NULL PRIMARY KEY, ShiftId BIGINT NOT NULL, PrroStateId NVARCHAR(36), OpenUserId NVARCHAR(36), OpenedAt BIGINT NOT NULL,
    ClosedAt BIGINT, InitialBalance DECIMAL(18,2) NOT NULL, FinishBalance DECIMAL(18,2) NOT NULL, IsTestingMode BIT NOT NULL);
CREATE TABLE Receipts (Id NVARCHAR(36) NOT NULL PRIMARY KEY, ShiftId NVARCHAR(36), Type INT NOT NULL, FiscalNumber NVARCHAR(450), PrroFiscalNumber BIGINT NOT NULL,
    OrderNumber BIGINT NOT NULL, Xml NVARCHAR(MAX), SignedXml VARBINARY(MAX), Hash NVARCHAR(450), TotalSum DECIMAL(18,2) NOT NULL, OfflineSessionId BIGINT,
    PrivateKeySerialNumber NVARCHAR(450), Uploaded BIT NOT NULL, Canceled BIT NOT NULL, Revoked BIT, CreatedAt BIGINT NOT NULL);
CREATE TABLE StoreSettings (Id NVARCHAR(36) NOT NULL PRIMARY KEY, StoreName NVARCHAR(450), HeaderLines NVARCHAR(MAX), FooterLines NVARCHAR(MAX),
    HeaderAlign INT NOT NULL, FooterAlign INT NOT NULL, SmtpLogin NVARCHAR(450), SmtpPassword NVARCHAR(450), SmtpHost NVARCHAR(450), SmtpPort INT,
    DefaultTaxSymbols NVARCHAR(MAX), IsAutoCashOutEnabled BIT NOT NULL);
CREATE TABLE ReceiptExtensions (Id NVARCHAR(36) NOT NULL PRIMARY KEY, RecipientEmailAddress NVARCHAR(450), ReceiptFiscalNumber NVARCHAR(450));
CREATE TABLE Documents (Id NVARCHAR(36) NOT NULL PRIMARY KEY, FileName NVARCHAR(450), Xml NVARCHAR(MAX), CreatedAt BIGINT NOT NULL, Type INT NOT NULL);
CREATE TABLE Tickets (Id NVARCHAR(36) NOT NULL PRIMARY KEY, Type INT NOT NULL, Response NVARCHAR(MAX), Number NVARCHAR(450), DocumentId NVARCHAR(36));";

        /// <summary>
        /// Tables copied by MoveDatabase, in this order; the first name is also the probe for an
        /// existing schema on SQL Server.
        /// </summary>
        private static readonly string[] MainTables = { "Companies", "Users" };

        /// <summary>
        /// Lists all thirteen tables of CompanyDatabaseSchema so each is copied; Users, being
        /// first, is the probe.
        /// </summary>
        private static readonly string[] CompanyTables =
        {
            "Users", "PrivateKeys", "BusinessUnitsEntity", "BusinessUnits", "PrivateKeysToBusinessUnits", "PrroInformations",
            "PrroStates", "Shifts", "Receipts", "StoreSettings", "ReceiptExtensions", "Documents", "Tickets"
        };

        private readonly ILogger<DatabaseEditor> _logger;

        public DatabaseEditor(IConfiguration configuration, ILogger<DatabaseEditor> logger) : base(configuration)
        {
            _logger = logger;
        }

        /// <summary>
        /// Creates the main database (companies and users) unless its tables already exist.
        /// </summary>
        public async Task<bool> CreateMainDatabase()
        {
            try
            {
                // Returns at once on SQLite; on SQL Server the database must exist before its
                // tables can be made.
                await CreateSqlServerDatabase(MainDatabaseNameTemplate);
                // A null company id is passed here, the same way GetCompaniesId reads Companies.
                using var transaction = Transaction((string)null);
                // Each engine lists its tables in its own catalog, so the probe query differs.
                var sql = UseMsSql
                    ? "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @Name"
                    : "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @Name";
                // Zero means a fresh database; otherwise the schema is skipped, so repeated calls
                // do not fail on tables that already exist.
                if (await ExecuteScalarAsync<int>(sql, transaction, new { Name = "Companies" }) == 0)
                    await ExecuteNonQueryAsync(ForCurrentEngine(MainDatabaseSchema), transaction);
                return true;
            }
            catch (Exception e)
            {
                // Errors are logged and turned into false, not thrown, so callers must check the
                // result.
                _logger.LogError(e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the company's database with all its tables and the company's one store settings
        /// row.
        /// </summary>
        public async Task<bool> CreateCompanyDatabase(string companyId)
        {
            try
            {
                // The database name embeds the company id; CreateSqlServerDatabase removes its
                // hyphens.
                await CreateSqlServerDatabase($"company_{companyId}_info");
                using var transaction = Transaction(companyId);
                // There is no existence probe here: a repeated call for the same company fails on
                // CREATE TABLE, lands in the catch and returns false.
                await ExecuteNonQueryAsync(ForCurrentEngine(CompanyDatabaseSchema), transaction);

                // Empty header lines, footer lines and tax symbols give the new company blank
                // settings rather than nulls.
                var settings = new StoreSettingsModel { Id = Guid.NewGuid(), HeaderLines = string.Empty, FooterLines = string.Empty, DefaultTaxSymbols = new() };
                // The insert runs in the same transaction as the schema, so it targets the table
                // just made. The StoreSettings table has no CompanyId column.
                await ExecuteNonQueryAsync(GenerateSqlInsertFromObject(settings, "StoreSettings", nameof(StoreSettingsModel.CompanyId)),
                    transaction, settings);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// SQL Server is chosen in the settings while the SQLite main database is still beside the
        /// binaries.
        /// </summary>
        public Task<bool> IsNeedMoveFromSqLiteToMsSql()
        {
            // Both conditions must hold. Once MoveSqLiteToSqlServer renames the SQLite file, this
            // turns false.
            return Task.FromResult(UseMsSql && File.Exists(GetSqLiteFilePath(MainDatabaseNameTemplate)));
        }

        /// <summary>
        /// Copies the main database and every company's database from SQLite to SQL Server, then
        /// renames the SQLite main database so the move is not offered again. ApiState shows the move
        /// in progress, its percent after each company and a message when it fails.
        /// </summary>
        public async Task MoveSqLiteToSqlServer()
        {
            try
            {
                // Resets any percent or message left from an earlier run before work starts.
                ApiState.SetActionInProgress(true);
                ApiState.SetPercent(0);
                ApiState.SetMessages(null);
                var mainFilePath = GetSqLiteFilePath(MainDatabaseNameTemplate);
                await MoveDatabase(MainDatabaseNameTemplate, MainDatabaseSchema, MainTables);

                List<string> companies;
                // The SQLite connection closes at the end of this statement, before the
                // per-company loop begins.
                using (var sqLite = Transaction(GetSqLiteConnection(MainDatabaseNameTemplate)))
                    companies = (await sqLite.DbConnection.QueryAsync<string>("SELECT Id FROM Companies")).ToList();

                // Company files are named with the lower-case id, as CompaniesService makes them.
                for (var i = 0; i < companies.Count; i++)
                {
                    await MoveDatabase($"company_{companies[i].ToLowerInvariant()}_info", CompanyDatabaseSchema, CompanyTables);
                    // Integer percent after each finished company: with 3 companies it reports 33,
                    // then 66, then 100. With no companies the loop is skipped, so there is no
                    // division by zero.
                    ApiState.SetPercent((i + 1) * 100 / companies.Count);
                }

                // The rename is reached only if every database copied without an exception; after
                // a failure the file stays, so the move is offered again.
                File.Move(mainFilePath, mainFilePath + ".moved");
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                // The message is stored in ApiState and the exception is rethrown, so the caller
                // sees the failure too.
                ApiState.SetMessages($"Помилка перенесення даних до SQL Server: {e.Message}");
                throw;
            }
            finally
            {
                // Clears the flag on success and on failure alike.
                ApiState.SetActionInProgress(false);
            }
        }

        /// <summary>
        /// Copies one SQLite database into the SQL Server database of the same name, table by table
        /// and row by row.
        /// </summary>
        private async Task MoveDatabase(string databaseName, string schema, IEnumerable<string> tables)
        {
            // The true flag bypasses the UseMsSql check in CreateSqlServerDatabase, so the SQL
            // Server database is created if missing.
            await CreateSqlServerDatabase(databaseName, true);
            using var sqLite = Transaction(GetSqLiteConnection(databaseName));
            // On SQL Server the schema runs unchanged, keeping the (MAX) types, and only when the
            // first listed table is absent.
            using var sqlServer = Transaction(GetSqlConnection(databaseName));
            // The main database's tables are already there when the program has started on SQL Server.
            if (await sqlServer.DbConnection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @Name",
                    new { Name = tables.First() }) == 0)
                await sqlServer.DbConnection.ExecuteAsync(schema);

            foreach (var table in tables)
            {
                // SELECT * returns SQLite's column names, which match the SQL Server columns
                // because both schemas come from the same text.
                var rows = await sqLite.DbConnection.QueryAsync(
                    $"SELECT * FROM {table}");
                // Dapper's untyped rows can be read as dictionaries from column name to value.
                foreach (IDictionary<string, object> row in rows)
                {
                    // Builds the statement from the row's own columns. A row with Id and Name
                    // gives INSERT INTO Companies (Id, Name) VALUES (@Id, @Name). An empty table
                    // inserts nothing.
                    var sql = $"INSERT INTO {table} ({string.Join(", ", row.Keys)}) VALUES (@{string.Join(", @", row.Keys)})";
                    // DynamicParameters takes the dictionary so that each value binds to the
                    // parameter named after its column.
                    await sqlServer.DbConnection.ExecuteAsync(sql, new DynamicParameters(row));
                }
            }
        }

        private string ForCurrentEngine(string schema)
        {
            // For example, NVARCHAR(MAX) becomes NVARCHAR and VARBINARY(MAX) becomes VARBINARY; on
            // SQL Server the text passes unchanged.
            return UseMsSql ? schema : schema.Replace("(MAX)", string.Empty);
        }

        /// <summary>
        /// In SQL Server mode the database itself must exist before its tables are made.
        /// </summary>
        private async Task CreateSqlServerDatabase(string databaseName, bool isSqlServer = false)
        {
            // Skipped on SQLite unless the caller forces SQL Server, as MoveDatabase does.
            if (!UseMsSql && !isSqlServer)
                return;

            // Runs from master, because the target database may not yet exist to connect to.
            using var master = Transaction(GetSqlConnection("master"));
            // DB_ID makes the statement a no-op when the database already exists. CREATE DATABASE
            // takes no parameter for the name, so the name is spliced into dynamic SQL inside
            // brackets. Hyphens are stripped first, so company_ab-cd_info becomes
            // company_abcd_info.
            await master.DbConnection.ExecuteAsync("IF DB_ID(@Name) IS NULL EXEC('CREATE DATABASE [' + @Name + ']')",
                new { Name = databaseName.Replace("-", "") });
        }
    }
}
