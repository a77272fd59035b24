namespace Renrevel.ServiceUpdater.Enums
{
    /// <summary>
    /// Статусы задач
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// При неудачном завершении обновления/восстановления
        /// </summary>
        Fail,
        /// <summary>
        /// Новая
        /// </summary>
        New,
        /// <summary>
        /// В процессе
        /// </summary>
        InProgress,
        /// <summary>
        /// Прервана
        /// </summary>
        Interrupted,
        /// <summary>
        /// Успешная
        /// </summary>
        Success,
    }
}
