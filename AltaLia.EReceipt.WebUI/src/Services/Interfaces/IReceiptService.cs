/*
 * Contract for reading receipts: a filtered list or a text search, one receipt by GetReceiptModel,
 * and its rendering as text or JPG for a chosen paper width. The single-receipt renderings take
 * the caller's TokenModel. GetProgress returns the same ProgressStatusModel type that the restore
 * status uses.
 */
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.Receipt.Filters;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса чеков
    /// </summary>
    public interface IReceiptService
    {
        Task<InternalFilterReceiptsResultModel> GetAllByFilter(FilterReceiptsModel receiptFilterModel);
        Task<string> GetJpgByFilter(FilterReceiptsModel receiptFilterModel);
        Task<byte[]> DownloadFile(string path);
        Task<ProgressStatusModel> GetProgress();
        Task<ReceiptExtended> GetReceipt(GetReceiptModel getReceiptModel);
        Task<List<InternalFilterReceiptItem>> SearchReceipts(string searchText);
        Task<string> GetTxt(GetReceiptModel getReceiptModel, PaperWidth paperWidth, TokenModel token);
        Task<byte[]> GetJpg(GetReceiptModel getReceiptModel, PaperWidth paperWidth, TokenModel token);
    }
}
