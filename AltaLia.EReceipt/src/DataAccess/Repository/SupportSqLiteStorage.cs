/*
 * Runs support queries and changes on the receipts and shifts in each company's own database.
 * These cover listing, paging and searching receipts, finding offline sessions and the last
 * uploaded document, rewriting or deleting receipts, toggling manual offline mode and adjusting
 * shifts. Each method opens a transaction for the company id, builds one SQL statement and runs it
 * through the base helpers, which apply the shared SQLite lock. Where paging or a single row is
 * needed, it uses TOP 1 or OFFSET/FETCH for SQL Server and LIMIT for SQLite. The Uploaded flag, 0
 * or 1, separates documents not yet sent from those already sent.
 */
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.FilteringModels;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace AltaLia.EReceipt.DataAccess.Repository
{
    public class SupportSqLiteStorage : SqLiteRepository
    {
        public SupportSqLiteStorage(IConfiguration configuration) : base(configuration)
        {
        }

        public async Task<IEnumerable<long>> GetOfflineSessions(GetOfflineSessionsModel model)
        {
            using var connection = Transaction(model.CompanyId.ToString());
            // When OnlyNotUploaded is false the bracket is always true, so every session with
            // receipts for that register is listed; when it is true, only sessions with Uploaded =
            // 0 receipts are listed. Model properties bind to parameters of the same names.
            var offlineSessions = await GetManyAsync<long>(
                "SELECT DISTINCT OfflineSessionId FROM Receipts WHERE OfflineSessionId IS NOT NULL AND PrroFiscalNumber = @FiscalNumber AND (@OnlyNotUploaded IS FALSE OR Uploaded = 0)",
                connection, new {model.FiscalNumber, model.OnlyNotUploaded});
            return offlineSessions;
        }

        public async Task<ReceiptEntity> GetLastUploadedOfflineReceipt(long prroFiscalNumber, string companyId)
        {
            using var connection = Transaction(companyId);
            string sql;
            // The query filters only by register fiscal number and Uploaded = 1, not by offline
            // session; OrderNumber breaks ties between receipts with the same CreatedAt.
            if (UseMsSql)
            {
                sql = "SELECT TOP 1 * FROM Receipts " +
                      "WHERE (PrroFiscalNumber = @PrroFiscalNumber AND Uploaded = 1) ORDER BY CreatedAt DESC, OrderNumber DESC";
            }
            else
            {
                sql = "SELECT * FROM Receipts " +
                      "WHERE (PrroFiscalNumber = @PrroFiscalNumber AND Uploaded = 1) ORDER BY CreatedAt DESC, OrderNumber DESC LIMIT 1";
            }

            return await GetOneAsync<ReceiptEntity>(sql, connection, new {PrroFiscalNumber = prroFiscalNumber});
        }

        public async Task UpdateReceipt(ReceiptEntity receipt, string companyId)
        {
            using var connection = Transaction(companyId);
            var sql = "UPDATE Receipts SET Xml = @Xml, OrderNumber = @OrderNumber, SignedXml = @SignedXml, Hash = @Hash, CreatedAt = @CreatedAt WHERE FiscalNumber = @FiscalNumber";
            // The whole receipt is bound, so its FiscalNumber picks the row and its other
            // properties give the new values; zero affected rows throws.
            var result = await ExecuteNonQueryAsync(sql, connection, receipt);
            if (result == 0)
                throw new Exception("Error update Receipts where fiscalNumber = " + receipt.FiscalNumber);
        }

        public async Task UpdateReceiptByOldFiscalNumber(ReceiptEntity receipt, string oldFiscalNumber, string companyId)
        {
            using var connection = Transaction(companyId);
            var sql = "UPDATE Receipts SET Xml = @Xml, OrderNumber = @OrderNumber, FiscalNumber=@FiscalNumber, SignedXml = @SignedXml, Hash = @Hash, CreatedAt = @CreatedAt WHERE FiscalNumber = @OldFiscalNumber";
            // A separate OldFiscalNumber parameter lets the row be found by its current number
            // while FiscalNumber itself is rewritten.
            var result = await ExecuteNonQueryAsync(sql, connection, new
            {
                receipt.Xml,
                receipt.OrderNumber,
                receipt.SignedXml,
                receipt.Hash,
                receipt.CreatedAt,
                receipt.FiscalNumber,
                OldFiscalNumber = oldFiscalNumber
            });
            if (result == 0)
                throw new Exception("Error update Receipts where fiscalNumber = " + oldFiscalNumber);
        }


        /// <summary>
        /// Pages the results with Skip and Take. When Desc is true the order is descending by
        /// CreatedAt, and when Desc is false it is ascending.
        /// </summary>
        public async Task<IEnumerable<ReceiptEntity>> GetReceiptsByFilter(SupportFilterModel filter)
        {
            using var connection = Transaction(filter.CompanyId.ToString());
            string sql;
            if (UseMsSql)
            {
                // When Desc is true the second CASE is NULL for every row, so only the first
                // sorts, and the reverse holds when it is false. Example: Skip 20 and Take 10
                // return rows 21 to 30. A null OfflineSessionId turns off the session filter.
                sql = "SELECT * FROM Receipts " +
                      "WHERE (@OnlyNotUploaded IS False OR Uploaded = 0) AND (@OfflineSessionId IS NULL OR OfflineSessionId = @OfflineSessionId) " +
                      "ORDER BY CASE @Desc WHEN TRUE THEN CreatedAt END DESC, CASE @Desc WHEN FALSE THEN CreatedAt END ASC " +
                      "OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY";
            }
            else
            {
                // SQLite reads LIMIT a, b as skip a rows, then return at most b rows.
                sql = "SELECT * FROM Receipts " +
                      "WHERE (@OnlyNotUploaded IS False OR Uploaded = 0) AND (@OfflineSessionId IS NULL OR OfflineSessionId = @OfflineSessionId) " +
                      "ORDER BY CASE @Desc WHEN TRUE THEN CreatedAt END DESC, CASE @Desc WHEN FALSE THEN CreatedAt END ASC " +
                      "LIMIT @Skip, @Take";
            }

            return await GetManyAsync<ReceiptEntity>(sql, connection, filter);
        }

        public async Task<int> GetReceiptsCountByFilter(SupportFilterModel filter)
        {
            using var connection = Transaction(filter.CompanyId.ToString());
            // This uses the same WHERE as GetReceiptsByFilter without paging, so a caller can size
            // pages. COUNT(FiscalNumber) skips rows whose FiscalNumber is NULL. The query runs
            // through ExecuteScalarAsync, so in SQLite mode it takes the exclusive lock.
            var sql =
                "SELECT COUNT(FiscalNumber) FROM Receipts WHERE (@OnlyNotUploaded IS False OR Uploaded = 0) AND (@OfflineSessionId IS NULL OR OfflineSessionId = @OfflineSessionId) ";

            return await ExecuteScalarAsync<int>(sql, connection, filter);
        }

        public async Task<List<ReceiptEntity>> GetNotUploadedReceiptByPrroFiscalNumber(long prroFiscalNumber,
            string companyId)
        {
            using var connection = Transaction(companyId);
            var sql = "SELECT * FROM Receipts WHERE PrroFiscalNumber = @PrroFiscalNumber AND Uploaded = 0 ORDER BY CreatedAt, OrderNumber ";
            var receipts = await GetManyAsync<ReceiptEntity>(sql, connection, new {PrroFiscalNumber = prroFiscalNumber});
            // A list always comes back; a null result becomes an empty one.
            return receipts?.ToList() ?? new List<ReceiptEntity>();
        }

        /// <summary>
        /// Deletes a document of the register that is not sent yet; true when one was deleted.
        /// </summary>
        public async Task<bool> DeleteNotUploadedReceipt(string fiscalNumber, long prroFiscalNumber, string companyId)
        {
            using var connection = Transaction(companyId);
            var sql = "DELETE FROM Receipts WHERE FiscalNumber = @FiscalNumber AND PrroFiscalNumber = @PrroFiscalNumber AND Uploaded = 0";
            // True only when exactly one row was deleted. The Uploaded = 0 condition leaves
            // uploaded receipts in place, and a fiscal number belonging to another register
            // matches nothing.
            return await ExecuteNonQueryAsync(sql, connection, new {FiscalNumber = fiscalNumber, PrroFiscalNumber = prroFiscalNumber}) == 1;
        }

        public async Task<bool> SetReceiptUploadedToFalse(string fiscalNumber, string companyId)
        {
            using var connection = Transaction(companyId);
            var sql = "UPDATE Receipts SET Uploaded = 0 WHERE FiscalNumber = @FiscalNumber";
            // True only when exactly one row changed, so an unknown fiscal number gives false.
            return await ExecuteNonQueryAsync(sql, connection, new {FiscalNumber = fiscalNumber}) == 1;
        }

        public async Task<IEnumerable<ShiftEntity>> GetAllShiftsByPrroFiscalNumber(long prroFiscallNumber,
            string companyId)
        {
            using var connection = Transaction(companyId);
            // Shifts are tied to the register through PrroStates, and only shifts with at least
            // one not-uploaded receipt are returned.
            var sql = "SELECT Shifts.* FROM Shifts INNER JOIN PrroStates ON Shifts.PrroStateId = PrroStates.Id WHERE PrroStates.PrroFiscalNumber = @PrroFiscalNumber AND Shifts.Id IN (SELECT DISTINCT ShiftId FROM Receipts WHERE Uploaded = 0)";
            return await GetManyAsync<ShiftEntity>(sql, connection, new {PrroFiscalNumber = prroFiscallNumber});
        }

        public async Task<string> GetLastOfflineDocumentHash(long offlineSessionId, string companyId)
        {
            using var connection = Transaction(companyId);
            var sql = UseMsSql
                ? "SELECT TOP 1 Hash as cc FROM Receipts WHERE OfflineSessionId=@OfflineSessionId AND Uploaded = 1 ORDER BY CreatedAt DESC, OrderNumber DESC"
                : "SELECT Hash as cc FROM Receipts WHERE OfflineSessionId=@OfflineSessionId AND Uploaded = 1 ORDER BY CreatedAt DESC, OrderNumber DESC LIMIT 1";
            // The cc alias has no effect on the result, since ExecuteScalar takes the first column
            // of the first row; with no uploaded receipt in the session the result is null.
            return await ExecuteScalarAsync<string>(sql, connection, new {OfflineSessionId = offlineSessionId});
        }

        internal async Task<IEnumerable<ReceiptEntity>> GetNotUploadedDocumentsByFilter(
            ChangeDocumentsTimestampModel model)
        {
            using var connection = Transaction(model.CompanyId.ToString());
            // Bounds are inclusive, so OrderNumberFrom 5 and OrderNumberTo 8 select order numbers
            // 5, 6, 7 and 8, in no set order.
            var sql =
                "SELECT * FROM Receipts WHERE PrroFiscalNumber = @PrroFiscalNumber AND Uploaded = 0 AND OrderNumber <= @OrderNumberTo AND OrderNumber >= @OrderNumberFrom";
            return await GetManyAsync<ReceiptEntity>(sql, connection,
                new
                {
                    model.OrderNumberTo,
                    model.OrderNumberFrom,
                    model.PrroFiscalNumber
                });
        }

        internal async Task<IEnumerable<ReceiptEntity>> GetReceiptsBySearchText(string searchText, string companyId)
        {
            using var connection = Transaction(companyId);
            var sql = "SELECT * FROM Receipts WHERE FiscalNumber LIKE @FiscalNumberPart";
            // The text is wrapped in % for a substring match: "123" matches any fiscal number
            // containing 123. A % or _ typed in the text also acts as a wildcard.
            var receipts = await GetManyAsync<ReceiptEntity>(sql, connection, new {FiscalNumberPart = $"%{searchText}%"});
            return receipts;
        }

        public async Task<bool> SetManualOffline(SetManualOffline setManualOffline)
        {
            using var connection = Transaction(setManualOffline.CompanyId.ToString());
            var sql = $"UPDATE Users SET IsManualOffline = @IsOffline WHERE Id = @UserId";
            // The register row is found from the user's ProgramRegistrarFiscalNumber, falling back
            // to DefaultFiscalNumber when that is NULL. This update's affected count is ignored,
            // so the method result reflects only the Users update. setManualOffline must expose
            // IsOffline and UserId properties.
            await ExecuteNonQueryAsync("UPDATE PrroInformations SET IsManualOfflineMode = @IsOffline WHERE FiscalNumber = " +
                "(SELECT COALESCE(ProgramRegistrarFiscalNumber, DefaultFiscalNumber) FROM Users WHERE Id = @UserId)", connection, setManualOffline);
            return await ExecuteNonQueryAsync(sql, connection, setManualOffline) == 1;
        }

        public async Task<bool> AnyDocumentsByShift(Guid shiftId, Guid companyId)
        {
            using var connection = Transaction(companyId.ToString());
            var sql = $"SELECT 1 FROM Receipts WHERE ShiftId = @ShiftId";
            // SELECT 1 maps to true when any receipt belongs to the shift and to the default false
            // when none does.
            return await GetOneAsync<bool>(sql, connection, new {ShiftId = shiftId});
        }

        public async Task<bool> DeleteShiftById(Guid shiftId, Guid companyId)
        {
            using var connection = Transaction(companyId.ToString());
            var sql = $"DELETE FROM Shifts WHERE Id = @ShiftId";
            var result = await ExecuteNonQueryAsync(sql, connection, new {ShiftId = shiftId});
            // Receipts of the shift are not checked here; AnyDocumentsByShift answers that
            // separately.
            return result > 0;
        }

        public async Task SetShiftStatusOpened(Guid shiftId, Guid companyId)
        {
            using var connection = Transaction(companyId.ToString());
            var sql = $"Update Shifts SET ClosedAt = NULL WHERE Id = @ShiftId";
            // Clearing ClosedAt reopens the shift. The affected count is not checked, so an
            // unknown shift id passes silently.
            await ExecuteNonQueryAsync(sql, connection, new {ShiftId = shiftId});
        }
    }
}
