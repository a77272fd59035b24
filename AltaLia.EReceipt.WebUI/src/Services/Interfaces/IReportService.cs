/*
 * Contract for X, Z and periodic reports. A Z report is fetched by shift id and an X report by
 * user. Each kind can be rendered as text or JPG with the caller's token.
 */
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.SalesReport;
using AltaLia.Prro.Documents.Interfaces;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса отчётов
    /// </summary>
    public interface IReportService
    {
        Task<IRegistrarEntry> GetZReport(int shiftId);
        /// <summary>
        /// ReportsBase passes null for the signed-in cashier's own shift, and a user's id only when
        /// that user's shift is open.
        /// </summary>
        Task<IRegistrarEntry> GetXReport(Guid? userId);
        Task<string> GetTxtZReport(GetReceiptVisualizationModel getTxtZReportModel, TokenModel token);
        Task<byte[]> GetJpgZReport(GetReceiptVisualizationModel getReceiptVisualizationModel, TokenModel token);
        Task<string> GetTxtXReport(GetTxtXReportModel getTxtXReportModel, TokenModel token);
        Task<byte[]> GetJpgXReport(GetJpgXReportModel getJpgXReportModel, TokenModel token);
        Task<byte[]> GetJpgPeriodicReport(GetFormattedPeriodicReportModel getJpgPeriodicReportModel, TokenModel token);
        Task<string> GetTxtPeriodicReport(GetFormattedPeriodicReportModel getPeriodicReportModel, TokenModel token);
    }
}
