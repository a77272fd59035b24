/*
 * Holds one row of the Task table, whose JobId refers to Job.Id; the alias makes TaskStatus mean
 * the project's enum rather than System.Threading.Tasks.TaskStatus.
 */
using System;
using Renrevel.ServiceUpdater.Enums;
using TaskStatus = Renrevel.ServiceUpdater.Enums.TaskStatus;

namespace Renrevel.ServiceUpdater.Entities
{
    /// <summary>
    /// Задача работы (таблица Task)
    /// </summary>
    public class TaskModel
    {
        public int Id { get; set; }

        public int JobId { get; set; }

        public TaskName Step { get; set; }

        public TaskStatus Status { get; set; }

        public string AdditionalInfo { get; set; }

        public DateTime StartedAt { get; set; }

        public DateTime CompletedAt { get; set; }
    }
}
