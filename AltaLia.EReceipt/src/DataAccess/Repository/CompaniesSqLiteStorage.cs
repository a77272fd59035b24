/*
 * Reads and writes rows of the Companies table through the inherited SqLiteRepository helpers.
 * Each method builds its SQL with the table name taken from _tableName and values bound as @
 * parameters. It opens its own ReadCommitted Transaction scope, which is disposed when the method
 * returns. Only the DeleteCompany overload taking a CustomTransaction runs on a scope owned by the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using AltaLia.EReceipt.SharedModels.Company;
using Dapper;
using Microsoft.Data.Sqlite;

namespace AltaLia.EReceipt.DataAccess.Repository
{
    public class CompaniesSqLiteStorage : SqLiteRepository
    {
        private string _tableName => "Companies";
        public CompaniesSqLiteStorage(IConfiguration configuration) : base(configuration)
        {
        }
        public async Task<IEnumerable<CompanyEntity>> GetAll()
        {
            string sql = $"SELECT * FROM {_tableName}";
            // Casting null to string selects the string overload of Transaction, so no company id
            // is passed here.
            using var connection = Transaction((string)null, IsolationLevel.ReadCommitted);
            return await GetManyAsync<CompanyEntity>(sql, connection, null);
        }

        public async Task<CompanyEntity> GetCompanyById(Guid id)
        {
            string sql = $"SELECT * FROM {_tableName} WHERE Id = @Id";
           
            using var connection = Transaction((string)null, IsolationLevel.ReadCommitted);
            return await GetOneAsync<CompanyEntity>(sql, connection, new { Id = id });
        }

        public async Task<bool> CreateCompany(CompanyEntity model)
        {
            string sql = $"INSERT INTO {_tableName}(Id, Name, EDRPOU, CompanyLicensePath) VALUES(@Id, @Name, @EDRPOU, @CompanyLicensePath)";
            
            using var connection = Transaction((string)null, IsolationLevel.ReadCommitted);
            var result = await ExecuteNonQueryAsync(sql, connection, model);
            // True when the insert affected any row; Id, Name, EDRPOU and CompanyLicensePath come
            // from the model's properties.
            return result > 0;
        }

        public async Task<CompanyEntity> GetCompanyByEdrpou(string edrpou)
        {
            string sql = $"SELECT * FROM {_tableName} WHERE EDRPOU = @EDRPOU";


            using var connection = Transaction((string)null, IsolationLevel.ReadCommitted);
            return await GetOneAsync<CompanyEntity>(sql, connection, new { EDRPOU = edrpou });
        }

        public async Task<bool> UpdateCompanyName(CompanyEntity company)
        {
            string sql = $"Update {_tableName} SET Name= @Name WHERE Id = @Id";

            using var connection = Transaction((string)null, IsolationLevel.ReadCommitted);
            // Only Name and Id are bound, and the result is true only when exactly one row
            // changed, so an unknown Id gives false.
            return await ExecuteNonQueryAsync(sql, connection, new { company.Name, company.Id }) == 1;
        }

        public async Task<bool> DeleteCompany(string id)
        {
            using var connection = Transaction((string)null, IsolationLevel.ReadCommitted);
            {
                var sql = $"DELETE FROM {_tableName} WHERE Id = @Id";
                // The id is upper-cased invariantly before binding, so "abc" is matched as "ABC".
                return await ExecuteNonQueryAsync(sql, connection, new { Id = id.ToUpperInvariant() }) == 1;
            }
        }

        /// <summary>
        /// Same delete, but on the caller's scope, which is not disposed here; the caller commits,
        /// rolls back and disposes it.
        /// </summary>
        public async Task<bool> DeleteCompany(string id, CustomTransaction connection)
        {
            var sql = $"DELETE FROM {_tableName} WHERE Id = @Id";
            return await ExecuteNonQueryAsync(sql, connection, new { Id = id.ToUpperInvariant() }) == 1;
        }
    }
}
