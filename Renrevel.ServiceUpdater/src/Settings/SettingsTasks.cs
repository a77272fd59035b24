/*
 * Fixed step orders handed to the job service, which runs each list's steps in the order written.
 */
using System.Collections.Generic;
using Renrevel.ServiceUpdater.Enums;

namespace Renrevel.ServiceUpdater.Settings
{
    public static class SettingsTasks
    {
        public static readonly List<TaskName> ListUpdatingTasks = new List<TaskName>
        {
            TaskName.DownloadingUpdates,
            TaskName.CreatingBackUp,
            TaskName.UnzipCheckUpdate,
            TaskName.DisablingServices,
            TaskName.StopProcesses,
            TaskName.CopyingFiles,
            TaskName.EnablingServices
        };
        
        /// <summary>
        /// Same order as ListUpdatingTasks without DownloadingUpdates, so the job starts at the
        /// backup step.
        /// </summary>
        public static readonly List<TaskName> ListUpdatingFromLocalFolderTasks = new List<TaskName>
        {
            TaskName.CreatingBackUp,
            TaskName.UnzipCheckUpdate,
            TaskName.DisablingServices,
            TaskName.StopProcesses,
            TaskName.CopyingFiles,
            TaskName.EnablingServices
        };
        
        /// <summary>
        /// Restoring puts RestoreBackUp between stopping processes and re-enabling services, the
        /// slot CopyingFiles takes in the update lists, and runs no download, backup or unzip step.
        /// </summary>
        public static readonly List<TaskName> ListRestoreTasks = new List<TaskName>
        {
            TaskName.DisablingServices,
            TaskName.StopProcesses,
            TaskName.RestoreBackUp,
            TaskName.EnablingServices,
        };
    }
}
