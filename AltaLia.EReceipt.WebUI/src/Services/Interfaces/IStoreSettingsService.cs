/*
 * Contract for the store settings: Get reads them, and CreateOrUpdate saves them and returns a
 * StoreSettingsModel.
 */
using AltaLia.EReceipt.SharedModels.StoreSettings;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса настроек магазина
    /// </summary>
    public interface IStoreSettingsService
    {
        Task<StoreSettingsModel> CreateOrUpdate(StoreSettingsModel storeSettings);
        Task<StoreSettingsModel> Get();
    }
}
