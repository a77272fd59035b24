/*
 * Passes licence, hardware-id and database-migration calls straight to SystemHttpService. It reads
 * no token and catches no exceptions, so failures reach the caller.
 */
using AltaLia.EReceipt.SharedModels.LicenseRequestModels.Enums;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using System;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services;

public class SystemService : ISystemService
{
    private readonly SystemHttpService _systemHttpService;

    public SystemService(SystemHttpService systemHttpService)
    {
        _systemHttpService = systemHttpService;
    }
    public async Task<string> GetHardwareId()
    {
        return await _systemHttpService.GetHardwareId();
    }

    public async Task<LicenceStatusModel> GetLicenseStatus(Guid companyId)
    {
        return await _systemHttpService.GetLicenseStatus(companyId);
    }

    public async Task<LicenseStatusType> UpdateLicense()
    {
        // Takes the company from AppState.SelectedCompany, whereas GetLicenseStatus needs the
        // caller to supply the company id.
        return await _systemHttpService.UpdateLicense(AppState.SelectedCompany.Id);
    }

    public async Task<bool> UploadLicense(LicenseForm license)
    {
        return await _systemHttpService.UploadLicense(license);
    }

    public async Task MoveFromSqLiteToMsSql()
    {
        // Nothing is returned, so completion of the awaited call is all the caller gets back.
        // IsNeedMoveFromSqLiteToMsSql is a separate call that returns its own bool from the same
        // service.
        await _systemHttpService.MoveFromSqLiteToMsSql();
    }

    public async Task<bool> IsNeedMoveFromSqLiteToMsSql()
    {
        return await _systemHttpService.IsNeedMoveFromSqLiteToMsSql();
    }
}
