/*
 * Hands derived controllers an open SQLite connection on which the Job and Task tables exist. Each
 * call opens a new connection and runs the create script before returning it, and the caller owns
 * the returned connection and must dispose it.
 */
using System.Data.SQLite;
using Dapper;

namespace Renrevel.ServiceUpdater.DataAccess.DataControllers
{
    /// <summary>
    /// Base of the data controllers: opens the updater's SQLite file (relative to the working directory,
    /// which "--service" sets to the executable's folder) and creates the Job and Task tables when absent.
    /// </summary>
    public class SqLiteBaseDataController
    {
        /// <summary>
        /// A bare file name, so the data source is found relative to the process's current
        /// directory.
        /// </summary>
        private const string DataBaseName = "ServiceUpdater.db";

        /// <summary>
        /// IF NOT EXISTS turns the script into a no-op on an existing database, so running it on
        /// every connection keeps the data; Task.JobId points at Job.Id.
        /// </summary>
        private const string CreateTablesQuery = @"CREATE TABLE IF NOT EXISTS Job 
                                                  (Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                                   CurrentVersion TEXT,
                                                   UpdateVersion TEXT,
                                                   Url TEXT,
                                                   StartedAt DATETIME,
                                                   CompletedAt DATETIME,
                                                   Info TEXT);
                                                  CREATE TABLE IF NOT EXISTS Task 
                                                  (Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                                   JobId INTEGER REFERENCES Job(Id),
                                                   Step INTEGER,
                                                   Status INTEGER,
                                                   AdditionalInfo TEXT,
                                                   StartedAt DATETIME,
                                                   CompletedAt DATETIME);";

        protected SQLiteConnection GetConnection()
        {
            var connection = new SQLiteConnection($"Data Source={DataBaseName}");
            connection.Open();
            // Runs before the connection is handed out, so a query on a brand-new database file
            // finds both tables.
            connection.Execute(CreateTablesQuery);
            return connection;
        }
    }
}
