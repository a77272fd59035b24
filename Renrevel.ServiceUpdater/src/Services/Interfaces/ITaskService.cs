using Renrevel.ServiceUpdater.Entities;
using Renrevel.ServiceUpdater.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TaskStatus = Renrevel.ServiceUpdater.Enums.TaskStatus;

namespace Renrevel.ServiceUpdater.Services.Interfaces
{
    /// <summary>
    /// Сервис задач необходимых на обновление/восстановление
    /// </summary>
    public interface ITaskService
    {
        /// <summary>
        /// Хранит на каком задании обновления/восстановления остановлена выполнения и продолжать нужно с него
        /// </summary>
        Action<TaskName, int> OnProgressChange { get; set; }

        /// <summary>
        /// Список всех тасков
        /// </summary>
        List<TaskInfo> ListTask { get; set; }

        /// <summary>
        /// Создать задачу
        /// </summary>
        /// <param name="status">Статус задачи</param>
        /// <param name="name">Имя задачи</param>
        /// <param name="jobId">Id обновления/восстановления</param>
        /// <param name="addInfo">Дополнительная информация</param>
        /// <returns>Созадлась ли задача</returns>
        Task<bool> CreateTask(TaskStatus status, TaskName name, int jobId, string addInfo = "");

        /// <summary>
        /// Обновить задачу
        /// </summary>
        /// <param name="status">Статус задачи</param>
        /// <param name="name">Имя задачи</param>
        /// <param name="jobId">Id обновления/восстановления</param>
        /// <param name="addInfo">Дополнительная информация</param>
        /// <returns>Обновилась ли задача</returns>
        Task<bool> UpdateTask(TaskStatus status, TaskName name, int jobId, string addInfo = "");

        /// <summary>
        /// Получить все таски по айди верхнеуровневой задачи
        /// </summary>
        /// <returns>модель таски</returns>
        Task<IEnumerable<TaskModel>> GetTasksByJobId(int modelId);

        /// <summary>
        /// Получить фейл таску по айди верхнеуровневой задачи
        /// </summary>
        /// <returns>модель таски</returns>
        Task<TaskModel> GetFailedTaskByJobId(int jobId);

        /// <summary>
        /// Получить таску по имени и айди верхнеуровневой задачи
        /// </summary>
        /// <returns>модель таски</returns>
        Task<TaskModel> GetTaskByNameAndJobId(TaskName name, int jobId);

        /// <summary>
        /// Скачивание обновлений
        /// </summary>
        /// <param name="model">Модель обновления</param>
        /// <returns>Успешно-ли скачалось</returns>
        Task<bool> DownloadUpdates(JobModel model);

        /// <summary>
        /// Создание резервной копии
        /// </summary>
        /// <returns>Успешно-ли создалась резевная копия</returns>
        Task<bool> CreateServicesBackup(JobModel model);

        /// <summary>
        /// Разархивировать и проверить обновление
        /// </summary>
        /// <returns>Успешно-ли разархивировалось и содержит ли данные необходимые для обновления</returns>
        Task<bool> UnzipCheckUpdate(JobModel model);

        /// <summary>
        /// Отключение всех сервисов
        /// </summary>
        /// <returns>Успешно-ли отключились сервисы</returns>
        Task<bool> DisableAllServices(JobModel model);

        /// <summary>
        /// Остановка процессов
        /// </summary>
        /// <returns>Успешно-ли отключились процессы</returns>
        Task<bool> StopProcesses(JobModel model);

        /// <summary>
        /// Замена конечных файлов
        /// </summary>
        /// <returns>Успешно-ли обновились</returns>
        Task<bool> ReplaceFiles(JobModel model);

        /// <summary>
        /// Включение всех сервисов
        /// </summary>
        /// <returns>Успешно-ли включились сервисы</returns>
        Task<bool> EnableServices(JobModel model);

        /// <summary>
        /// Восстановление сервисов и проектов
        /// </summary>
        /// <returns>Успешно-ли сервисы восстановились</returns>
        Task<bool> RestorePreviousServices(JobModel model);
    }
}
