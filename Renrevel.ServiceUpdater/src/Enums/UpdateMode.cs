namespace Renrevel.ServiceUpdater.Enums
{
    /// <summary>
    /// Режимы обновления
    /// </summary>
    public enum UpdateMode
    {
        /// <summary>
        /// Из панели управления
        /// </summary>
        Manually,
        /// <summary>
        /// Из авто-проверки обновлений
        /// </summary>
        AutoCheck
    }
}
