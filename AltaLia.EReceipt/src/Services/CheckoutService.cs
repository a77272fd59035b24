/*
 * Reads and updates locally stored checkout records per company and keeps their active flag in
 * step with the license server. Every method takes a companyId and gets its own disposable handle
 * from Transaction with ReadCommitted isolation; the handle is released when the method returns.
 * The three read queries share one join path from PrroInformations through business units to
 * linked private keys, and add computed shift flags. The status methods call LicenseService first
 * and touch the local IsActive column only after the server reply passes their checks.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.SharedModels.CheckOut;
using System.Collections.Generic;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels;
using AltaLia.Prro.Documents.Models.ServerResponse.AvailableBusinessUnits;

namespace AltaLia.EReceipt.Services
{
    public class CheckoutService : SqLiteRepository
    {
        /// <summary>
        /// Used only by the two status-changing methods, which ask the license server before local
        /// rows are altered.
        /// </summary>
        private readonly LicenseService _licenseService;

        /// <summary>
        /// Interpolated into the UPDATE statements and passed to GenerateSqlUpdateFromObject; the
        /// read queries spell the table name out.
        /// </summary>
        private const string EntityTableName = "PrroInformations";
        public CheckoutService(LicenseService licenseService, IConfiguration configuration) : base(configuration)
        {
            _licenseService = licenseService;
        }

        public async Task<IEnumerable<CheckoutViewModel>> GetAll(string companyId)
        {
            using var connection = Transaction(companyId, IsolationLevel.ReadCommitted);
            // Each subquery is tied to the outer row by FiscalNumber. A subquery that finds no row
            // yields NULL, which fails the > 0 test inside IIF, so IsShiftOpen is 0 unless some
            // state of this checkout has a shift with no ClosedAt.
            var innerShiftSql = "SELECT 1 FROM Shifts INNER JOIN PrroStates ON Shifts.PrroStateId = PrroStates.Id WHERE PrroStates.PrroFiscalNumber = PrroInformations.FiscalNumber AND ClosedAt IS NULL";
            // Feeds IsOffline: any state of this checkout with OfflineNextLocalNumber greater than
            // 1 sets the flag to 1.
            var innerPrroStateSql = "SELECT 1 FROM PrroStates WHERE PrroFiscalNumber = PrroInformations.FiscalNumber AND OfflineNextLocalNumber > 1";
            var innerAnyPrroStateSql = "SELECT 1 FROM PrroStates WHERE PrroFiscalNumber = PrroInformations.FiscalNumber";
            // The inner joins keep only checkouts whose business unit has at least one linked
            // private key. With several keys the join repeats the checkout row, and GROUP BY folds
            // those repeats into one row per checkout.
            var sql =
                $"SELECT PrroInformations.*, BusinessUnitsEntity.Name AS BusinessUnitName, BusinessUnitsEntity.Address AS BusinessUnitAddress, BusinessUnitsEntity.OrgName AS OrganizationName, IIF(({innerShiftSql}) > 0,1,0) IsShiftOpen, IIF(({innerPrroStateSql}) > 0 OR ({innerAnyPrroStateSql}) =0,1,0) IsOffline FROM PrroInformations INNER JOIN BusinessUnitsEntity ON PrroInformations.BusinessUnitEntity = BusinessUnitsEntity.Entity INNER JOIN BusinessUnits ON PrroInformations.BusinessUnitEntity = BusinessUnits.BusinessUnitEntity INNER JOIN PrivateKeysToBusinessUnits ON BusinessUnits.Id = PrivateKeysToBusinessUnits.BusinessUnitId GROUP BY PrroInformations.FiscalNumber, PrroInformations.BusinessUnitEntity, PrroInformations.LocalNumber, PrroInformations.Name, PrroInformations.IsPrroWasDeletedWithOpenedShift, PrroInformations.IsActive, PrroInformations.IsManualOfflineMode, PrroInformations.IsTestingMode, BusinessUnitsEntity.Name, BusinessUnitsEntity.Address, BusinessUnitsEntity.OrgName";
            return await GetManyAsync<CheckoutViewModel>(sql, connection);
        }

        public async Task<CheckoutViewModel> FindByFiscalNumber(long fiscalNumber, string companyId)
        {
            using var connection = Transaction(companyId, IsolationLevel.ReadCommitted);
            var innerSql = "SELECT 1 FROM Shifts INNER JOIN PrroStates ON Shifts.PrroStateId = PrroStates.Id WHERE PrroStates.PrroFiscalNumber = PrroInformations.FiscalNumber AND ClosedAt IS NULL";
            // Same join path as GetAll, so a checkout whose business unit has no linked private
            // key is not found. IsOffline is not computed here, and the fiscal number is bound as
            // a parameter.
            var sql =
                $"SELECT PrroInformations.*, BusinessUnitsEntity.Name AS BusinessUnitName, BusinessUnitsEntity.Address AS BusinessUnitAddress, BusinessUnitsEntity.OrgName AS OrganizationName, IIF(({innerSql}) > 0,1,0) IsShiftOpen FROM PrroInformations INNER JOIN BusinessUnitsEntity ON PrroInformations.BusinessUnitEntity = BusinessUnitsEntity.Entity INNER JOIN BusinessUnits ON PrroInformations.BusinessUnitEntity = BusinessUnits.BusinessUnitEntity INNER JOIN PrivateKeysToBusinessUnits ON BusinessUnits.Id = PrivateKeysToBusinessUnits.BusinessUnitId WHERE FiscalNumber = @FiscalNumber GROUP BY PrroInformations.FiscalNumber, PrroInformations.BusinessUnitEntity, PrroInformations.LocalNumber, PrroInformations.Name, PrroInformations.IsPrroWasDeletedWithOpenedShift, PrroInformations.IsActive, PrroInformations.IsManualOfflineMode, PrroInformations.IsTestingMode, BusinessUnitsEntity.Name, BusinessUnitsEntity.Address, BusinessUnitsEntity.OrgName";
            return await GetOneAsync<CheckoutViewModel>(sql, connection, new { FiscalNumber = fiscalNumber });
        }

        public async Task<IEnumerable<CheckoutViewModel>> GetByPrivateKeySerialNumber(string serialNumber, string companyId)
        {
            using var connection = Transaction(companyId, IsolationLevel.ReadCommitted);
            var innerSql = "SELECT 1 FROM Shifts INNER JOIN PrroStates ON Shifts.PrroStateId = PrroStates.Id WHERE PrroStates.PrroFiscalNumber = PrroInformations.FiscalNumber AND ClosedAt IS NULL";
            // The serial-number filter applies before grouping, so only key rows matching
            // @SerialNumber decide which checkouts come back; each matching checkout still appears
            // once.
            var sql =
                $"SELECT PrroInformations.*, BusinessUnitsEntity.Name AS BusinessUnitName, BusinessUnitsEntity.Address AS BusinessUnitAddress, BusinessUnitsEntity.OrgName AS OrganizationName, IIF(({innerSql}) > 0,1,0) IsShiftOpen FROM PrroInformations INNER JOIN BusinessUnitsEntity ON PrroInformations.BusinessUnitEntity = BusinessUnitsEntity.Entity INNER JOIN BusinessUnits ON PrroInformations.BusinessUnitEntity = BusinessUnits.BusinessUnitEntity INNER JOIN PrivateKeysToBusinessUnits ON BusinessUnits.Id = PrivateKeysToBusinessUnits.BusinessUnitId WHERE PrivateKeysToBusinessUnits.PrivateKeySerialNumber = @SerialNumber GROUP BY PrroInformations.FiscalNumber, PrroInformations.BusinessUnitEntity, PrroInformations.LocalNumber, PrroInformations.Name, PrroInformations.IsPrroWasDeletedWithOpenedShift, PrroInformations.IsActive, PrroInformations.IsManualOfflineMode, PrroInformations.IsTestingMode, BusinessUnitsEntity.Name, BusinessUnitsEntity.Address, BusinessUnitsEntity.OrgName";
            return await GetManyAsync<CheckoutViewModel>(sql, connection, new { SerialNumber = serialNumber });
        }

        public async Task<int> DeleteAll(string companyId)
        {
            // Removes every checkout row for the company without any server call and returns the
            // count reported by ExecuteNonQueryAsync.
            var sql = "DELETE FROM PrroInformations";
            using var connection = Transaction(companyId, IsolationLevel.ReadCommitted);
            return await ExecuteNonQueryAsync(sql, connection);
        }

        /// <summary>
        /// Clears IsActive locally without contacting the license server; a fiscal number that
        /// matches no row ends in the exception below.
        /// </summary>
        public async Task SetUnActiveInLocalDevice(long fiscalNumber, string companyId)
        {
            using var connection = Transaction(companyId, IsolationLevel.ReadCommitted);
            var sql = $@"UPDATE {EntityTableName} SET IsActive = 0 WHERE FiscalNumber = {fiscalNumber}";
            var res = await ExecuteNonQueryAsync(sql, connection);
            if (res <= 0)
                throw new Exception("Помилка доступу до бази даних, для оновлення статусу ПРРО.");
        }

        public async Task<bool> SetInactiveAll(string companyId, string edrpou)
        {
            using var connection = Transaction(companyId, IsolationLevel.ReadCommitted);
            // Only rows with IsActive = 1 are processed, so a repeated call skips checkouts
            // already deactivated. Having no active rows counts as success.
            var checkouts = await GetManyAsync<PrroInfo>("SELECT * FROM PrroInformations WHERE IsActive = 1", connection);

            if (checkouts is null || !checkouts.Any())
                return true;

            // Checkouts are handled one at a time, server first and local row second. When a later
            // server reply fails, the method returns false after earlier checkouts have already
            // been changed on the server.
            foreach (var checkOut in checkouts)
            {
                var result = await _licenseService.ChangeCheckOutStatus(false, checkOut.FiscalNumber, edrpou);

                // A null reply or any status other than UnActive stops the loop before the
                // local update.
                if (result == null || result.Status != SharedModels.LicenseRequestModels.Enums.CheckOutStatus.UnActive)
                    return false;

                var sql = $@"UPDATE {EntityTableName} SET IsActive = 0 WHERE FiscalNumber = {checkOut.FiscalNumber}";
                var res = await ExecuteNonQueryAsync(sql, connection);
                // Zero affected rows throws, unlike a rejected server reply, which returns false.
                if (res == 0)
                    throw new Exception("Помилка доступу до бази даних, для оновлення статусу ПРРО.");
            }

            return true;
        }

        /// <summary>
        /// The local IsActive flag changes only when the server reports UnActive or
        /// Active; any other status is returned unchanged to the caller, and null means no
        /// server reply.
        /// </summary>
        public async Task<CheckOutStatusModel?> ChangeCheckOutStatus(long fiscalNumber, bool isActive, string companyId, string edrpou)
        {
            // The server is asked before any local change, so a missing or rejected reply leaves
            // the local row as it was.
            var changeCheckoutStatusResult = await _licenseService.ChangeCheckOutStatus(isActive, fiscalNumber, edrpou);
            if (changeCheckoutStatusResult == null)
                return null;

            if (changeCheckoutStatusResult.Status != SharedModels.LicenseRequestModels.Enums.CheckOutStatus.UnActive
                && changeCheckoutStatusResult.Status != SharedModels.LicenseRequestModels.Enums.CheckOutStatus.Active)
                return changeCheckoutStatusResult;

            using var connection = Transaction(companyId, IsolationLevel.ReadCommitted);
            var dto = new { FiscalNumber = fiscalNumber, IsActive = isActive };
            // The anonymous object supplies both the WHERE parameter and the new IsActive value.
            // That value is the requested isActive argument, not the server's status.
            var sql = GenerateSqlUpdateFromObject(dto, EntityTableName, "FiscalNumber = @FiscalNumber", "Id", "CompanyId");
            var res = await ExecuteNonQueryAsync(sql, connection, dto);
            return changeCheckoutStatusResult;
        }
    }
}
