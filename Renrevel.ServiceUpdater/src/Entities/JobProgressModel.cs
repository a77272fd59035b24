using System.Collections.Generic;

namespace Renrevel.ServiceUpdater.Entities
{
    /// <summary>
    /// Прогресс работы, отправляемый на CallbackSettings:Url
    /// </summary>
    public class JobProgressModel
    {
        public int CountSteps { get; set; }

        public List<TaskProgressModel> Steps { get; set; }
    }
}
