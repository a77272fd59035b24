namespace Renrevel.ServiceUpdater.Entities
{
    /// <summary>
    /// Прогресс шага, отправляемый на CallbackSettings:Url
    /// </summary>
    public class TaskProgressModel
    {
        public string StepName { get; set; }

        public int StepNumber { get; set; }

        public int StepProgress { get; set; }
    }
}
