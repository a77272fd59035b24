/*
 * Contract for the registers, each keyed by a long fiscal number. ReportsBase lists them with
 * GetAll and parses the chosen option as that number.
 */
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса касс
    /// </summary>
    public interface ICheckOutService
    {
        Task<List<CheckoutViewModel>> GetAll();
        Task<CheckOutStatusModel?> ChangeCheckOutStatus(long fiscalNumber, bool isActive);
        Task<bool> SwitchOfflineMode(SwitchOfflineModeModel switchOfflineMode);
        Task<bool> SwitchTestingMode(SwitchOfflineModeModel switchOfflineMode);
    }
}
