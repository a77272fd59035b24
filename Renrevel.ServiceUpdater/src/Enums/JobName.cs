namespace Renrevel.ServiceUpdater.Enums
{
    /// <summary>
    /// Имя задачи из раболты
    /// </summary>
    public enum JobName
    {
        /// <summary>
        /// Implicit values are Update = 0 and Recovery = 1. Reordering changes the number each name
        /// maps to.
        /// </summary>
        Update,
        Recovery
    }
}
