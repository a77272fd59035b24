/*
 * Reads and writes rows of the Job table in SQLite through Dapper, opening a connection from
 * GetConnection in each method and disposing it when the method returns. CreateAsync inserts a job
 * and returns its new row id, which GetJobById and UpdateAsync later use as the key. GetLastJob
 * picks the job with the highest id. Every method runs synchronously and wraps its result in a
 * completed Task. Only CreateAsync rethrows errors; the others log them and return null or false.
 */
using Dapper;
using Renrevel.ServiceUpdater.Entities;
using Renrevel.ServiceUpdater.Enums;
using Serilog;

namespace Renrevel.ServiceUpdater.DataAccess.DataControllers.Jobs
{
    public class JobDataController : SqLiteBaseDataController
    {
        public Task<int> CreateAsync(JobModel model)
        {
            try
            {
                using var db = GetConnection();
                var parameters = new DynamicParameters();
                parameters.Add("@CurrentVersion", model.CurrentVersion);
                parameters.Add("@UpdateVersion", model.UpdateVersion);
                parameters.Add("@Url", model.Url);
                parameters.Add("@StartedAt", model.StartedAt);
                parameters.Add("@CompletedAt", model.CompletedAt);
                parameters.Add("@Info", model.Info);

                // Both statements run in one command, so last_insert_rowid() reads the id of the
                // row just inserted on this same connection. ExecuteScalar returns the first
                // column of the final SELECT, for example 42 when the new row got Id 42.
                var res = db.ExecuteScalar<int>(@"INSERT INTO Job 
                                                 (CurrentVersion, UpdateVersion, Url, StartedAt, Info, CompletedAt) 
                                                 VALUES (@CurrentVersion, @UpdateVersion, @Url, @StartedAt, @Info, @CompletedAt);
                                                 SELECT last_insert_rowid();", parameters);

                // A zero id is treated as a failed insert and reported as -1, so callers can test
                // for a negative result.
                if (res == 0)
                {
                    Log.Error("Job creation =====> res = 0");
                    return Task.FromResult(-1);
                }

                Log.Information("Job creation =====> OK");
                return Task.FromResult(res);
            }
            catch (Exception e)
            {
                Log.Error(e, "Job creation Exception " + e.Message);
                // Unlike the read and update methods, insert failures reach the caller after
                // logging.
                throw;
            }
        }

        public Task<JobModel> GetJobById(int id)
        {
            try
            {
                using var db = GetConnection();
                var parameters = new DynamicParameters();
                parameters.Add("@Id", id);
                // First() throws when no row has this id, and the catch turns that into a null
                // job, so a missing id looks the same as a database error.
                var res = db.Query<JobModel>("SELECT * FROM Job WHERE Id = @Id", parameters).First();
                return Task.FromResult(res);
            }
            catch (Exception e)
            {
                Log.Error("GetJobById Exception " + e);
                return Task.FromResult<JobModel>(null);
            }
        }

        public Task<JobModel> GetLastJob()
        {
            try
            {
                using var db = GetConnection();
                // Sorting by Id descending with LIMIT 1 picks the most recently inserted job. On
                // an empty table First() throws and the method returns null.
                var res = db.Query<JobModel>("SELECT * FROM Job ORDER BY Id DESC LIMIT 1").First();
                return Task.FromResult(res);
            }
            catch (Exception e)
            {
                Log.Error("GetLastJob Exception " + e);
                return Task.FromResult<JobModel>(null);
            }
        }

        public Task<bool> UpdateAsync (JobModel model, string result)
        {
            try
            {
                using var db = GetConnection();
                var parameters = new DynamicParameters();
                parameters.Add("@Url", model.Url);
                parameters.Add("@JobId", model.Id);
                parameters.Add("@CompletedAt", model.CompletedAt);
                parameters.Add("@Result", result);

                // Info is overwritten with the result argument rather than model.Info. The row
                // must match both Id and Url, so a model whose Url differs from the stored one
                // updates nothing and yields false.
                var res = db.Execute(@"UPDATE Job 
                                            SET CompletedAt = @CompletedAt, Info = @Result
                                            Where Id = @JobId AND Url = @Url", parameters);

                if (res == 0)
                {
                    Log.Error("Job UpdateAsync ERROR. res === 0");
                    return Task.FromResult(false);
                }

                Log.Information("Job UpdateAsync Success.");
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Error("Job UpdateAsync ERROR " + e);
                return Task.FromResult(false);
            }
        }
    }
}
