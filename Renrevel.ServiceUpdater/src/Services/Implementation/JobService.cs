/*
 * Drives an update job: a job row is created with one New task per step name, then the steps run
 * in list order through the task service, stopping at the first that reports failure or throws. A
 * job with New or InProgress tasks can be resumed by running just those tasks in Id order.
 * Progress events from the task service become a snapshot of every step in its ListTask, posted
 * through the HTTP callback service. Public methods log exceptions and return false or null
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Renrevel.ServiceUpdater.DataAccess.DataControllers.Jobs;
using Renrevel.ServiceUpdater.Entities;
using Renrevel.ServiceUpdater.Services.HttpCallbackServices;
using Renrevel.ServiceUpdater.Services.Interfaces;
using Renrevel.ServiceUpdater.Settings;
using Serilog;
using TaskStatus = Renrevel.ServiceUpdater.Enums.TaskStatus;

namespace Renrevel.ServiceUpdater.Services.Implementation
{
    public class JobService : IJobService
    {
        private readonly IAppConfig _appConfig;
        private readonly ITaskService _taskService;
        
        private readonly JobDataController _jobDataController;
        
        private readonly HttpCallbackService _httpCallbackService;
        
        public JobService(JobDataController jobDataController, ITaskService taskService, IAppConfig appConfig, HttpCallbackService httpCallbackService)
        {
            _jobDataController = jobDataController;
            _taskService = taskService;
            _appConfig = appConfig;
            _httpCallbackService = httpCallbackService;
            // Subscribing here ties every progress event of the shared task service to
            // SendProgress for the lifetime of this instance.
            _taskService.OnProgressChange += SendProgress;
        }
        
        /// <summary>
        /// Returns (true, job) when the latest job has tasks and none is Fail or Interrupted,
        /// (false, job) when that check fails, and (false, null) when there is no job or reading it
        /// throws.
        /// </summary>
        public async Task<(bool, JobModel)> CheckUnfinishedLastJob()
        {
            try
            {
                var lastJobModel = await _jobDataController.GetLastJob();

                if (lastJobModel == null)
                {
                    return (false, null);
                }

                var isUnfinished = await ExistUnfinishedTasksByJob(lastJobModel);
                if (!isUnfinished)
                {
                    Log.Information($"JobService/CheckUnfinishedLastJob Job {lastJobModel.Id} has not unfinished tasks");
                    return (false, lastJobModel);
                    
                }
                Log.Information($"JobService/CheckUnfinishedLastJob Job {lastJobModel.Id} has unfinished tasks");
                
                return (true, lastJobModel);
            }
            catch (Exception e)
            {
                Log.Error($"JobService/CheckUnfinishedLastJob EXCEPTION -{e.Message}, {e}");
                return (false, null);
            }
        }

        public async Task<bool> CreateJob(JobModel model, List<Enums.TaskName> listTasks)
        {
            try
            {
                model.StartedAt = DateTime.Now;

                var jobId = await _jobDataController.CreateAsync(model);

                // A negative id from the data controller means the job row was not created, so no
                // tasks are added.
                if (jobId < 0)
                {
                    return false;
                }

                model.Id = jobId;

                Log.Information($"JobService/CreateJob Job Id={model.Id} Created with tasks");

                // Tasks are written in list order with status New and an empty message; if one
                // throws, the job row and the earlier tasks remain and the method returns false.
                foreach (var taskName in listTasks)
                {
                    await _taskService.CreateTask(TaskStatus.New, taskName, model.Id, "");
                    Log.Information($"===> Task: {taskName} Status: New created; Job Id={model.Id}");
                }
                
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Creating Job ERROR. JobId - {model.Id}." + e);
                
                return false;
            }
        }

        public async Task<bool> UpdateJob(JobModel model, bool success)
        {
            try
            {
                // The stored status text is either "Completed Success" or "Completed Fail";
                // CompletedAt is set on the caller's model before saving, so that object changes
                // even if the update throws.
                model.CompletedAt = DateTime.Now;

                var result = success ? "Success" : "Fail";
                
                await _jobDataController.UpdateAsync(model, "Completed " + result);
                
                Log.Information($"Job has been finished {result}. JobId - {model.Id}. CompletedAt - {model.CompletedAt}");
                
                return true;

            }
            catch (Exception)
            {
                Log.Error($"Updating Job ERROR. JobId - {model.Id}.");
                
                return false;
            }
        }
        
        public async Task<bool> RunJob(JobModel model, List<Enums.TaskName> listTasks, CancellationToken token)
        {
            try
            {
                // ListTask is replaced with one entry at progress 0 per requested step, so
                // SendProgress reports exactly this job's steps; for the seven update steps
                // CountSteps is 7.
                _taskService.ListTask = new List<TaskInfo>();
                
                foreach (var t in listTasks)
                {
                    _taskService.ListTask.Add(new TaskInfo
                    {
                        StepProgress = 0,
                        TaskName = t
                    });
                }
                
                foreach (var taskName in listTasks)
                {
                    // Cancellation is checked only between steps, so a running step is not
                    // interrupted; the step that would have run next is stored as Interrupted
                    // before returning false.
                    if (token.IsCancellationRequested)
                    {
                        Log.Information($"Task was canceled");
                        await _taskService.UpdateTask(TaskStatus.Interrupted, taskName, model.Id, $"TaskWasCanceled");
                        return false;
                    }
                     
                    var res = await RunTask(model, taskName);
                    
                    Log.Information($" ====> {taskName}:{res}");

                    // The first failing step ends the job with false, and the remaining steps are
                    // not run.
                    if (!res)
                    {
                        return false;
                    }
                }

                Log.Information($"RunJob: all tasks is successful");
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"JobService/RunJob Exception ---> {e} {e.Message}");
                return false;
            }
        }

        public async Task<bool> ContinueJob(JobModel model)
        {
            try
            {
                Log.Information($"JobService/ContinueJob JobId - {model.Id}");
                
                var tasks = await _taskService.GetTasksByJobId(model.Id);

                // A missing or empty task list leaves nothing to resume and is reported as
                // failure.
                if (tasks == null || tasks.Count() <= 0)
                {
                    Log.Error($" JobService/ContinueJob CheckJob id - {model.Id} ERROR. Cannot found Job tasks");
                    return false;
                }

                // Only New and InProgress tasks are rerun, in ascending Id order; the query is
                // deferred, so each loop below evaluates it again.
                var unfinishedTasks = tasks.Where(task => task.Status == TaskStatus.New || task.Status == TaskStatus.InProgress)
                    .OrderBy(task => task.Id);

                foreach (var task in unfinishedTasks)
                {
                    Log.Information($"JobService/ContinueJob unfinished tasks Name:{task.Step} Id:{task.Id}");
                }
                
                // Unlike RunJob, this loop neither checks a cancellation token nor rebuilds
                // ListTask, so progress reports use whatever step list the task service currently
                // holds.
                foreach (var task in unfinishedTasks)
                {
                    var res = await RunTask(model, task.Step);
                    
                    Log.Information($" ====> {task}:{res}");

                    if (!res)
                    {
                        return false;
                    }
                }

                Log.Information($"RunJob: all tasks is successful");
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"JobService/ContinueJob Checking Job ERROR. JobId - {model.Id}" + e);
                return false;
            }
        }

        /// <summary>
        /// Same lookup as in CheckUnfinishedLastJob, but an exception is logged and turned into
        /// null.
        /// </summary>
        public async Task<JobModel> GetLastJob()
        {
            try
            {
                var lastJobModel = await _jobDataController.GetLastJob();
                
                return lastJobModel;
            }
            catch (Exception e)
            {
                Log.Error($"JobService/GetLastJob EXCEPTION -{e.Message}, {e}");
                return null;
            }
        }
        
        private async Task<bool> RunTask(JobModel model, Enums.TaskName element)
        {
            try
            {
                // Maps each step name to its task service call; a step name without a case, or an
                // exception, counts as failure.
                switch (element)
                {
                    case Enums.TaskName.DownloadingUpdates:
                        return await _taskService.DownloadUpdates(model);
                    
                    case Enums.TaskName.CreatingBackUp:
                        return await _taskService.CreateServicesBackup(model);
                    
                    case Enums.TaskName.UnzipCheckUpdate:
                        return await _taskService.UnzipCheckUpdate(model);
                    
                    case Enums.TaskName.DisablingServices:
                        return await _taskService.DisableAllServices(model);
                    
                    case Enums.TaskName.StopProcesses:
                        return await _taskService.StopProcesses(model);
                    
                    case Enums.TaskName.CopyingFiles:
                        return await _taskService.ReplaceFiles(model);
                    
                    case Enums.TaskName.EnablingServices:
                        return await _taskService.EnableServices(model);
                    
                    case Enums.TaskName.RestoreBackUp:
                        return await _taskService.RestorePreviousServices(model);
                    
                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                Log.Error($"JobService/RunTask Exception ---> {e} {e.Message}");
                return false;
            }
        }

        private async Task<bool> ExistUnfinishedTasksByJob(JobModel model)
        {
            try
            {
                Log.Information($"CheckUnfinishedTasksByJob JobId - {model.Id}");
                
                var tasks = await _taskService.GetTasksByJobId(model.Id);

                if (tasks == null || tasks.Count() <= 0)
                {
                    Log.Error($"CheckJob id - {model.Id} ERROR. Cannot found Job tasks");
                    return false;
                }

                // Returns true whenever tasks exist and none is Fail or Interrupted, even if every
                // task is already finished; New and InProgress statuses are not checked here.
                if (tasks.Any(x => x.Status == Enums.TaskStatus.Fail || x.Status == Enums.TaskStatus.Interrupted))
                {
                    Log.Error($"Job {model.Id} has failed tasks");
                    return false;
                }
                
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Checking Job ERROR. JobId - {model.Id}" + e);
                return false;
            }
        }

        /// <summary>
        /// Both parameters are ignored: each event sends the full list of steps with their current
        /// StepProgress, StepNumber being the enum's integer value. Exceptions, including one from
        /// a null ListTask, are swallowed so a failure here does not propagate into the task
        /// service.
        /// </summary>
        private void SendProgress(Enums.TaskName taskName, int progress)
        {
            try
            {
                var steps = new List<TaskProgressModel>();
                foreach (var t in _taskService.ListTask)
                {
                    steps.Add(new TaskProgressModel
                    {
                        StepName = t.TaskName.ToString(),
                        StepNumber = (int)t.TaskName,
                        StepProgress = t.StepProgress
                    });
                }
                
                var progress2 = new JobProgressModel
                {
                    CountSteps = _taskService.ListTask.Count,
                    Steps = steps
                };
                    
                _httpCallbackService.SendProgressStatus(progress2);
            }
            catch (Exception)
            {
            }
        }
    }
}
