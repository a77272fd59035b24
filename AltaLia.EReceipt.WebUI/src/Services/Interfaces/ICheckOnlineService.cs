namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс проверки связи с фискальным сервером
    /// </summary>
    public interface ICheckOnlineService
    {
        Task<bool> IsOffline();
    }
}
