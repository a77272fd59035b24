/*
 * Runs update, local update, restore and resume jobs through IJobService, one at a time. Every job
 * entry point claims InProcess under _lockObject and clears it in finally. The update and restore
 * paths also fill missing JobModel fields via SetJobModel, create the job and run it with the
 * shared cancellation token. CancelUpdate cancels that token, swaps in a fresh one and waits for
 * the running job to give the flag back. Version queries read the last stored job, the
 * configuration or the HTTP version file.
 */
using Microsoft.Extensions.Configuration;
using Renrevel.ServiceUpdater.Entities;
using Renrevel.ServiceUpdater.Helper;
using Renrevel.ServiceUpdater.Services.Interfaces;
using Renrevel.ServiceUpdater.Settings;
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Renrevel.ServiceUpdater.Services.Implementation
{
    public class UpdateManager : IUpdateManager
    {
        private readonly IJobService _jobService;
        private readonly IConfiguration _configuration;
        private readonly IAppConfig _appConfig;
        /// <summary>
        /// _cts and _token are replaced together by RefreshCancellationToken; jobs take _token when
        /// they start, so one cancel reaches only the job already running.
        /// </summary>
        private CancellationTokenSource _cts;
        private CancellationToken _token;
        /// <summary>
        /// Set true only inside the lock by whichever entry point wins; each entry point, and
        /// CancelUpdate, sets it back to false in finally.
        /// </summary>
        public bool InProcess { get; set; }
        private object _lockObject = new object();
        public UpdateManager(IJobService jobService, IConfiguration configuration, IAppConfig appConfig)
        {
            _jobService = jobService;
            _configuration = configuration;
            _appConfig = appConfig;
            // CancelUpdate refreshes it as soon as it has cancelled the running job's token.
            RefreshCancellationToken();
        }
        private void RefreshCancellationToken()
        {
            _cts = new CancellationTokenSource();
            _token = _cts.Token;
        }
        /// <summary>
        /// Resumes the last job when CheckUnfinishedLastJob reports one to continue. If another job
        /// holds InProcess, the call returns at once without doing anything; errors are only
        /// logged.
        /// </summary>
        public async Task ManageUpdates()
        {
            lock (_lockObject)
            {
                if (InProcess)
                {
                    return;
                }

                InProcess = true;
            }
            try
            {
                var check = await _jobService.CheckUnfinishedLastJob();
                if (check.isNew)
                {
                    await _jobService.ContinueJob(check.jobModel);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            finally
            {
                InProcess = false;
            }
        }

        /// <summary>
        /// Installs from a zip already in DownloadFolder/zip instead of downloading it, using
        /// ListUpdatingFromLocalFolderTasks. The file is checked before SetJobModel fills the
        /// versions, so UpdateVersion has to come from the caller; a null one makes the check look
        /// for a file named ".zip".
        /// </summary>
        public async Task<bool> UpdateWithoutDownload(JobModel jobModel)
        {
            lock (_lockObject)
            {
                if (InProcess)
                {
                    return false;
                }

                InProcess = true;
            }
            try
            {
                var pathZip = Path.Combine(_appConfig.DownloadFolder, "zip", jobModel.UpdateVersion + ".zip");
                if (!File.Exists(pathZip))
                {
                    Log.Error("File not exist " + pathZip);
                    // Caught below, so the result is false and the error is logged a second time.
                    throw new Exception("File not exist " + pathZip);
                }
                await SetJobModel(jobModel);
                Log.Information("Prepared update with settings:\n" + JsonConvert.SerializeObject(jobModel, Formatting.Indented));

                var canStartUpdate = await _jobService.CreateJob(jobModel, SettingsTasks.ListUpdatingFromLocalFolderTasks);
                if (!canStartUpdate)
                {
                    Log.Error("UpdateManager/Update task not created");
                    return false;
                }
                var jobIsCompleted = await _jobService.RunJob(jobModel, SettingsTasks.ListUpdatingFromLocalFolderTasks, _token);
                if (jobIsCompleted)
                {
                    // On success only the backup archive of the version just replaced is deleted,
                    // for example BackUpPath/zip/1.2.zip when CurrentVersion is "1.2"; Update
                    // instead clears the whole zip folder.
                    var pathBackupZip = Path.Combine(_appConfig.BackUpPath, "zip", jobModel.CurrentVersion + ".zip");
                    if (File.Exists(pathBackupZip))
                    {
                        File.Delete(pathBackupZip);
                    }
                }
                Log.Information($"Update *****************************{jobIsCompleted}");
                // The outcome is stored whether the job succeeded or failed, but not when
                // CreateJob refused or an exception was thrown.
                await _jobService.UpdateJob(jobModel, jobIsCompleted);
                Log.Information($"Updating with status {jobIsCompleted} at: {DateTime.Now}");
                return jobIsCompleted;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
            finally
            {
                InProcess = false;
            }
        }

        /// <summary>
        /// Same flow as UpdateWithoutDownload but with ListUpdatingTasks, and without requiring a
        /// local zip before the job starts.
        /// </summary>
        public async Task<bool> Update(JobModel jobModel)
        {
            lock (_lockObject)
            {
                if (InProcess)
                {
                    return false;
                }

                InProcess = true;
            }
            try
            {
                await SetJobModel(jobModel);
                Log.Information("Prepared update with settings:\n" + JsonConvert.SerializeObject(jobModel, Formatting.Indented));

                var canStartUpdate = await _jobService.CreateJob(jobModel, SettingsTasks.ListUpdatingTasks);
                if (!canStartUpdate)
                {
                    Log.Error("UpdateManager/Update task not created");
                    return false;
                }
                var jobIsCompleted = await _jobService.RunJob(jobModel, SettingsTasks.ListUpdatingTasks, _token);
                if (jobIsCompleted)
                {
                    var pathBackupZip = Path.Combine(_appConfig.BackUpPath, "zip");
                    // On Linux this removes the zip folder itself; on Windows it removes only the
                    // folder's contents.
                    CommandHelper.RemoveFileOrFolder(pathBackupZip);
                }
                Log.Information($"Update *****************************{jobIsCompleted}");
                await _jobService.UpdateJob(jobModel, jobIsCompleted);
                Log.Information($"Updating with status {jobIsCompleted} at: {DateTime.Now}");
                return jobIsCompleted;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
            finally
            {
                InProcess = false;
            }
        }
        /// <summary>
        /// Runs the restore task list; unlike the update paths it does not call UpdateJob
        /// afterwards, so the result is only returned.
        /// </summary>
        public async Task<bool> Restore(JobModel jobModel)
        {
            lock (_lockObject)
            {
                if (InProcess)
                {
                    return false;
                }

                InProcess = true;
            }
            try
            {
                await SetJobModel(jobModel);

                var canStartRestore = await _jobService.CreateJob(jobModel, SettingsTasks.ListRestoreTasks);
                if (!canStartRestore)
                {
                    Log.Error("UpdateManager/Restore task not created");
                    return false;
                }
                var jobIsCompleted = await _jobService.RunJob(jobModel, SettingsTasks.ListRestoreTasks, _token);
                return jobIsCompleted;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
            finally
            {
                InProcess = false;
            }
        }
        /// <summary>
        /// Returns true at once when nothing is running. Otherwise it cancels the token the running
        /// job holds, then polls InProcess every 5 seconds until that job's finally clears it, so
        /// the wait ends only when the job returns.
        /// </summary>
        public async Task<bool> CancelUpdate()
        {
            try
            {
                if (!InProcess)
                {
                    return true;
                }

                _cts.Cancel();
                // The running job keeps the cancelled token; the restore that follows it, and
                // every later job, gets a new one.
                RefreshCancellationToken();

                while (InProcess)
                {
                    await Task.Delay(5 * 1000);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
            finally
            {
                InProcess = false;
            }
        }
        /// <summary>
        /// Reads the newest version from the HTTP server through HttpHelper.CheckUpdates, using
        /// HttpServer:Url and HttpServer:VersionFilePath.
        /// </summary>
        public async Task<string> GetLastVersion()
        {
            var model = new HttpConnectionModel() { Url = _configuration["HttpServer:Url"], VersionFilePath = _configuration["HttpServer:VersionFilePath"] };
            var lastVersion = await HttpHelper.CheckUpdates(model);
            return lastVersion;
        }

        public async Task<string> GetCurrentVersion()
        {
            // If the last job was unsuccessful or does not exist, I take the value from the config
            var lastJob = await _jobService.GetLastJob();
            // For example, a last job with Info "Completed Success" and UpdateVersion "2.0" gives
            // "2.0", and a failed job with CurrentVersion "1.5" gives "1.5". No job, an empty
            // CurrentVersion or HttpHelper.ZeroVersion gives AppConfigs:CurrentInstallVersion.
            if (lastJob?.Info == "Completed Success")
            {
                return lastJob.UpdateVersion;
            }
            if (string.IsNullOrEmpty(lastJob?.CurrentVersion) || lastJob.CurrentVersion == HttpHelper.ZeroVersion)
            {
                return _configuration["AppConfigs:CurrentInstallVersion"];
            }
            return lastJob.CurrentVersion;
        }

        /// <summary>
        /// if the last task is completed and finished, then we take data from it, if not from the corresponding settings in the settings file
        /// </summary>
        /// <param name="model"></param>
        private async Task SetJobModel(JobModel model)
        {
            var lastJob = await _jobService.GetLastJob();
            // A job whose StartedAt is later than CompletedAt counts as unfinished and is ignored,
            // so the versions then come from configuration.
            if (lastJob != null && lastJob.StartedAt > lastJob.CompletedAt) lastJob = null;
            // ??= fills only fields the caller left null, so values the caller passed always win.
            model.Url ??= _configuration.GetSection("HttpServer:Url").Get<string>();
            // For example, a last job that succeeded going from 1.0 to 2.0 gives "2.0", while a
            // last job that failed going to 2.0 from 1.0 gives "1.0".
            model.CurrentVersion ??= (lastJob?.Info == "Completed Success" ? lastJob?.UpdateVersion : lastJob?.CurrentVersion) ?? _configuration["AppConfigs:CurrentInstallVersion"];
            // The server is queried only when UpdateVersion is missing, and Url must be filled
            // first because the query uses model.Url.
            model.UpdateVersion ??= await HttpHelper.CheckUpdates(new HttpConnectionModel() { Url = model.Url, VersionFilePath = _configuration.GetSection("HttpServer:VersionFilePath").Get<string>() });
        }
    }
}
