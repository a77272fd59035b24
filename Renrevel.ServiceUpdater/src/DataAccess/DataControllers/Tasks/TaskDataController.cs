/*
 * Stores and queries the steps of an update job in the Task table of SQLite via Dapper, with each
 * row identified by its JobId and Step. CreateAsync adds a step row, and UpdateAsync later
 * rewrites its status, finish time and extra info by the same JobId and Step pair. The getters
 * read one step, all steps of a job in insertion order, or a step left failed or in progress. Each
 * call opens its own connection, runs synchronously and returns a completed Task. Only CreateAsync
 * rethrows errors; the rest log them and return false or null.
 */
using Dapper;

using Renrevel.ServiceUpdater.DataAccess.DataControllers;
using Renrevel.ServiceUpdater.Entities;
using Renrevel.ServiceUpdater.Enums;

using Serilog;

namespace Renrevel.ServiceUpdater.DataAccess.DataControllers.Tasks
{
    public class TaskDataController : SqLiteBaseDataController
    {
        public Task<bool> CreateAsync(TaskModel model)
        {
            try
            {
                using var db = GetConnection();
                var parameters = new DynamicParameters();
                parameters.Add("@JobId", model.JobId);
                parameters.Add("@Step", model.Step);
                parameters.Add("@Status", model.Status);
                parameters.Add("@AdditionalInfo", model.AdditionalInfo);
                parameters.Add("@StartedAt", model.StartedAt);
                parameters.Add("@CompletedAt", model.CompletedAt);

                var sqlQuery = "INSERT INTO Task (JobId, Step, Status, AdditionalInfo, StartedAt, CompletedAt) " 
                               + "VALUES (@JobId, @Step, @Status, @AdditionalInfo, @StartedAt, @CompletedAt)";

                // Execute returns the number of inserted rows, so a normal insert gives 1 and
                // true, while zero is logged and reported as false.
                var res = db.Execute(sqlQuery, parameters);

                if (res == 0)
                {
                    Log.Error($"Task {model.Step} creation =====> res = 0");
                    return Task.FromResult(false);
                }

                Log.Information($"Task {model.Step} creation =====> OK");
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Error($"Task {model.Step} creation ERROR " + e);
                // Exceptions are logged and rethrown here, unlike UpdateAsync and the getters,
                // which log them and return a fallback value.
                throw;
            }
        }

        public Task<bool> UpdateAsync(TaskModel model)
        {
            try
            {
                using var db = GetConnection();
                var parameters = new DynamicParameters();
                parameters.Add("@JobId", model.JobId);
                parameters.Add("@Step", model.Step);
                parameters.Add("@Status", model.Status);
                parameters.Add("@AdditionalInfo", model.AdditionalInfo);
                parameters.Add("@CompletedAt", model.CompletedAt);

                // StartedAt keeps the value set at creation. The WHERE clause matches every row
                // sharing this JobId and Step, so all such rows are updated together. A step that
                // was never created matches zero rows and yields false.
                var sqlQuery = @"UPDATE Task 
                                                SET Status = @Status,
                                                CompletedAt = @CompletedAt, 
                                                AdditionalInfo = @AdditionalInfo
                                                WHERE JobId = @JobId AND Step = @Step";

                var res = db.Execute(sqlQuery, parameters);

                if (res == 0)
                {
                    Log.Error($"Task {model.Step} updating =====> res = 0");
                    return Task.FromResult(false);
                }

                Log.Information($"Status of Task {model.Step} updated in db =====> OK");
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Error($"Task {model.Step} updating ERROR " + e);
                return Task.FromResult(false);
            }
        }
        public Task<TaskModel> GetByNameAndJobId(TaskName name, int jobId)
        {
            try
            {
                using var db = GetConnection();
                var parameters = new DynamicParameters();
                parameters.Add("@JobId", jobId);
                parameters.Add("@Step", name);

                var query = @"SELECT * FROM Task WHERE JobId = @JobId AND Step = @Step";

                // FirstOrDefault gives null when the job has no row for this step, the same value
                // returned on an exception.
                var task = db.Query<TaskModel>(query, parameters).FirstOrDefault();

                return Task.FromResult(task);
            }
            catch (Exception e)
            {
                Log.Error($"GetByNameAndJobId ERROR. JobId - {jobId}, task name - {name} " + e);
                return Task.FromResult<TaskModel>(null);
            }
        }

        public Task<IEnumerable<TaskModel>> GetTasksByJobId(int jobId)
        {
            try
            {
                using var db = GetConnection();
                var parameters = new DynamicParameters();
                parameters.Add("@JobId", jobId);

                // Ordering by Id returns the steps in the order they were inserted. Dapper's
                // default buffered Query reads all rows before the connection is disposed at
                // method exit, so the returned sequence stays usable. A job with no tasks yields
                // an empty sequence, while an error yields null.
                var query = @"SELECT * FROM Task WHERE JobId = @JobId ORDER BY Id ASC";

                var tasks = db.Query<TaskModel>(query, parameters);

                return Task.FromResult(tasks);
            }
            catch (Exception e)
            {
                Log.Error($"GetTasksByJobId ERROR - {e}");
                return Task.FromResult<IEnumerable<TaskModel>>(null);
            }
        }

        public Task<TaskModel> GetFailedTaskByJobId(int jobId)
        {
            try
            {
                using var db = GetConnection();
                var parameters = new DynamicParameters();
                parameters.Add("@JobId", jobId);

                // Matches rows whose Status text is Fail or InProgress, meaning a step that failed
                // or never finished. With no ORDER BY, this query does not fix which of several
                // such rows comes first.
                var query = @"SELECT * FROM Task WHERE JobId = @JobId AND (Status = 'Fail' OR Status = 'InProgress')";

                var task = db.Query<TaskModel>(query, parameters).FirstOrDefault();

                return Task.FromResult(task);
            }
            catch (Exception e)
            {
                // On error the exception is logged and null is returned, which callers see the
                // same as having no unfinished step.
                Log.Error(e, e.Message);
                return Task.FromResult<TaskModel>(null);
            }
        }
    }
}
