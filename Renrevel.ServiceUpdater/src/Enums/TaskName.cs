namespace Renrevel.ServiceUpdater.Enums
{
    /// <summary>
    /// Имя задачи из раболты
    /// </summary>
    public enum TaskName
    {
        /// <summary>
        /// Обновление - Скачивание обновлений
        /// </summary>
        DownloadingUpdates,
        /// <summary>
        /// Обновление - Создание резервной копии
        /// </summary>
        CreatingBackUp,
        /// <summary>
        /// Обновление - Разархивировать и проверить обновление
        /// </summary>
        UnzipCheckUpdate,
        /// <summary>
        /// Обновление - Отключение служб и нода
        /// </summary>
        DisablingServices,
        /// <summary>
        /// Обновление - Остановка необходимых процессов
        /// </summary>
        StopProcesses,
        /// <summary>
        /// Обновление - Копирование файлов и сервисов
        /// </summary>
        CopyingFiles,
        /// <summary>
        /// Обновление - Включение служб
        /// </summary>
        EnablingServices,
        /// <summary>
        /// Восстановление - Восстановление из резервной копии
        /// </summary>
        RestoreBackUp

    }
}
