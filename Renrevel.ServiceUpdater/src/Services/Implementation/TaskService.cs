/*
 * Runs the steps of a service update job on the local machine: it downloads and hash-checks an
 * update archive, backs up the current services, unzips the update, disables services, stops
 * processes, copies the new files, re-enables services, and can restore the backup. Most public
 * steps share one shape. Each looks up the task row for its job id and step name, creates that row
 * or sets it InProgress, and returns true early when the row read back has Success status. It then
 * does the work and writes Success or Fail. Steps pass data through folders rather than objects:
 * download fills DownloadFolder/zip, unzipping reads that and fills
 * DownloadFolder/unzip/<UpdateVersion>, and file copying reads that. OnProgressChange subscribers
 * get 0 when every step except the download starts, and 100 when it succeeds.
 */
using Renrevel.ServiceUpdater.DataAccess.DataControllers.Tasks;
using Renrevel.ServiceUpdater.Entities;
using Renrevel.ServiceUpdater.Enums;
using Renrevel.ServiceUpdater.Helper;
using Renrevel.ServiceUpdater.Services.Interfaces;
using Renrevel.ServiceUpdater.Settings;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using TaskStatus = Renrevel.ServiceUpdater.Enums.TaskStatus;

namespace Renrevel.ServiceUpdater.Services.Implementation
{
    /// <summary>
    /// Implements ITaskService. Step methods take a JobModel and read paths and names from
    /// IAppConfig. HTTP server settings come from the "HttpServer" section of IConfiguration.
    /// </summary>
    public class TaskService : ITaskService
    {
        /// <summary>
        /// Stores task rows; every create, update and lookup below goes through it.
        /// </summary>
        private readonly TaskDataController _taskDataController;
        private readonly IAppConfig _appConfig;
        private readonly IConfiguration _configuration;
        public List<TaskInfo> ListTask { get; set; }

        public TaskService(TaskDataController taskDataController, IAppConfig appConfig,
            IConfiguration configuration)
        {
            _configuration = configuration;
            _taskDataController = taskDataController;
            _appConfig = appConfig;
        }

        /// <summary>
        /// Progress callback taking the step and a percent. Only 0 and 100 are sent, and the
        /// null-conditional calls let it stay unset.
        /// </summary>
        public Action<TaskName, int> OnProgressChange { get; set; }

        /// <summary>
        /// Inserts a new row stamped with StartedAt for the given step. Any exception is logged and
        /// turned into false; the steps below await it without checking that result.
        /// </summary>
        public async Task<bool> CreateTask(TaskStatus status, TaskName name, int jobId,
            string addInfo = "")
        {
            try
            {
                var taskModel = new TaskModel
                {
                    StartedAt = DateTime.Now,
                    JobId = jobId,
                    Step = name,
                    Status = status,
                    AdditionalInfo = addInfo
                };
                await _taskDataController.CreateAsync(taskModel);
                Log.Information(
                    $"TaskService/CreateTask. Created Task Successfully.JobId - {taskModel.JobId}. Task name - {taskModel.Step}. Status - {taskModel.Status}");
                return true;
            }
            catch (Exception e)
            {
                Log.Error(
                    $"TaskService/CreateTask Exception. JobId - {jobId}. Task name - {name}. Status - {status} ---> {e} {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Builds a fresh TaskModel carrying CompletedAt, job id, step, status and info, and hands
        /// it to UpdateAsync. StartedAt is left at its default in this object. Steps also call it
        /// to set InProgress on rerun, so CompletedAt is stamped then as well. Exceptions become
        /// false.
        /// </summary>
        public async Task<bool> UpdateTask(TaskStatus status, TaskName name, int jobId, string addInfo = "")
        {
            try
            {
                var taskModel = new TaskModel
                {
                    CompletedAt = DateTime.Now,
                    JobId = jobId,
                    Step = name,
                    Status = status,
                    AdditionalInfo = addInfo
                };
                await _taskDataController.UpdateAsync(taskModel);
                Log.Information(
                    $"TaskService/UpdateTask. Updated Task.JobId - {taskModel.JobId}. Task name - {taskModel.Step}. Status - {taskModel.Status}");
                return true;
            }
            catch (Exception e)
            {
                Log.Error(
                    $"TaskService/UpdateTask. Updating Task Exception .JobId - {jobId}. Task name - {name}. Status - {status} ---> {e} {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the lookup fails, so a caller must tell null
        /// (error) from an empty sequence (no tasks).
        /// </summary>
        public async Task<IEnumerable<TaskModel>> GetTasksByJobId(int modelId)
        {
            try
            {
                var result = await _taskDataController.GetTasksByJobId(modelId);
                return result;
            }
            catch (Exception e)
            {
                Log.Error($"GetTasksByJobId ERROR {e}");
                return null;
            }
        }

        /// <summary>
        /// Null covers both "no failed task" and a failed lookup; only the log output differs.
        /// </summary>
        public async Task<TaskModel> GetFailedTaskByJobId(int jobId)
        {
            try
            {
                var failedTask = await _taskDataController.GetFailedTaskByJobId(jobId);
                if (failedTask == null)
                {
                    return null;
                }
                Log.Information($"Job - {jobId}. Failed task was founded");
                return failedTask;
            }
            catch (Exception e)
            {
                Log.Error($"GetTasksByJobId ERROR {e}");
                return null;
            }
        }
        
        /// <summary>
        /// Callers treat a null result as "no such task". Any exception, whether from the lookup or
        /// from the log line that reads the found task, is logged and returned as null.
        /// </summary>
        public async Task<TaskModel> GetTaskByNameAndJobId(TaskName name, int jobId)
        {
            try
            {
                var task = await _taskDataController.GetByNameAndJobId(name, jobId);
                Log.Information(
                    $"Task was founded - TaskName {name + " " + task.Step}, TaskStatus {task.Status}");
                return task;
            }
            catch (Exception e)
            {
                Log.Error($"Getting Task by name and jobId ERROR {e}");
                return null;
            }
        }

        /// <summary>
        /// Only this outer method marks Success. DownloadUpdatesInternal marks Fail itself on a
        /// download or hash failure and returns false, which falls through to the final return
        /// false. An exception marks Fail here and is logged at Information level.
        /// </summary>
        public async Task<bool> DownloadUpdates(JobModel model)
        {
            Log.Information($"Downloading updates from {model.Url}.\r\n                                               Current version - {model.CurrentVersion}.\r\n                                               Version to update - {model.UpdateVersion}");
            // Chooses between inserting the row and reusing it, depending on whether a lookup for
            // this job and step finds one.
            var downloadUpdateTaskCreated = await CurrentTaskCreated(model.Id, TaskName.DownloadingUpdates);
            if (!downloadUpdateTaskCreated)
            {
                await CreateTask(TaskStatus.InProgress, TaskName.DownloadingUpdates, model.Id, "");
            }
            else
            {
                await UpdateTask(TaskStatus.InProgress, TaskName.DownloadingUpdates, model.Id, "");
            }

            // Checked after the row is set InProgress; the download is skipped when the row read
            // back is Success. This check sits outside the try, so an exception rethrown by
            // CurrentTaskIsCompleted reaches the caller instead of marking Fail.
            var downloadUpdateTaskIsCompleted = await CurrentTaskIsCompleted(model.Id, TaskName.DownloadingUpdates);
            if (downloadUpdateTaskIsCompleted)
            {
                Log.Information($"Job - {model.Id}. Download has been completed");
                return true;
            }

            try
            {
                var result = await DownloadUpdatesInternal(model);
                if (result)
                {
                    await UpdateTask(TaskStatus.Success, TaskName.DownloadingUpdates, model.Id,
                        "Download updates success");
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Information($"DownloadUpdates ERROR --- {e}");
                await UpdateTask(TaskStatus.Fail, TaskName.DownloadingUpdates, model.Id, "Download updates fail");
            }

            return false;
        }

        /// <summary>
        /// Example: Url "&lt;Url&gt;" and UpdateVersion "2.1.0" fetch &lt;Url&gt;/2.1.0.zip into
        /// DownloadFolder/zip/2.1.0.zip. Returns true only when the download succeeds and the hash
        /// matches.
        /// </summary>
        private async Task<bool> DownloadUpdatesInternal(JobModel model)
        {
            var downloadZipPath = Path.Join(_appConfig.DownloadFolder, "zip");
            // The zip folder is wiped first, so an archive left by an earlier version or an
            // earlier attempt cannot sit beside the new one when UnzipCheckUpdate reads the
            // folder.
            CommandHelper.RemoveFileOrFolder(downloadZipPath);
            var destinationZipFile = Path.Combine(downloadZipPath, model.UpdateVersion + ".zip");
            var updateZipUri = new Uri(model.Url + "/" + model.UpdateVersion + ".zip");
            // Recreated after the wipe and before DownloadManager writes the destination file.
            CommandHelper.CreateFolderIfNotExist(downloadZipPath);
            // Built from the "HttpServer" configuration section; the hash check reads the same
            // section again.
            var downloadManager = new DownloadManager(SettingsHelpers.Get<HttpConnectionModel>(_configuration, "HttpServer"));
            var downloadSuccess = await downloadManager.StartDownload(updateZipUri, destinationZipFile);
            if (!downloadSuccess)
            {
                // On a failed download the folder is removed and the step marked Fail here, so the
                // caller only needs to return false.
                if (CommandHelper.FileOrDirectoryExists(downloadZipPath))
                {
                    CommandHelper.RemoveFileOrFolder(downloadZipPath);
                }

                await UpdateTask(TaskStatus.Fail, TaskName.DownloadingUpdates, model.Id, "Download updates fail");
                return false;
            }

            // The archive is kept only when its SHA-256 matches the value the server reports;
            // otherwise it is deleted the same way as a failed download.
            var hashIsValid = await ValidateHash(SettingsHelpers.Get<HttpConnectionModel>(_configuration, "HttpServer"), destinationZipFile);
            if (!hashIsValid)
            {
                if (CommandHelper.FileOrDirectoryExists(downloadZipPath))
                {
                    CommandHelper.RemoveFileOrFolder(downloadZipPath);
                }

                Log.Error("File hash is not valid");
                await UpdateTask(TaskStatus.Fail, TaskName.DownloadingUpdates, model.Id, "Download updates fail");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Computes SHA-256 of the downloaded file and compares it with the hash from HttpHelper.
        /// BitConverter gives pairs like "AB-01-..." in upper case, and removing the dashes yields
        /// 64 upper-case hex characters. string.Equals is ordinal and case-sensitive, so the remote
        /// value must arrive in exactly that form to match.
        /// </summary>
        private async Task<bool> ValidateHash(HttpConnectionModel model, string downloadFilePath)
        {
            var remoteHashSum = await HttpHelper.GetHashSum(model);
            Log.Information("Ftp file hash " + remoteHashSum);

            using var mySHA256 = SHA256.Create();
            // The stream is disposed when the method ends, after the comparison.
            await using var fileStream = File.OpenRead(downloadFilePath);
            var hashValue = mySHA256.ComputeHash(fileStream);
            var hashCalc = BitConverter.ToString(hashValue).Replace("-", "");

            Log.Information("Local file hash " + hashCalc);
            return hashCalc.Equals(remoteHashSum);
        }

        /// <summary>
        /// Zips the configured service folders under ProjectPath into BackUpPath/zip. A false
        /// result from CreateBackUp is recorded with a Fail message saying the services don't
        /// exist. An exception is recorded with a different Fail message.
        /// </summary>
        public async Task<bool> CreateServicesBackup(JobModel model)
        {
            try
            {
                Log.Information("Creating backUp");
                // Sent before the task lookup, so subscribers see 0 even when the step then
                // returns early as already completed.
                OnProgressChange?.Invoke(TaskName.CreatingBackUp, 0);

                var backUpTasCreated = await CurrentTaskCreated(model.Id, TaskName.CreatingBackUp);
                if (!backUpTasCreated)
                {
                    await CreateTask(TaskStatus.InProgress, TaskName.CreatingBackUp, model.Id);
                }
                else
                {
                    await UpdateTask(TaskStatus.InProgress, TaskName.CreatingBackUp, model.Id);
                }

                var backUpIsCompleted = await CurrentTaskIsCompleted(model.Id, TaskName.CreatingBackUp);
                if (backUpIsCompleted)
                {
                    return true;
                }

                // The old backup folder is removed first, so a rerun replaces the previous backup
                // instead of adding to it.
                if (CommandHelper.FileOrDirectoryExists(Path.Join(_appConfig.BackUpPath, "zip")))
                {
                    CommandHelper.RemoveFileOrFolder(Path.Join(_appConfig.BackUpPath, "zip"));
                }

                // RestorePreviousServices later looks under this BackUpPath/zip folder for
                // <folder>/<CurrentVersion>.zip archives.
                var backUpCreated = CommandHelper.CreateBackUp(_appConfig.ProjectPath,
                    Path.Join(_appConfig.BackUpPath, "zip"), model, _appConfig.ServicesFolderNames);
                if (backUpCreated)
                {
                    await UpdateTask(TaskStatus.Success, TaskName.CreatingBackUp, model.Id,
                        "Create Services Backup Success");
                    OnProgressChange?.Invoke(TaskName.CreatingBackUp, 100);
                    return true;
                }

                await UpdateTask(TaskStatus.Fail, TaskName.CreatingBackUp, model.Id,
                    "Create Services Backup Fail. Services don't exist");
                return false;
            }
            catch (Exception e)
            {
                Log.Error($"CreateServicesBackup ERROR - {e}");
                await UpdateTask(TaskStatus.Fail, TaskName.CreatingBackUp, model.Id, "Create Services Backup Fail");
                return false;
            }
        }

        /// <summary>
        /// Extracts DownloadFolder/zip/&lt;UpdateVersion&gt;.zip into
        /// DownloadFolder/unzip/&lt;UpdateVersion&gt;, which ReplaceFiles then copies from.
        /// Example: UpdateVersion "2.1.0" reads zip/2.1.0.zip and fills unzip/2.1.0.
        /// </summary>
        public async Task<bool> UnzipCheckUpdate(JobModel model)
        {
            try
            {
                OnProgressChange?.Invoke(TaskName.UnzipCheckUpdate, 0);

                var unzipUpdatesTaskCreated = await CurrentTaskCreated(model.Id, TaskName.UnzipCheckUpdate);
                if (!unzipUpdatesTaskCreated)
                {
                    await CreateTask(TaskStatus.InProgress, TaskName.UnzipCheckUpdate, model.Id);
                }
                else
                {
                    await UpdateTask(TaskStatus.InProgress, TaskName.UnzipCheckUpdate, model.Id);
                }

                var unzipUpdatesIsCompleted = await CurrentTaskIsCompleted(model.Id, TaskName.UnzipCheckUpdate);
                if (unzipUpdatesIsCompleted)
                {
                    return true;
                }

                var zipFilesPath = Path.Join(_appConfig.DownloadFolder, "zip");
                var unzipProcessPath = Path.Join(_appConfig.DownloadFolder, "unzip", model.UpdateVersion);
                // The target folder is cleared, so files from an earlier extraction of the same
                // version don't remain beside the new ones.
                if (CommandHelper.FileOrDirectoryExists(unzipProcessPath))
                {
                    CommandHelper.RemoveFileOrFolder(unzipProcessPath);
                }

                // Both folders are ensured to exist before extraction; the archive itself must
                // already be present from DownloadUpdates.
                CommandHelper.CreateFolderIfNotExist(zipFilesPath);
                CommandHelper.CreateFolderIfNotExist(unzipProcessPath);

                var unzipSuccessful = CommandHelper.UnzipFolder(zipFilesPath, unzipProcessPath,
                    model.UpdateVersion + ".zip");
                if (unzipSuccessful)
                {
                    await UpdateTask(TaskStatus.Success, TaskName.UnzipCheckUpdate, model.Id,
                        "UnzipCheckUpdate Success. Api version is correct");
                    OnProgressChange?.Invoke(TaskName.UnzipCheckUpdate, 100);
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error("Error when tried replace service files " + e);
                await UpdateTask(TaskStatus.Fail, TaskName.UnzipCheckUpdate, model.Id, "");
                return false;
            }
        }

        /// <summary>
        /// Handles services one at a time in ServicesNames order. The first service still enabled
        /// after its retries fails the whole step, and later services are not touched.
        /// </summary>
        public async Task<bool> DisableAllServices(JobModel model)
        {
            try
            {
                OnProgressChange?.Invoke(TaskName.DisablingServices, 0);
                Log.Information("Disabling services...");

                var disablingServicesTaskCreated = await CurrentTaskCreated(model.Id, TaskName.DisablingServices);
                if (!disablingServicesTaskCreated)
                {
                    await CreateTask(TaskStatus.InProgress, TaskName.DisablingServices, model.Id);
                }
                else
                {
                    await UpdateTask(TaskStatus.InProgress, TaskName.DisablingServices, model.Id);
                }

                var disablingServicesTaskIsCompleted =
                    await CurrentTaskIsCompleted(model.Id, TaskName.DisablingServices);
                if (disablingServicesTaskIsCompleted)
                {
                    return true;
                }

                foreach (var servicesName in _appConfig.ServicesNames)
                {
                    var attempts = 0;
                    // The increment runs only while the service is still enabled and reaches 10 on
                    // the tenth check. So DisableService is called at most 9 times, each followed
                    // by a 5-second wait, about 45 seconds per service.
                    while (CommandHelper.ServiceEnabled(servicesName) && (attempts = attempts + 1) != 10)
                    {
                        CommandHelper.DisableService(servicesName);
                        System.Threading.Thread.Sleep(5000);
                    }

                    // Checked again after the loop, because the loop also ends when the attempts
                    // run out and not only when the service is disabled.
                    if (CommandHelper.ServiceEnabled(servicesName))
                    {
                        await UpdateTask(TaskStatus.Fail, TaskName.DisablingServices, model.Id,
                            "Cant Disabling service " + servicesName);
                        Log.Information($"Service " + servicesName + " cant be not disabled");
                        return false;
                    }

                    Log.Information($"Service " + servicesName + " is disabled");
                }

                Log.Information($"All services had been disabled");
                await UpdateTask(TaskStatus.Success, TaskName.DisablingServices, model.Id, "Disabling services Success");
                OnProgressChange?.Invoke(TaskName.DisablingServices, 100);
                return true;
            }
            catch(Exception e)
            {
                Log.Error(e, e.Message);
                await UpdateTask(TaskStatus.Fail, TaskName.DisablingServices, model.Id, "Disabling services ERROR");
                return false;
            }
        }
        
        /// <summary>
        /// Follows the same shape as DisableAllServices but works through ProcessesNames. Each name
        /// is logged at Warning level before its stop attempts begin.
        /// </summary>
        public async Task<bool> StopProcesses(JobModel model)
        {
            try
            {
                OnProgressChange?.Invoke(TaskName.StopProcesses, 0);
                Log.Information("Stop Processes...");

                var stopProcessesTaskCreated = await CurrentTaskCreated(model.Id, TaskName.StopProcesses);
                if (!stopProcessesTaskCreated)
                {
                    await CreateTask(TaskStatus.InProgress, TaskName.StopProcesses, model.Id);
                }
                else
                {
                    await UpdateTask(TaskStatus.InProgress, TaskName.StopProcesses, model.Id);
                }

                var stopProcessesTaskIsCompleted =
                    await CurrentTaskIsCompleted(model.Id, TaskName.StopProcesses);
                if (stopProcessesTaskIsCompleted)
                {
                    return true;
                }

                foreach (var element in _appConfig.ProcessesNames)
                {
                    Log.Warning(element);
                    // Attempts are capped as in DisableAllServices. A process that keeps running,
                    // or restarts, fails the step once the attempts run out. Task.Delay waits
                    // without blocking the thread.
                    var attempts = 0;
                    while (CommandHelper.ProcessesRunning(element) && (attempts = attempts + 1) != 10)
                    {
                        CommandHelper.StopProcesses(element);
                        await Task.Delay(5000);
                    }

                    // Re-checked after the loop for the same reason as in DisableAllServices. The
                    // first process still running fails the step and leaves later names unchecked.
                    if (CommandHelper.ProcessesRunning(element))
                    {
                        await UpdateTask(TaskStatus.Fail, TaskName.StopProcesses, model.Id,
                            "Cant stop process " + element);
                        Log.Information($"Process " + element + " cant be stopped");
                        return false;
                    }
                }

                Log.Information($"All processes had been stopped");
                await UpdateTask(TaskStatus.Success, TaskName.StopProcesses, model.Id, "Stop Processes Success");
                OnProgressChange?.Invoke(TaskName.StopProcesses, 100);
                return true;
            }
            catch(Exception e)
            {
                Log.Error(e, e.Message);
                await UpdateTask(TaskStatus.Fail, TaskName.StopProcesses, model.Id, "Stop Processes ERROR");
                return false;
            }
        }

        /// <summary>
        /// Copies the extracted update over ProjectPath. An exception is logged and returns false
        /// from the catch below.
        /// </summary>
        public async Task<bool> ReplaceFiles(JobModel model)
        {
            try
            {
                OnProgressChange?.Invoke(TaskName.CopyingFiles, 0);
                Log.Information("CopyingFiles");

                var copyingFilesTaskCreated = await CurrentTaskCreated(model.Id, TaskName.CopyingFiles);
                if (!copyingFilesTaskCreated)
                {
                    await CreateTask(TaskStatus.InProgress, TaskName.CopyingFiles, model.Id);
                }
                else
                {
                    await UpdateTask(TaskStatus.InProgress, TaskName.CopyingFiles, model.Id);
                }

                var copyingFilesTaskIsCompleted =
                    await CurrentTaskIsCompleted(model.Id, TaskName.CopyingFiles);
                if (copyingFilesTaskIsCompleted)
                {
                    Log.Information($"Job - {model.Id}. Copying files has been completed");
                    return true;
                }
                
                var result = CommandHelper.CopyFiles(Path.Join(_appConfig.DownloadFolder, "unzip", model.UpdateVersion), _appConfig.ProjectPath);
                // Permissions are set right after the copy, whether or not the copy succeeded.
                CommandHelper.SetPermission(_appConfig.ProjectPath);
                // A failed copy returns before the cleanup below, so the extracted files stay in
                // place.
                if (!result)
                {
                    await UpdateTask(TaskStatus.Fail, TaskName.CopyingFiles, model.Id, "ReplaceFiles Fail");
                    return false;
                }

                // Deletes the whole unzip folder, including any other versions' subfolders, not
                // just this version's.
                CommandHelper.RemoveFileOrFolder(Path.Join(_appConfig.DownloadFolder, "unzip"));
                await UpdateTask(TaskStatus.Success, TaskName.CopyingFiles, model.Id, "ReplaceFiles Success");
                OnProgressChange?.Invoke(TaskName.CopyingFiles, 100);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Enables every configured service through one CommandHelper call. Unlike disabling, there
        /// is no retry loop or per-service check here; a false result fails the step.
        /// </summary>
        public async Task<bool> EnableServices(JobModel model)
        {
            try
            {
                OnProgressChange?.Invoke(TaskName.EnablingServices, 0);
                Log.Information("Enabling services started");
                var enablingServicesTaskCreated = await CurrentTaskCreated(model.Id, TaskName.EnablingServices);
                if (!enablingServicesTaskCreated)
                {
                    await CreateTask(TaskStatus.InProgress, TaskName.EnablingServices, model.Id);
                }
                else
                {
                    await UpdateTask(TaskStatus.InProgress, TaskName.EnablingServices, model.Id);
                }

                var enablingServicesTaskIsCompleted =
                    await CurrentTaskIsCompleted(model.Id, TaskName.EnablingServices);
                if (enablingServicesTaskIsCompleted)
                {
                    return true;
                }

                var enableServices = CommandHelper.EnableServices(_appConfig.ServicesNames);
                if (enableServices)
                {
                    await UpdateTask(TaskStatus.Success, TaskName.EnablingServices, model.Id,
                        "Enabling services Success");
                    Log.Information($"Finished enabling new services");
                    OnProgressChange?.Invoke(TaskName.EnablingServices, 100);
                    return true;
                }

                await UpdateTask(TaskStatus.Fail, TaskName.EnablingServices, model.Id, "Enabling services Fail");
                return false;
            }
            catch (Exception e)
            {
                Log.Error($"EnableServices method ERROR {e}");
                await UpdateTask(TaskStatus.Fail, TaskName.EnablingServices, model.Id, "Enabling services Fail");
                return false;
            }
        }

        /// <summary>
        /// True when a row for this job and step can be read. Because GetTaskByNameAndJobId returns
        /// null on errors, a failed lookup also reads as "not created", and the step then inserts a
        /// row.
        /// </summary>
        private async Task<bool> CurrentTaskCreated(int jobId, TaskName name)
        {
            try
            {
                var model = await GetTaskByNameAndJobId(name, jobId);
                if (model == null)
                {
                    return false;
                }

                Log.Information(" Model - " + model.Step + " + " + model.Status);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("CurrentTaskCreated Exception" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Only Success counts as completed, so Fail and InProgress rows let the step run again.
        /// Unlike CurrentTaskCreated, it rethrows, so the step's catch, or for DownloadUpdates the
        /// caller, sees the error.
        /// </summary>
        private async Task<bool> CurrentTaskIsCompleted(int jobId, TaskName name)
        {
            try
            {
                var model = await GetTaskByNameAndJobId(name, jobId);
                if (model != null && model.Status == TaskStatus.Success)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error($"CurrentTaskIsCompleted - Task - {name}, JobId - {jobId}" + e);
                throw;
            }
        }


        /// <summary>
        /// For each name in ServicesFolderNames, unzips
        /// BackUpPath/zip/&lt;folder&gt;/&lt;CurrentVersion&gt;.zip into ProjectPath/API. Example:
        /// folder "Gateway" with CurrentVersion "2.0.0" reads BackUpPath/zip/Gateway/2.0.0.zip.
        /// </summary>
        public async Task<bool> RestorePreviousServices(JobModel model)
        {
            try
            {
                OnProgressChange?.Invoke(TaskName.RestoreBackUp, 0);
                Log.Information("Enabling services started");
                var restoreUpdatesTaskCreated = await CurrentTaskCreated(model.Id, TaskName.RestoreBackUp);
                if (!restoreUpdatesTaskCreated)
                {
                    await CreateTask(TaskStatus.InProgress, TaskName.RestoreBackUp, model.Id);
                }
                else
                {
                    await UpdateTask(TaskStatus.InProgress, TaskName.RestoreBackUp, model.Id);
                }
                
                var restoreUpdatesIsCompleted =
                    await CurrentTaskIsCompleted(model.Id, TaskName.RestoreBackUp);
                if (restoreUpdatesIsCompleted)
                {
                    return true;
                }

                foreach (var folderName in _appConfig.ServicesFolderNames)
                {
                    var currentFolderPath = Path.Join(_appConfig.BackUpPath, "zip", folderName);
                    var zipFilePath = Path.Join(currentFolderPath, model.CurrentVersion + ".zip");
                    // Folders without that archive are skipped without an error, so the step
                    // records Success even when nothing was restored.
                    if (File.Exists(zipFilePath))
                    {
                        var result = CommandHelper.UnzipFolder(currentFolderPath, Path.Combine(_appConfig.ProjectPath, "API"),
                            model.CurrentVersion + ".zip");
                        // The first failed extraction stops the loop and marks Fail; folders
                        // restored before it stay restored.
                        if (!result)
                        {
                            await UpdateTask(TaskStatus.Fail, TaskName.RestoreBackUp, model.Id, "RestoreBackUp " + folderName + " Fail");
                            return false;
                        }
                        // Permissions on the whole project path are reset after each successful
                        // extraction.
                        CommandHelper.SetPermission(_appConfig.ProjectPath);
                    }
                }
                // Reached once every folder has either been restored or skipped for lacking an
                // archive.
                await UpdateTask(TaskStatus.Success, TaskName.RestoreBackUp, model.Id, "RestoreBackUp Success");
                OnProgressChange?.Invoke(TaskName.RestoreBackUp, 100);

                Log.Information("Restoring previous services Version - " + model.CurrentVersion);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                await UpdateTask(TaskStatus.Fail, TaskName.RestoreBackUp, model.Id, "RestoreBackUp3 Fail");
                return false;
            }
        }
    }
}
