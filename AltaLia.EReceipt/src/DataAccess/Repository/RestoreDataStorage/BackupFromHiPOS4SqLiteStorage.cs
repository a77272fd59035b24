/*
 * Reads backup data for a restore. Companies and company users come from the shared main_info
 * SQLite database, while keys, shifts, receipts, checkouts, Prro states and store settings come
 * from the database that the base class's Transaction helper opens for _companyId. SetCompanyId
 * must therefore be called first. Each method opens and disposes its own scope in a using block.
 */
using Dapper;
using Microsoft.Extensions.Configuration;
using AltaLia.EReceipt.Models.Bakup;
using AltaLia.EReceipt.Models.Restore;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.DataAccess.Repository.RestoreDataStorage
{
    public class BackupFromHiPOS4SqLiteStorage : SqLiteRepository
    {
        private string _companyId;
        /// <summary>
        /// Database name passed to GetSqLiteConnection for the shared Companies and Users tables,
        /// as opposed to the per-company database chosen by _companyId.
        /// </summary>
        private const string _mainDatabaseName = "main_info";

        public BackupFromHiPOS4SqLiteStorage(IConfiguration configuration) : base(configuration){ }

        public void SetCompanyId(string companyId)
        {
            _companyId = companyId;
        }

        public async Task<System.Collections.Generic.IEnumerable<PrivateKey>> GetAllPrivateKeys()
        {
            using (var connection = Transaction(_companyId)) 
            {
                return await GetManyAsync<PrivateKey>("SELECT * FROM PrivateKeys", connection);
            }
        }

        /// <summary>
        /// Maps the constant 1 from any XmlEntities row with Uploaded equal to 0 to true.
        /// </summary>
        public async Task<bool> IsExistNotUploadedReceipts()
        {
            using(var connection = Transaction(_companyId))
            {
                return await GetOneAsync<bool>("SELECT 1 FROM XmlEntities WHERE Uploaded = 0", connection);
            }
        }

        /// <summary>
        /// Loads the matching shifts, then runs one receipt query per shift on the same scope and
        /// attaches the results, so a fiscal number with N shifts costs N + 1 queries.
        /// </summary>
        public async Task<System.Collections.Generic.IEnumerable<Shift>> GetAllShiftsByFiscalNumber(long prroFiscalNumber)
        {
            using (var connection = Transaction(_companyId))
            {
                var shifts = await GetManyAsync<Shift>("SELECT * FROM Shifts WHERE PrroFiscalNumber = @PrroFiscalNumber", connection, new { PrroFiscalNumber = prroFiscalNumber });

                foreach(var shift in shifts)
                {
                    // The join with XmlEntities brings each receipt's XML entity columns into the
                    // same row for mapping.
                    shift.Receipts = (await GetManyAsync<Receipt>("SELECT * FROM Receipts INNER JOIN XmlEntities ON Receipts.XmlEntityId = XmlEntities.Id WHERE Receipts.StorageShiftId = @ShiftId", connection, new { ShiftId = shift.Id })).ToList();
                }

                return shifts;
            }
        }

        public async Task<System.Collections.Generic.IEnumerable<Receipt>> GetReceiptsByShift(int shiftId)
        {
            using (var connection = Transaction(_companyId))
            {
                return await GetManyAsync<Receipt>("SELECT * FROM Receipts INNER JOIN XmlEntities ON Receipts.XmlEntityId = XmlEntities.Id WHERE Receipts.StorageShiftId = @ShiftId", connection, new { ShiftId = shiftId });
            }
        }

        /// <summary>
        /// Reads users of the current company from the main database, leaving out rows whose Role
        /// is 0, then adds fields from the company database to cashier and chief-cashier entries.
        /// </summary>
        public async Task<System.Collections.Generic.IEnumerable<User>> GetAllUsersWithoutAdministrator()
        {
            var companySql = "SELECT * FROM Users WHERE Role != 0 AND CompanyId = @CompanyId";
            ConcurrentBag<User> users = null;

            using (var companyConnection = Transaction(GetSqLiteConnection(_mainDatabaseName)))
            {
                var companyUsers = await GetManyAsync<User>(companySql, companyConnection, new { CompanyId = this._companyId });
                users = new ConcurrentBag<User>(companyUsers);
            }

            if (users is null)
                return users;

            // When no cashier or chief cashier has a nonzero CompanyId, there is nothing to add
            // and the main-database list is returned as it is.
            if (!users.Any(s => (s.Role == SharedModels.Enums.RoleType.Cashier || s.Role == SharedModels.Enums.RoleType.ChiefCashier) && s.CompanyId != 0))
                return users.ToList();

            var sql = "SELECT Users.* FROM Users";

            var tasks = new System.Collections.Generic.List<Task>();

            // Starts one task per distinct CompanyId among cashiers; each task reads every row of
            // Users from the database chosen by _companyId and matches each row to the
            // main-database user whose Id equals its CompanyUserId. Two CompanyId groups thus
            // start two tasks.
            foreach (var user in users.Where(s => s.Role == SharedModels.Enums.RoleType.Cashier || s.Role == SharedModels.Enums.RoleType.ChiefCashier).GroupBy(s => s.CompanyId))
            {
                tasks.Add(Task.Run(async () => 
                {
                    using (var connection = Transaction(_companyId))
                    {
                        var usersExtendedInfo = await GetManyAsync<User>(sql, connection);

                        foreach (var userExtended in usersExtendedInfo)
                        {
                            var currentUser = users.FirstOrDefault(s => s.Id == userExtended.CompanyUserId);
                            // A row whose CompanyUserId matches no main-database user throws, and
                            // awaiting Task.WhenAll below passes that exception to the caller.
                            if (currentUser is null)
                                throw new ArgumentNullException($"User not found in the {userExtended.CompanyId} table");
                            // Only these four fields are copied; the rest of the main-database
                            // record is kept.
                            currentUser.TinName = userExtended.TinName;
                            currentUser.ProgramRegistrarFiscalNumber = userExtended.ProgramRegistrarFiscalNumber;
                            currentUser.PrivateKeyEntityId = userExtended.PrivateKeyEntityId;
                            currentUser.TaxDefinitions = userExtended.TaxDefinitions;
                        }
                    }
                }));
            }

            await Task.WhenAll(tasks);

            // Returns the ConcurrentBag itself, whose enumeration order is not the order in which
            // users were read.
            return users;
        }
            

        public async Task<PrroState> GetPrroStateByFiscalNumber(long prroFiscalNumber)
        {
            using (var connection = Transaction(_companyId))
            {
                return await GetOneAsync<PrroState>("SELECT * FROM PrroStates WHERE PrroFiscalNumber = @PrroFiscalNumber", connection, new { PrroFiscalNumber = prroFiscalNumber });
            }
        }

        public async Task<System.Collections.Generic.IEnumerable<Checkout>> GetAllCheckouts()
        {
            using (var connection = Transaction(_companyId))
            {
                return await GetManyAsync<Checkout>("SELECT * FROM Checkouts", connection);
            }
        }

        public async Task<System.Collections.Generic.IEnumerable<Company>> GetAllCompanies()
        {
            using (var connection = Transaction(GetSqLiteConnection(_mainDatabaseName)))
            {
                return await GetManyAsync<Company>("SELECT * FROM Companies", connection);
            }
        }

        /// <summary>
        /// Only the listed columns are selected, so other StoreSettingsModel properties keep the
        /// values they get at construction.
        /// </summary>
        public async Task<StoreSettingsModel> GetAllStoreSettings()
        {
            using(var connection = Transaction(_companyId)) 
            {
                return await GetOneAsync<StoreSettingsModel>("SELECT StoreName, HeaderLines, FooterLines, HeaderAlign, FooterAlign, SmtpLogin, SmtpPassword, SmtpHost, SmtpPort, DefaultTaxSymbols " +
                    " FROM StoreSettings", connection);
            }
        }

    }
}
