/*
 * Contract for the updater: its status, available updates, the current version and starting an
 * update. Only IsUpdaterStarted is synchronous.
 */
namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса обновлений
    /// </summary>
    public interface IUpdaterService
    {
        Task<bool> GetStatus();
        Task<bool> CheckUpdateAvailable();
        Task<string> GetCurrentVersion();
        bool IsUpdaterStarted();
        Task StartUpdate();
    }
}
