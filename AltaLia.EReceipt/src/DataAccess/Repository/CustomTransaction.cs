/*
 * Wraps one DbConnection and an optional DbTransaction so a caller can commit or roll back.
 * Disposal rolls back a transaction left unfinished and then disposes the connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.DataAccess.Repository
{
    public class CustomTransaction : IDisposable
    {
        private readonly DbConnection _dbConnection = null;
        private DbTransaction _transaction = null;
        private bool _isCompleted;
        public DbConnection DbConnection => _dbConnection;
        public DbTransaction DbTransaction => _transaction;
        private IsolationLevel _isolationLevel;

        public CustomTransaction(DbConnection dbConnection, IsolationLevel isolationLevel)
        {
            _dbConnection = dbConnection;
            _isCompleted = false;
            _isolationLevel = isolationLevel;
            // The connection opens as soon as the object is built; BeginTransaction must run
            // afterwards for a transaction to exist at the stored isolation level.
            _dbConnection.Open();
        }

        public async ValueTask BeginTransaction()
        {
            _transaction = await _dbConnection.BeginTransactionAsync(_isolationLevel);
        }

        public  ValueTask RollbackTransaction()
        {
            // Before BeginTransaction there is no transaction, so rollback and commit finish at
            // once; both mark the object completed so Dispose skips its rollback.
            _isCompleted = true;
            return new ValueTask(_transaction?.RollbackAsync() ?? Task.CompletedTask);
        }

        public  ValueTask CommitTransaction()
        {
            _isCompleted = true;
            
            return new ValueTask(_transaction?.CommitAsync() ?? Task.CompletedTask);
        }

        public void Dispose()
        {
            if (!_isCompleted)
            {
                _transaction?.RollbackAsync();
            }
            
            _dbConnection.Dispose();
        }
    }
}
