using Renrevel.ServiceUpdater.Enums;

namespace Renrevel.ServiceUpdater.Entities
{
    /// <summary>
    /// Шаг текущей работы и его прогресс
    /// </summary>
    public class TaskInfo
    {
        public TaskName TaskName { get; set; }

        public int StepProgress { get; set; }
    }
}
