using Renrevel.ServiceUpdater.Entities;
using System.Threading.Tasks;

namespace Renrevel.ServiceUpdater.Services.Interfaces
{
    /// <summary>
    /// Менеджер компонентов обновления
    /// </summary>
    public interface IUpdateManager
    {
        /// <summary>
        /// Выполняется ли сейчас обновление
        /// </summary>
        bool InProcess { get; set; }

        /// <summary>
        /// Контроль за компонентами обноления
        /// </summary>
        Task ManageUpdates();

        /// <summary>
        /// Обновление конечных сервисов
        /// </summary>
        /// <param name="newModel">Модель обновления</param>        
        Task<bool> Update(JobModel newModel);

        /// <summary>
        /// Обновление конечных сервисов без скачивания
        /// </summary>
        /// <param name="jobModel">Модель обновления</param>        
        Task<bool> UpdateWithoutDownload(JobModel jobModel);

        /// <summary>
        /// Восстновление конечных сервисов
        /// </summary>
        /// <param name="newModel">Модель обновления</param>        
        Task<bool> Restore(JobModel newModel);

        /// <summary>
        /// Отменить обновление
        /// </summary>     
        Task<bool> CancelUpdate();        

        /// <summary>
        /// Получить последнюю версию обновления
        /// </summary>
        /// <returns>Последняя версия</returns>
        Task<string> GetLastVersion();

        /// <summary>
        /// Получить текущую версию обновления
        /// </summary>
        /// <returns>Активная версия</returns>
        Task<string> GetCurrentVersion();
    }
}
