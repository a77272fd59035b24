/*
 * Contract for SQLite data access: each query method runs inside a CustomTransaction from
 * Transaction(companyId), which defaults to ReadCommitted, and takes an optional parameters
 * object.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.DataAccess.Repository
{
    public interface ISqLiteRepository
    {
        Task<TModel> GetOneAsync<TModel>(string query, CustomTransaction transaction, object parameters = null);
        Task<IEnumerable<TModel>> GetManyAsync<TModel>(string query, CustomTransaction transaction, object parameters = null);
        Task<int> ExecuteNonQueryAsync(string query, CustomTransaction transaction, object parameters = null);
        Task<T> ExecuteScalarAsync<T>(string query, CustomTransaction transaction, object parameters = null);
        CustomTransaction Transaction(string companyId, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
    }
}
