/*
 * Base data-access class that runs Dapper queries against either per-company SQLite files or SQL
 * Server databases, chosen by the UseMsSql flag. Callers first get a CustomTransaction from
 * Transaction, which picks the database by company id, then pass it to GetOneAsync, GetManyAsync,
 * ExecuteNonQueryAsync or ExecuteScalarAsync. In SQLite mode all instances share one static
 * reader-writer lock: reads take the shared side, while writes and scalars take the exclusive
 * side. The command runs synchronously so the lock is entered and left on the same thread. Helper
 * builders turn an object's property names into INSERT and UPDATE statements whose parameters
 * match those names.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.DataAccess.Repository.Handlers;
using AltaLia.Prro.Core.Models;

namespace AltaLia.EReceipt.DataAccess.Repository
{
    public class SqLiteRepository : ISqLiteRepository
    {
        /// <summary>
        /// Static, so it serialises SQLite access across every repository instance in the process,
        /// not per database file.
        /// </summary>
        private static readonly ReaderWriterLockSlim _readerWriterLock = new ReaderWriterLockSlim();
        protected string DbConnection;

        protected string MainDatabaseNameTemplate = "companies_information";

        protected bool UseMsSql { get; set; }

        public SqLiteRepository(IConfiguration configuration)
        {
            // bool.Parse throws when the UseMsSql setting is missing or is not true or false, so
            // construction fails on bad configuration.
            UseMsSql = bool.Parse(configuration["UseMsSql"]);
            DbConnection = configuration.GetConnectionString("DefaultConnection");
            MainDatabaseNameTemplate = configuration["MainDatabaseName"] ?? "companies_information";

            // SqlMapper is Dapper's process-wide registry, so these handlers apply to all Dapper
            // calls and are registered again each time a repository is built.
            SqlMapper.AddTypeHandler(new DateTimeTypeHandler());
            SqlMapper.RemoveTypeMap(typeof(DateTime));
            SqlMapper.AddTypeHandler(new UlongTypeHandler());
            SqlMapper.AddTypeHandler(new GuidTypeHandler());
            SqlMapper.AddTypeHandler(new GuidNullTypeHandler());
            SqlMapper.AddTypeHandler(new TaxDefinitionsHandler());
            SqlMapper.AddTypeHandler(new DecimalTypeHandler());
            // Removing Dapper's built-in maps for these types lets the registered handlers take
            // over their mapping.
            SqlMapper.RemoveTypeMap(typeof(Guid));
            SqlMapper.RemoveTypeMap(typeof(Guid?));
            SqlMapper.RemoveTypeMap(typeof(List<TaxDefinition>));
            SqlMapper.RemoveTypeMap(typeof(ulong));
            SqlMapper.RemoveTypeMap(typeof(decimal));
            SqlMapper.RemoveTypeMap(typeof(decimal?));
        }

        /// <param name="companyId"> if null then main connection</param>
        private DbConnection GetConnection(string companyId = null)
        {
            // Example: a null or blank companyId gives the main name (companies_information by
            // default), while companyId "42" gives company_42_info, which in SQLite mode becomes
            // the file company_42_info.db in the base directory.
            var databaseName = string.IsNullOrWhiteSpace(companyId)
                ? MainDatabaseNameTemplate
                : $"company_{companyId}_info";
            if (!UseMsSql)
                return GetSqLiteConnection(databaseName);
            return GetSqlConnection(databaseName);
        }

        /// <summary>
        /// Changes the mode and main database name for this instance only; the lock stays shared
        /// with all other instances.
        /// </summary>
        public void SetUseMsSql(bool useMsSql, string dataBaseName)
        {
            UseMsSql = useMsSql;
            MainDatabaseNameTemplate = dataBaseName;
        }

        protected SqliteConnection GetSqLiteConnection(string currentDbName)
        {
            var dataBasePath = GetSqLiteFilePath(currentDbName);
            var connection = new SqliteConnection($"Data Source=\"{dataBasePath}\"");
            return connection;
        }

        protected string GetSqLiteFilePath(string databaseName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{databaseName}.db");
        }

        protected SqlConnection GetSqlConnection(string databaseName)
        {
            var connectionString = GetSqlConnectionString(databaseName);
            var connection = new SqlConnection(connectionString);
            return connection;
        }

        protected string GetSqlConnectionString(string databaseName)
        {
            // Hyphens are stripped, so a name built from a Guid company id such as
            // company_ab-cd_info becomes company_abcd_info before it replaces the {DbName}
            // placeholder in DefaultConnection.
            databaseName = databaseName.Replace("-", "");
            return DbConnection.Replace("{DbName}", databaseName);
        }


        public async Task<TModel> GetOneAsync<TModel>(string query, CustomTransaction transaction,
            object parameters = null)
        {
            try
            {
                // ReaderWriterLockSlim must be exited on the thread that entered it. For that
                // reason SQLite mode calls the synchronous Dapper method, leaving no await between
                // entering and exiting the lock.
                if (!UseMsSql)
                    _readerWriterLock.EnterReadLock();
                var row = UseMsSql
                    ? await transaction.DbConnection.QueryFirstOrDefaultAsync<TModel>(
                        query, parameters, transaction.DbTransaction)
                    : transaction.DbConnection.QueryFirstOrDefault<TModel>(
                        query, parameters, transaction.DbTransaction);
                return row;
            }
            finally
            {
                if (!UseMsSql)
                    _readerWriterLock.ExitReadLock();
            }
        }

        public async Task<IEnumerable<TModel>> GetManyAsync<TModel>(string query, CustomTransaction transaction,
            object parameters = null)
        {
            try
            {
                if (!UseMsSql)
                    _readerWriterLock.EnterReadLock();
                var rows = UseMsSql
                    ? await transaction.DbConnection.QueryAsync<TModel>(query, parameters,
                        transaction.DbTransaction)
                    : transaction.DbConnection.Query<TModel>(query, parameters,
                        transaction.DbTransaction);
                return rows;
            }
            finally
            {
                if (!UseMsSql)
                    _readerWriterLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Writes take the exclusive lock in SQLite mode. The lock is held while the command runs on the calling thread.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync(string query, CustomTransaction transaction,
            object parameters = null)
        {
            try
            {
                if (!UseMsSql)
                    _readerWriterLock.EnterWriteLock();
                var row = UseMsSql
                    ? await transaction.DbConnection.ExecuteAsync(query, parameters, transaction.DbTransaction)
                    : transaction.DbConnection.Execute(query, parameters, transaction.DbTransaction);
                return row;
            }
            finally
            {
                if (!UseMsSql)
                    _readerWriterLock.ExitWriteLock();
            }
        }

        public async Task<T> ExecuteScalarAsync<T>(string query, CustomTransaction transaction,
            object parameters = null)
        {
            try
            {
                // Scalars take the exclusive lock even when the query only reads, such as a COUNT.
                if (!UseMsSql)
                    _readerWriterLock.EnterWriteLock();
                var row = UseMsSql
                    ? await transaction.DbConnection.ExecuteScalarAsync<T>(query, parameters,
                        transaction.DbTransaction)
                    : transaction.DbConnection.ExecuteScalar<T>(query, parameters,
                        transaction.DbTransaction);
                return row;
            }
            finally
            {
                if (!UseMsSql)
                    _readerWriterLock.ExitWriteLock();
            }
        }

        public CustomTransaction Transaction(string companyId = null,
            IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        {
            var connection = GetConnection(companyId);
            var transaction = new CustomTransaction(connection, isolationLevel);
            return transaction;
        }

        /// <summary>
        /// Wraps a connection the caller built, for databases not named by a company id.
        /// </summary>
        public CustomTransaction Transaction(DbConnection connection,
            IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        {
            var transaction = new CustomTransaction(connection, isolationLevel);
            return transaction;
        }

        public string GenerateSqlInsertFromObject(object o, string tableName, params string[] excludeProperties)
        {
            var sql = new StringBuilder($"INSERT INTO {tableName} (");
            // GetProperties returns public properties only, and excluded names are matched
            // case-sensitively.
            var properties = o.GetType().GetProperties()
                .Where(w => !excludeProperties.Contains(w.Name))
                .Select(s => s.Name)
                .ToList();

            // Example: for table T, an object with Id and Name, excluding Id, gives INSERT INTO T
            // (Name) VALUES (@Name) in SQL Server mode and INSERT INTO T ('Name') VALUES (@Name)
            // in SQLite mode, with a newline before VALUES. Parameter names equal property names,
            // so the same object can be passed as the Dapper parameters.
            if (UseMsSql)
            {
                sql.AppendJoin(", ", properties);
                sql.Append(")\nVALUES (@");
            }
            else
            {
                sql.Append("'");
                sql.AppendJoin("', '", properties);
                sql.Append("')\nVALUES (@");
            }

            sql.AppendJoin(", @", properties);
            sql.Append(")");
            return sql.ToString();
        }

        protected string GenerateSqlUpdateFromObject(object o, string tableName, string whereStatement,
            params string[] excludeProperties)
        {
            var sql = new StringBuilder();
            sql.AppendLine($"UPDATE {tableName} SET");

            var properties = o.GetType().GetProperties()
                .Where(w => !excludeProperties.Contains(w.Name))
                .Select(s => s.Name)
                .ToList();
            // Example: properties A and B with whereStatement "Id = @Id" give UPDATE T SET, then
            // tab-indented A = @A, and B = @B on separate lines, then WHERE Id = @Id. A blank
            // whereStatement leaves out WHERE, so every row would be updated.
            sql.AppendJoin(",\n", properties.Select(property => "\t" + property + " = @" + property));
            if (!string.IsNullOrWhiteSpace(whereStatement))
                sql.AppendLine("\nWHERE " + whereStatement);
            return sql.ToString();
        }
    }
}
