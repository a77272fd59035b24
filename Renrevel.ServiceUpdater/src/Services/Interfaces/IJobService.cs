using Renrevel.ServiceUpdater.Entities;
using Renrevel.ServiceUpdater.Enums;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Renrevel.ServiceUpdater.Services.Interfaces
{
    /// <summary>
    /// A job is created with its task list, run under a cancellation token, and then has its
    /// outcome recorded by UpdateJob. CheckUnfinishedLastJob returns a flag together with the job
    /// that was interrupted, which ContinueJob can resume. Note that ContinueJob takes no
    /// cancellation token.
    /// </summary>
    public interface IJobService
    {
        /// <summary>
        /// Проверить наличие не проставленных в предыдущий раз рабол
        /// </summary>
        /// <returns>Результат и модель откуда он прервался</returns>
        Task<(bool isNew, JobModel jobModel)> CheckUnfinishedLastJob();

        /// <summary>
        /// Создать работу
        /// </summary>
        /// <param name="model">Модель в которой записаны данные для обновления</param>
        /// <returns>Результат операции</returns>
        Task<bool> CreateJob(JobModel model, List<TaskName> listTasks);

        /// <summary>
        /// Обновить результат работы
        /// </summary>
        /// <param name="model">Созданная модель</param>
        /// <param name="success">Успешно-ли завершилась сборка</param>
        /// <returns>Успешно-ли завершилось создание модели</returns>
        Task<bool> UpdateJob(JobModel model, bool success);

        /// <summary>
        /// Запуск Работы
        /// </summary>
        /// <param name="model">Созданная модель</param>
        /// <param name="listTasks">Список задач</param>
        /// <param name="token">Токен отмены</param>
        /// <returns>Успешно-ли завершилось запуск</returns>
        Task<bool> RunJob(JobModel model, List<TaskName> listTasks, CancellationToken token);

        /// <summary>
        /// Запустить рабол кторая недоделанна с прошлого раза
        /// </summary>
        /// <param name="model">Породолжать выполнение прерванной работы</param>
        /// <returns>Успешно-ли завершилось запуск</returns>
        Task<bool> ContinueJob(JobModel model);

        /// <summary>
        /// Получить последнюю работу
        /// </summary>
        /// <returns>Последние работа</returns>
        Task<JobModel> GetLastJob();
    }
}
