/*
 * Writes to and reads rows of the Shifts table, with each method getting its own connection from
 * Transaction for the given company id.
 */
using System;
using Dapper;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.Prro.Dto.Shift;

namespace AltaLia.EReceipt.Services
{
	public class ShiftExtraService : SqLiteRepository
    {
		public ShiftExtraService(IConfiguration configuration) : base(configuration)
		{ }

        /// <summary>
        /// Matches on the numeric ShiftId column, while GetShiftById matches on the Guid Id column.
        /// </summary>
        public async Task<int> SetOpenUserIdForShift(long shiftId, Guid userId, string companyId)
        {
            using CustomTransaction connection = Transaction(companyId);
            var sql = @"UPDATE Shifts SET OpenUserId = @UserId WHERE ShiftId = @ShiftId";
            return await ExecuteNonQueryAsync(sql, connection, new { UserId = userId, ShiftId = shiftId });
        }

        public async Task<ShiftEntity> GetShiftById(Guid shiftId, string companyId)
        {
            using CustomTransaction connection = Transaction(companyId);
            // All columns are selected and mapped onto ShiftEntity.
            var sql = @"SELECT * FROM Shifts WHERE Id = @Id";
           return await GetOneAsync<ShiftEntity>(sql, connection, new { Id = shiftId });
        }
    }
}
