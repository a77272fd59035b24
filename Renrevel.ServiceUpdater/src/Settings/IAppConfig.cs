using System.Collections.Generic;

namespace Renrevel.ServiceUpdater.Settings
{
    /// <summary>
    /// Settings for the update tasks: the working project path, the backup and download locations,
    /// and the services, projects, processes and service folders the steps act on.
    /// </summary>
    public interface IAppConfig
    {
        /// <summary>
        /// Путь к рабочему окружению
        /// </summary>
        string ProjectPath { get; set; }

        /// <summary>
        /// Путь где хранится резервная копия файлов
        /// </summary>
        string BackUpPath { get; set; }

        /// <summary>
        /// Папка где храняться обновления
        /// </summary>
        string DownloadFolder { get; set; }

        /// <summary>
        /// Названия сервисов
        /// </summary>
        List<string> ServicesNames { get; set; }

        /// <summary>
        /// Названия проектов
        /// </summary>
        List<string> ProjectNames { get; set; }

        /// <summary>
        /// Названия процессов
        /// </summary>
        List<string> ProcessesNames { get; set; }

        /// <summary>
        /// Пути папок сервисов
        /// </summary>
        List<string> ServicesFolderNames { get; set; }
    }
}
