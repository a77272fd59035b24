/*
 * Contract for system tasks: the hardware id, a company's license status, updating or uploading
 * the license, and moving the database from SQLite to MS SQL, with a check whether that move is
 * needed.
 */
using AltaLia.EReceipt.SharedModels.LicenseRequestModels.Enums;
using AltaLia.EReceipt.SharedModels.System;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс системного сервиса (лицензия, идентификатор оборудования, перенос базы)
    /// </summary>
    public interface ISystemService
    {
        Task<string> GetHardwareId();
        Task<LicenceStatusModel> GetLicenseStatus(Guid companyId);
        Task<LicenseStatusType> UpdateLicense();
        Task<bool> UploadLicense(LicenseForm license);
        Task MoveFromSqLiteToMsSql();
        Task<bool> IsNeedMoveFromSqLiteToMsSql();
    }
}
