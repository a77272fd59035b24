using AltaLia.EReceipt.SharedModels.PRRO;
using AltaLia.Prro.Core.Models;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса ПРРО (восстановление чеков с сервера)
    /// </summary>
    public interface IPRROService
    {
        Task<bool> RestoreReceipts(RestoreReceipts restoreReceiptModel);
        Task<ProgressStatusModel> GetRestoreStatus();
    }
}
