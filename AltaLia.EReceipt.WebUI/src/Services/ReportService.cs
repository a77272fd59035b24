/*
 * Fetches Z, X and periodic reports and their text or JPEG renderings through ReportHttpService,
 * passing only the token's AccessToken. GetZReport and GetXReport read the TokenModel from
 * protected local storage, while the rendering methods use a token supplied by the caller. Every
 * method except GetTxtXReport catches all exceptions and returns null, so null stands for both a
 * missing token and a failed request.
 */
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.SalesReport;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.Prro.Documents;
using AltaLia.Prro.Documents.Interfaces;
using System;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services;

public class ReportService : IReportService
{
    private readonly ReportHttpService _reportHttpService;
    private readonly ProtectedLocalStorage _localStorageService;

    public ReportService(ReportHttpService reportHttpService, ProtectedLocalStorage localStorageService)
    {
        _reportHttpService = reportHttpService;
        _localStorageService = localStorageService;
    }

    public async Task<IRegistrarEntry> GetZReport(int shiftId)
    {
        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            // With no stored token, token is null and this line throws a NullReferenceException,
            // which the catch turns into null.
            return await _reportHttpService.GetZReport(shiftId, token.AccessToken);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async Task<IRegistrarEntry> GetXReport(Guid? userId)
    {
        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            // A null userId is passed through unchanged to the HTTP service.
            return await _reportHttpService.GetXReport(userId, token.AccessToken);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async Task<string> GetTxtZReport(GetReceiptVisualizationModel getTxtZReportModel, TokenModel token)
    {
        try
        {
            // Nothing is read from storage here. The supplied token must already be set, or
            // token.AccessToken throws and the method returns null.
            return await _reportHttpService.GetTxtZReport(getTxtZReportModel, token.AccessToken);
        }
        catch (Exception e)
        {
            return null;
        }
    }

    public async Task<byte[]> GetJpgZReport(GetReceiptVisualizationModel getReceiptVisualizationModel, TokenModel token)
    {
        try
        {
            var result = await _reportHttpService.GetJpgZReport(getReceiptVisualizationModel, token.AccessToken);
            return result;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    public async Task<string> GetTxtXReport(GetTxtXReportModel getTxtXReportModel, TokenModel token)
    {
        // Unlike the sibling methods there is no try block, so a null token or a failed request
        // raises an exception in the caller instead of returning null.
        return await _reportHttpService.GetTxtXReport(getTxtXReportModel, token.AccessToken);
    }

    public async Task<byte[]> GetJpgXReport(GetJpgXReportModel getJpgXReportModel, TokenModel token)
    {
        try
        {
            var result = await _reportHttpService.GetJpgXReport(getJpgXReportModel, token.AccessToken);
            return result;
        }
        catch (Exception e)
        {
            return null;
        }
    }
    /// <summary>
    /// Same pattern as GetJpgXReport, with a periodic-report model in place of the X-report one.
    /// </summary>
    public async Task<byte[]> GetJpgPeriodicReport(GetFormattedPeriodicReportModel getJpgPeriodicReportModel, TokenModel token)
    {
        try
        {
            var result = await _reportHttpService.GetJpgPeriodicReport(getJpgPeriodicReportModel, token.AccessToken);
            return result;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    public async Task<string> GetTxtPeriodicReport(GetFormattedPeriodicReportModel getPeriodicReportModel, TokenModel token)
    {
        try
        {
            var result = await _reportHttpService.GetTxtPeriodicReport(getPeriodicReportModel, token.AccessToken);
            return result;
        }
        catch (Exception ex)
        {
            return null;
        }
    }
}
