/*
 * Holds one row of the Job table. A job is made either empty or from a request body, which fills
 * only Url and the two versions and leaves Id, the times and Info at their defaults.
 */
using System;

namespace Renrevel.ServiceUpdater.Entities
{
    /// <summary>
    /// Работа обновления/восстановления (таблица Job)
    /// </summary>
    public class JobModel
    {
        public JobModel()
        {
        }

        public JobModel(UpdateInfoModel model)
        {
            Url = model.Url;
            CurrentVersion = model.CurrentVersion;
            UpdateVersion = model.UpdateVersion;
        }

        public int Id { get; set; }

        public string CurrentVersion { get; set; }

        public string UpdateVersion { get; set; }

        public string Url { get; set; }

        public DateTime StartedAt { get; set; }

        public DateTime CompletedAt { get; set; }

        public string Info { get; set; }
    }
}
