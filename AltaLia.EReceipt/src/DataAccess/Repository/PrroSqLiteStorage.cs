/*
 * Reads and writes a company's private keys, business units, registrars, states, shifts and
 * receipts with hand-written SQL. Each method opens its own Transaction on the database picked by
 * the company id stored through SetCompanyId, so that call must come first. Saves go through
 * Upsert, which tries an UPDATE and falls back to an INSERT. They also chain downward: a key saves
 * its business units, and each unit saves its key link and its registrars. Reads rebuild the same
 * tree: GetPrivateKey pulls in the units, and GetBusinessUnitByPrivateKeySerialNumber pulls in the
 * registrars with one query per unit. Shift reads join PrroStates to supply the registrar's fiscal
 * number, which Shifts rows do not hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using AltaLia.EReceipt.SharedModels.Certificates.State;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.Prro.Dto.PrroInfo;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;

namespace AltaLia.EReceipt.DataAccess.Repository
{
    /// <summary>
    /// Private keys, business units, registrars, their states, shifts and fiscal documents in the
    /// database of the company chosen through SetCompanyId.
    /// </summary>
    public class PrroSqLiteStorage : SqLiteRepository, IPrroStorage
    {
        /// <summary>
        /// A shift with the fiscal number of its registrar, read through the registrar's state.
        /// </summary>
        private const string ShiftSelect =
            "SELECT Shifts.*, PrroStates.PrroFiscalNumber FROM Shifts INNER JOIN PrroStates ON Shifts.PrroStateId = PrroStates.Id ";

        /// <summary>
        /// Used by every method that calls Transaction(_companyId). It is null until SetCompanyId
        /// runs and is shared by all later calls on this instance.
        /// </summary>
        private string _companyId;

        public PrroSqLiteStorage(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Changing the id redirects every later call on this instance to another company's
        /// database.
        /// </summary>
        public void SetCompanyId(string companyId)
        {
            _companyId = companyId;
        }

        /// <summary>
        /// Updates the row the first statement finds, else inserts it.
        /// </summary>
        private async Task<bool> Upsert(string updateSql, string insertSql, object parameters)
        {
            // The update and the insert share one connection and one parameter object.
            using var connection = Transaction(_companyId);
            // The || short-circuits, so the insert runs only when the update changed no row. For a
            // new key, the update affects 0 rows, the insert 1, and the result is true. For a
            // stored key, the update affects 1 row and no insert runs. False means neither
            // statement changed a row.
            return await ExecuteNonQueryAsync(updateSql, connection, parameters) > 0
                   || await ExecuteNonQueryAsync(insertSql, connection, parameters) > 0;
        }

        #region Private keys

        public async ValueTask<PrivateKeyEntity> GetPrivateKey(string serialNumber)
        {
            PrivateKeyEntity privateKey;
            // The key is read in its own scope, so this connection closes before
            // GetBusinessUnitByPrivateKeySerialNumber opens another.
            using (var connection = Transaction(_companyId))
            {
                privateKey = await GetOneAsync<PrivateKeyEntity>("SELECT * FROM PrivateKeys WHERE SerialNumber = @SerialNumber",
                    connection, new { SerialNumber = serialNumber });
            }

            // A missing key returns null without a unit lookup; a found key gets its units and
            // their registrars.
            if (privateKey != null)
                privateKey.BusinessUnits = (await GetBusinessUnitByPrivateKeySerialNumber(serialNumber)).ToList();
            return privateKey;
        }

        public async Task<IEnumerable<PrivateKeyEntity>> GetAllPrivateKeys()
        {
            using var connection = Transaction(_companyId);
            // ToList builds the list before the using scope ends the connection.
            return (await GetManyAsync<PrivateKeyEntity>("SELECT * FROM PrivateKeys", connection))?.ToList();
        }

        public async Task<bool> IsExistPrivateKeyBySerialNumber(string serialNumber)
        {
            using var connection = Transaction(_companyId);
            // The query yields a row holding 1 only when the serial number is stored.
            return await GetOneAsync<bool>("SELECT 1 FROM PrivateKeys WHERE SerialNumber = @SerialNumber", connection,
                new { SerialNumber = serialNumber });
        }

        /// <summary>
        /// Saves the key and, when it carries them, its business units with their registrars.
        /// </summary>
        public async Task<bool> InsertOrUpdatePrivateKey(PrivateKeyEntity privateKey)
        {
            // Matched by SerialNumber; on update, every other column is overwritten from the
            // entity.
            var result = await Upsert(
                "UPDATE PrivateKeys SET SubjectKeyId = @SubjectKeyId, FullName = @FullName, KeyType = @KeyType, Path = @Path, ProviderName = @ProviderName, " +
                "DeviceName = @DeviceName, PasswordHash = @PasswordHash, CertificateAuthorityId = @CertificateAuthorityId, ValidFrom = @ValidFrom, ValidTo = @ValidTo " +
                "WHERE SerialNumber = @SerialNumber",
                "INSERT INTO PrivateKeys (SerialNumber, SubjectKeyId, FullName, KeyType, Path, ProviderName, DeviceName, PasswordHash, CertificateAuthorityId, ValidFrom, ValidTo) " +
                "VALUES (@SerialNumber, @SubjectKeyId, @FullName, @KeyType, @Path, @ProviderName, @DeviceName, @PasswordHash, @CertificateAuthorityId, @ValidFrom, @ValidTo)",
                privateKey);

            // A null unit list saves only the key. Because of &&, once a save returns false the
            // remaining units are not attempted.
            foreach (var businessUnit in privateKey.BusinessUnits ?? new List<BusinessUnitEntity>())
                result = result && await SaveOrUpdateBusinessUnit(businessUnit, privateKey.SerialNumber);

            return result;
        }

        /// <summary>
        /// Removes the key with its links to business units.
        /// </summary>
        public async Task<bool> DeletePrivateKey(string serialNumber)
        {
            using var connection = Transaction(_companyId);
            // Units go first because finding them needs the link rows, which the second statement
            // then deletes. Rows in BusinessUnitsEntity and PrroInformations stay.
            await ExecuteNonQueryAsync(
                "DELETE FROM BusinessUnits WHERE Id IN (SELECT BusinessUnitId FROM PrivateKeysToBusinessUnits WHERE PrivateKeySerialNumber = @SerialNumber); " +
                "DELETE FROM PrivateKeysToBusinessUnits WHERE PrivateKeySerialNumber = @SerialNumber",
                connection, new { SerialNumber = serialNumber });
            // True only when a PrivateKeys row was removed; a missing key gives false even if
            // links were cleared.
            return await ExecuteNonQueryAsync("DELETE FROM PrivateKeys WHERE SerialNumber = @SerialNumber", connection,
                new { SerialNumber = serialNumber }) > 0;
        }

        public async Task<PrivateKeyEntity> GetPrivateKeyByUser(Guid userId)
        {
            using var connection = Transaction(_companyId);
            // A user reaches a key through Users.PrivateKeySerialNumber; a user without a key
            // yields no row.
            return await GetOneAsync<PrivateKeyEntity>(
                "SELECT PrivateKeys.* FROM PrivateKeys INNER JOIN Users ON Users.PrivateKeySerialNumber = PrivateKeys.SerialNumber WHERE Users.Id = @UserId",
                connection, new { UserId = userId });
        }

        /// <summary>
        /// Every key of the company with the user it is given to, if any.
        /// </summary>
        public async Task<IEnumerable<CertificateStateModel>> GetPrivateKeyStatesByUser()
        {
            using var connection = Transaction(_companyId);
            // The LEFT JOIN keeps keys given to nobody, with a null UserId; a key set on two users
            // appears twice.
            return (await GetManyAsync<CertificateStateModel>(
                "SELECT Users.Id AS UserId, PrivateKeys.FullName, PrivateKeys.ValidTo FROM PrivateKeys LEFT JOIN Users ON Users.PrivateKeySerialNumber = PrivateKeys.SerialNumber",
                connection))?.ToList();
        }

        /// <summary>
        /// Ids of all companies, from the main database.
        /// </summary>
        public async Task<IEnumerable<Guid>> GetCompaniesId()
        {
            // The null company id selects the main database, where Companies lives.
            using var connection = Transaction((string)null);
            return (await GetManyAsync<Guid>("SELECT Id FROM Companies", connection))?.ToList();
        }

        #endregion

        #region Business units and registrars

        public async ValueTask<IEnumerable<BusinessUnitEntity>> GetBusinessUnitByPrivateKeySerialNumber(string serialNumber)
        {
            using var connection = Transaction(_companyId);
            // ChiefCashier comes from this key's own BusinessUnits row, so one unit can be chief
            // cashier for one key and not for another. Name and address come from the shared
            // BusinessUnitsEntity row.
            var businessUnits = (await GetManyAsync<BusinessUnitEntity>(
                "SELECT BusinessUnitsEntity.*, BusinessUnits.ChiefCashier FROM BusinessUnits " +
                "INNER JOIN BusinessUnitsEntity ON BusinessUnits.BusinessUnitEntity = BusinessUnitsEntity.Entity " +
                "INNER JOIN PrivateKeysToBusinessUnits ON BusinessUnits.Id = PrivateKeysToBusinessUnits.BusinessUnitId " +
                "WHERE PrivateKeysToBusinessUnits.PrivateKeySerialNumber = @SerialNumber",
                connection, new { SerialNumber = serialNumber })).ToList();

            // One extra query per unit fills its registrars, reusing the same connection.
            foreach (var businessUnit in businessUnits)
                businessUnit.PrroInfos = (await GetManyAsync<PrroInfoEntity>(
                    "SELECT * FROM PrroInformations WHERE BusinessUnitEntity = @Entity", connection, new { businessUnit.Entity })).ToList();

            return businessUnits;
        }

        public async Task<IEnumerable<BusinessUnitEntity>> GetAllBusinessUnitsByCompanyWithoutPrroInfo()
        {
            using var connection = Transaction(_companyId);
            // Reads only BusinessUnitsEntity, so ChiefCashier and the registrars stay unset.
            return (await GetManyAsync<BusinessUnitEntity>("SELECT * FROM BusinessUnitsEntity", connection))?.ToList();
        }

        /// <summary>
        /// Saves the unit, its link to the key and its registrars. A registrar already stored keeps
        /// its own settings (active, testing, offline); only its name and numbers are refreshed.
        /// </summary>
        public async Task<bool> SaveOrUpdateBusinessUnit(BusinessUnitEntity businessUnit, string privateKeySerialNumber)
        {
            // First step: the shared unit row, matched by its Entity number.
            var result = await Upsert(
                "UPDATE BusinessUnitsEntity SET Name = @Name, OrgName = @OrgName, Address = @Address WHERE Entity = @Entity",
                "INSERT INTO BusinessUnitsEntity (Entity, Name, OrgName, Address) VALUES (@Entity, @Name, @OrgName, @Address)",
                businessUnit);

            // A fresh Id is made on every call but is used only when the update below finds no
            // unit row of this entity linked to this key.
            var link = new
            {
                Id = Guid.NewGuid(),
                BusinessUnitEntity = businessUnit.Entity,
                businessUnit.ChiefCashier,
                PrivateKeySerialNumber = privateKeySerialNumber
            };
            // Second step: the update refreshes ChiefCashier on this key's unit row. If there is
            // none, the insert adds the unit row and its link under the new Id. A unit shared by
            // two keys therefore ends up with two BusinessUnits rows.
            result = result && await Upsert(
                "UPDATE BusinessUnits SET ChiefCashier = @ChiefCashier WHERE BusinessUnitEntity = @BusinessUnitEntity AND Id IN " +
                "(SELECT BusinessUnitId FROM PrivateKeysToBusinessUnits WHERE PrivateKeySerialNumber = @PrivateKeySerialNumber)",
                "INSERT INTO BusinessUnits (Id, BusinessUnitEntity, ChiefCashier) VALUES (@Id, @BusinessUnitEntity, @ChiefCashier); " +
                "INSERT INTO PrivateKeysToBusinessUnits (BusinessUnitId, PrivateKeySerialNumber) VALUES (@Id, @PrivateKeySerialNumber)",
                link);

            // Third step: the registrars; a null list adds nothing further.
            foreach (var prroInfo in businessUnit.PrroInfos ?? new List<PrroInfoEntity>())
            {
                // Ties the registrar to this unit, replacing whatever BusinessUnitEntity it
                // carried.
                prroInfo.BusinessUnitEntity = businessUnit.Entity;
                // This update leaves IsActive, IsTestingMode, IsManualOfflineMode and
                // IsPrroWasDeletedWithOpenedShift unchanged; only a newly inserted registrar takes
                // those flags from the entity.
                result = result && await Upsert(
                    "UPDATE PrroInformations SET BusinessUnitEntity = @BusinessUnitEntity, LocalNumber = @LocalNumber, Name = @Name WHERE FiscalNumber = @FiscalNumber",
                    PrroInfoInsert, prroInfo);
            }

            return result;
        }

        /// <summary>
        /// Shared by both registrar saves; it writes every column, flags included.
        /// </summary>
        private const string PrroInfoInsert =
            "INSERT INTO PrroInformations (FiscalNumber, BusinessUnitEntity, LocalNumber, Name, IsActive, IsTestingMode, IsManualOfflineMode, IsPrroWasDeletedWithOpenedShift) " +
            "VALUES (@FiscalNumber, @BusinessUnitEntity, @LocalNumber, @Name, @IsActive, @IsTestingMode, @IsManualOfflineMode, @IsPrroWasDeletedWithOpenedShift)";

        public async ValueTask<bool> SaveOrUpdatePrroInfo(PrroInfoEntity prroInfo)
        {
            // Unlike the save inside SaveOrUpdateBusinessUnit, this update also overwrites the
            // flags, so this is where a registrar's settings change.
            return await Upsert(
                "UPDATE PrroInformations SET BusinessUnitEntity = @BusinessUnitEntity, LocalNumber = @LocalNumber, Name = @Name, IsActive = @IsActive, " +
                "IsTestingMode = @IsTestingMode, IsManualOfflineMode = @IsManualOfflineMode, IsPrroWasDeletedWithOpenedShift = @IsPrroWasDeletedWithOpenedShift " +
                "WHERE FiscalNumber = @FiscalNumber",
                PrroInfoInsert, prroInfo);
        }

        public async ValueTask<bool> SaveOrUpdatePrroState(PrroStateEntity state)
        {
            // Matched by Id, so saving a state with a new Id for an already stored fiscal number
            // adds a second row for that registrar.
            return await Upsert(
                "UPDATE PrroStates SET PrroFiscalNumber = @PrroFiscalNumber, CurrentShiftState = @CurrentShiftState, NextLocalNumber = @NextLocalNumber, " +
                "OfflineSupported = @OfflineSupported, OfflineNextLocalNumber = @OfflineNextLocalNumber, OfflineSeed = @OfflineSeed, OfflineSessionId = @OfflineSessionId, " +
                "OfflineSessionDuration = @OfflineSessionDuration, OfflineSessionsMonthlyDuration = @OfflineSessionsMonthlyDuration WHERE Id = @Id",
                "INSERT INTO PrroStates (Id, PrroFiscalNumber, CurrentShiftState, NextLocalNumber, OfflineSupported, OfflineNextLocalNumber, OfflineSeed, OfflineSessionId, " +
                "OfflineSessionDuration, OfflineSessionsMonthlyDuration) VALUES (@Id, @PrroFiscalNumber, @CurrentShiftState, @NextLocalNumber, @OfflineSupported, " +
                "@OfflineNextLocalNumber, @OfflineSeed, @OfflineSessionId, @OfflineSessionDuration, @OfflineSessionsMonthlyDuration)",
                state);
        }

        public async Task<PrroStateEntity> GetPrroStateByFiscalNumber(long prroFiscalNumber)
        {
            using var connection = Transaction(_companyId);
            // Looks the state up by fiscal number, not by the Id that the save matches on.
            return await GetOneAsync<PrroStateEntity>("SELECT * FROM PrroStates WHERE PrroFiscalNumber = @PrroFiscalNumber", connection,
                new { PrroFiscalNumber = prroFiscalNumber });
        }

        #endregion

        #region Shifts

        public async Task<bool> SaveOrUpdateShift(ShiftEntity shift)
        {
            // Matched by Id, the local Guid; the ShiftId column holds the server's shift number.
            return await Upsert(
                "UPDATE Shifts SET ShiftId = @ShiftId, PrroStateId = @PrroStateId, OpenedAt = @OpenedAt, ClosedAt = @ClosedAt, InitialBalance = @InitialBalance, " +
                "FinishBalance = @FinishBalance, IsTestingMode = @IsTestingMode WHERE Id = @Id",
                "INSERT INTO Shifts (Id, ShiftId, PrroStateId, OpenedAt, ClosedAt, InitialBalance, FinishBalance, IsTestingMode) " +
                "VALUES (@Id, @ShiftId, @PrroStateId, @OpenedAt, @ClosedAt, @InitialBalance, @FinishBalance, @IsTestingMode)",
                shift);
        }

        public async Task<ShiftEntity> GetLastShiftForPrro(long prroFiscalNumber)
        {
            using var connection = Transaction(_companyId);
            // OpenedAt is stored as milliseconds, so descending order puts the most recently
            // opened shift first.
            return await GetOneAsync<ShiftEntity>(ShiftSelect + "WHERE PrroStates.PrroFiscalNumber = @PrroFiscalNumber ORDER BY Shifts.OpenedAt DESC",
                connection, new { PrroFiscalNumber = prroFiscalNumber });
        }

        public async Task<ShiftEntity> GetShiftByShiftServerId(int shiftServerId, long prroFiscalNumber)
        {
            using var connection = Transaction(_companyId);
            // The server shift number is matched together with the registrar's fiscal number,
            // reached through the state join.
            return await GetOneAsync<ShiftEntity>(ShiftSelect + "WHERE Shifts.ShiftId = @ShiftId AND PrroStates.PrroFiscalNumber = @PrroFiscalNumber",
                connection, new { ShiftId = shiftServerId, PrroFiscalNumber = prroFiscalNumber });
        }

        public async Task<ShiftEntity> GetShiftByReceiptFiscalNumber(string receiptFiscalNumber)
        {
            using var connection = Transaction(_companyId);
            // Receipts.ShiftId holds the local Shifts.Id, not the server number, so the subquery
            // compares it with Shifts.Id.
            return await GetOneAsync<ShiftEntity>(ShiftSelect + "WHERE Shifts.Id IN (SELECT ShiftId FROM Receipts WHERE FiscalNumber = @FiscalNumber)",
                connection, new { FiscalNumber = receiptFiscalNumber });
        }

        /// <summary>
        /// The shift the user opened and has not closed.
        /// </summary>
        public async Task<ShiftEntity> GetShiftByUserId(Guid userId)
        {
            using var connection = Transaction(_companyId);
            // A null ClosedAt marks the shift as still open.
            return await GetOneAsync<ShiftEntity>(ShiftSelect + "WHERE Shifts.OpenUserId = @UserId AND Shifts.ClosedAt IS NULL",
                connection, new { UserId = userId });
        }

        #endregion

        #region Receipts

        public async ValueTask<bool> SaveReceipt(ReceiptEntity receipt)
        {
            // Matched by Id; a resave overwrites every other column, Uploaded and Canceled
            // included.
            return await Upsert(
                "UPDATE Receipts SET ShiftId = @ShiftId, Type = @Type, FiscalNumber = @FiscalNumber, PrroFiscalNumber = @PrroFiscalNumber, OrderNumber = @OrderNumber, " +
                "Xml = @Xml, SignedXml = @SignedXml, Hash = @Hash, TotalSum = @TotalSum, OfflineSessionId = @OfflineSessionId, PrivateKeySerialNumber = @PrivateKeySerialNumber, " +
                "Uploaded = @Uploaded, Canceled = @Canceled, Revoked = @Revoked, CreatedAt = @CreatedAt WHERE Id = @Id",
                "INSERT INTO Receipts (Id, ShiftId, Type, FiscalNumber, PrroFiscalNumber, OrderNumber, Xml, SignedXml, Hash, TotalSum, OfflineSessionId, " +
                "PrivateKeySerialNumber, Uploaded, Canceled, Revoked, CreatedAt) VALUES (@Id, @ShiftId, @Type, @FiscalNumber, @PrroFiscalNumber, @OrderNumber, " +
                "@Xml, @SignedXml, @Hash, @TotalSum, @OfflineSessionId, @PrivateKeySerialNumber, @Uploaded, @Canceled, @Revoked, @CreatedAt)",
                receipt);
        }

        public async ValueTask<ReceiptEntity> GetReceiptByFiscalNumber(long prroFiscalNumber, string fiscalNumber)
        {
            using var connection = Transaction(_companyId);
            // The fiscal number is looked up within one registrar, so equal numbers from different
            // registrars do not mix.
            return await GetOneAsync<ReceiptEntity>("SELECT * FROM Receipts WHERE PrroFiscalNumber = @PrroFiscalNumber AND FiscalNumber = @FiscalNumber",
                connection, new { PrroFiscalNumber = prroFiscalNumber, FiscalNumber = fiscalNumber });
        }

        /// <summary>
        /// Newest first; an empty or missing list of registrars or document kinds takes them all.
        /// </summary>
        public async ValueTask<IEnumerable<ReceiptEntity>> GetReceiptsByFilter(FilterReceiptsModel filter)
        {
            // Each optional condition is ORed with a switch: a null From or To, or a flag set
            // below, makes that condition true for every row. Paging differs by engine. SQL Server
            // needs OFFSET/FETCH after ORDER BY, while SQLite's LIMIT takes the offset and then
            // the count. Either way, Skip 20 and Take 10 give rows 21 to 30.
            var sql = "SELECT * FROM Receipts WHERE (@From IS NULL OR CreatedAt >= @From) AND (@To IS NULL OR CreatedAt <= @To) " +
                      "AND (@AllRegistrars = 1 OR PrroFiscalNumber IN @RegistrarFiscalNumbers) AND (@AllTypes = 1 OR Type IN @DocumentTypes) " +
                      "AND (@FiscalNumberPart IS NULL OR FiscalNumber LIKE @FiscalNumberPart) ORDER BY CreatedAt DESC " +
                      (UseMsSql ? "OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY" : "LIMIT @Skip, @Take");
            // The filter's own company takes precedence over the one set through SetCompanyId.
            using var connection = Transaction(filter.CompanyId ?? _companyId);
            // A missing list is replaced by an empty one so that Dapper's IN expansion still has a
            // value, while the All flag makes that condition pass. Document kinds are cast to int
            // to match the INT Type column. FiscalNumberPart 123 becomes %123% and matches
            // anywhere in the number; blank text becomes null and filters nothing.
            return (await GetManyAsync<ReceiptEntity>(sql, connection, new
            {
                filter.From,
                filter.To,
                AllRegistrars = filter.RegistrarFiscalNumbers?.Any() != true,
                RegistrarFiscalNumbers = filter.RegistrarFiscalNumbers ?? new List<long>(),
                AllTypes = filter.DocumentTypes?.Any() != true,
                DocumentTypes = filter.DocumentTypes?.Select(s => (int)s).ToList() ?? new List<int>(),
                FiscalNumberPart = string.IsNullOrWhiteSpace(filter.FiscalNumberPart) ? null : $"%{filter.FiscalNumberPart}%",
                filter.Skip,
                filter.Take
            }))?.ToList();
        }

        public async Task<IEnumerable<ReceiptEntity>> GetReceiptsByShift(Guid shiftId)
        {
            using var connection = Transaction(_companyId);
            // Chronological, with OrderNumber breaking ties between receipts created in the same
            // millisecond.
            return (await GetManyAsync<ReceiptEntity>("SELECT * FROM Receipts WHERE ShiftId = @ShiftId ORDER BY CreatedAt, OrderNumber",
                connection, new { ShiftId = shiftId }))?.ToList();
        }

        /// <summary>
        /// The documents made offline and not yet sent, by their local numbers.
        /// </summary>
        public async Task<List<ReceiptEntity>> GetNotUploadedReceipts(long prroFiscalNumber)
        {
            using var connection = Transaction(_companyId);
            // Uploaded = 0 selects the unsent rows. A null result is replaced by an empty list, so
            // callers never receive null.
            return (await GetManyAsync<ReceiptEntity>("SELECT * FROM Receipts WHERE PrroFiscalNumber = @PrroFiscalNumber AND Uploaded = 0 ORDER BY OrderNumber",
                connection, new { PrroFiscalNumber = prroFiscalNumber }))?.ToList() ?? new List<ReceiptEntity>();
        }

        public async Task<IEnumerable<ReceiptEntity>> GetReceiptsByShiftServerId(string shiftServerId, long prroFiscalNumber)
        {
            using var connection = Transaction(_companyId);
            // long.Parse throws FormatException for a non-numeric shift id. The subquery maps this
            // registrar's server shift number to local shift ids.
            return (await GetManyAsync<ReceiptEntity>(
                "SELECT * FROM Receipts WHERE ShiftId IN (SELECT Shifts.Id FROM Shifts INNER JOIN PrroStates ON Shifts.PrroStateId = PrroStates.Id " +
                "WHERE Shifts.ShiftId = @ShiftId AND PrroStates.PrroFiscalNumber = @PrroFiscalNumber) ORDER BY CreatedAt, OrderNumber",
                connection, new { ShiftId = long.Parse(shiftServerId), PrroFiscalNumber = prroFiscalNumber }))?.ToList();
        }

        public async Task<ReceiptEntity> GetLastReceiptByShiftId(Guid shiftId, long prroFiscalNumber)
        {
            using var connection = Transaction(_companyId);
            // Newest CreatedAt comes first, and the higher OrderNumber wins a tie; the registrar
            // condition narrows the shift's receipts further.
            return await GetOneAsync<ReceiptEntity>(
                "SELECT * FROM Receipts WHERE ShiftId = @ShiftId AND PrroFiscalNumber = @PrroFiscalNumber ORDER BY CreatedAt DESC, OrderNumber DESC",
                connection, new { ShiftId = shiftId, PrroFiscalNumber = prroFiscalNumber });
        }

        public async Task<ReceiptEntity> GetLastReceiptByPrroFiscalNumber(long prroFiscalNumber)
        {
            using var connection = Transaction(_companyId);
            // Same ordering as above, but across every shift of the registrar.
            return await GetOneAsync<ReceiptEntity>(
                "SELECT * FROM Receipts WHERE PrroFiscalNumber = @PrroFiscalNumber ORDER BY CreatedAt DESC, OrderNumber DESC",
                connection, new { PrroFiscalNumber = prroFiscalNumber });
        }

        #endregion
    }
}
