/*
 * Front for ReceiptHttpService that sends only the AccessToken of a TokenModel. Most methods read
 * that TokenModel from protected local storage, while GetTxt and GetJpg take it from their caller.
 * Company scope comes from AppState.SelectedCompany wherever a request model is built or filled
 * here. Each request runs in a try block that swallows any exception, including the
 * NullReferenceException raised when no token is stored. It then returns a fallback: an empty
 * result for the filter and search lists and null for everything else. Only GetAllByFilter logs
 * the error.
 */
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.Receipt.Filters;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services;
public class ReceiptService : IReceiptService
{
    private readonly ReceiptHttpService _receiptHttpService;
    private readonly ProtectedLocalStorage _localStorageService;
    private readonly ILogger<ReceiptService> _logger;

    public ReceiptService(ReceiptHttpService receiptHttpService, ProtectedLocalStorage localStorageService, ILogger<ReceiptService> logger)
    {
        _receiptHttpService = receiptHttpService;
        _localStorageService = localStorageService;
        _logger = logger;
    }

    public async Task<InternalFilterReceiptsResultModel> GetAllByFilter(FilterReceiptsModel receiptFilterModel)
    {
        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            // If nothing is stored, token is null and token.AccessToken throws. The catch below
            // logs the message and hands back an empty model rather than null.
            return await _receiptHttpService.GetAllByFilter(receiptFilterModel, token.AccessToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            return new InternalFilterReceiptsResultModel();
        }
    }
    public async Task<string> GetJpgByFilter(FilterReceiptsModel receiptFilterModel)
    {
        // Returns before storage is touched, so a filter without a company yields null without any
        // request.
        if (receiptFilterModel.CompanyId == null) return null;

        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;

            return await _receiptHttpService.GetJpgByFilter(receiptFilterModel, token.AccessToken);
        }
        catch (Exception ex)
        {
            return null;
        }
    }
    public async Task<byte[]> DownloadFile(string path)
    {
        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            return await _receiptHttpService.DownloadFile(path, token.AccessToken);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async Task<ProgressStatusModel> GetProgress()
    {
        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            return await _receiptHttpService.GetProgress(token.AccessToken);
        }
        catch (Exception ex)
        {
            return null;
        }
    }
    public async Task<ReceiptExtended> GetReceipt(GetReceiptModel getReceiptModel)
    {
        // Fills a missing company with the selected one, which changes the caller's model. This
        // runs before the try, so an exception from this lookup reaches the caller instead of
        // becoming null.
        if (!getReceiptModel.CompanyId.HasValue)
            getReceiptModel.CompanyId = AppState.SelectedCompany.Id;

        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;

            return await _receiptHttpService.GetReceipt(getReceiptModel, token.AccessToken);
        }
        catch (Exception ex)
        {
            return null;
        }
    }
    public async Task<List<InternalFilterReceiptItem>> SearchReceipts(string searchText)
    {
        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            // The search text is sent as OrderTaxNum for the selected company. For example, "123"
            // gives { CompanyId = selected id, OrderTaxNum = "123" }.
            var model = new SearchReceiptModel
            {
                CompanyId = AppState.SelectedCompany.Id,
                OrderTaxNum = searchText
            };

            var response = await _receiptHttpService.SearchReceipts(model, token.AccessToken);

            return response;
        }
        catch (Exception ex)
        {
            return new List<InternalFilterReceiptItem>();
        }
    }

    /// <summary>
    /// The token comes from the caller rather than from storage. A null token makes
    /// token.AccessToken throw, which the catch turns into null.
    /// </summary>
    public async Task<string> GetTxt(GetReceiptModel getReceiptModel, PaperWidth paperWidth, TokenModel token)
    {
        try
        {
            // CompanyId is always the selected company; any CompanyId already on getReceiptModel
            // is not used, and only the two fiscal numbers are copied.
            var getTxtReceiptModel = new GetVisualReceiptModel
            {
                PRROFiscalNumber = getReceiptModel.PrroFiscalNumber,
                ReceiptFiscalNumber = getReceiptModel.ReceiptFiscalNumber,
                PaperWidth = paperWidth,
                CompanyId = AppState.SelectedCompany.Id
            };

            return await _receiptHttpService.GetTxt(getTxtReceiptModel, token.AccessToken);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async Task<byte[]> GetJpg(GetReceiptModel getReceiptModel, PaperWidth paperWidth, TokenModel token)
    {
        try
        {
            // Built the same way as in GetTxt; only the endpoint and the byte[] result differ.
            var getJpgReceiptModel = new GetVisualReceiptModel
            {
                PRROFiscalNumber = getReceiptModel.PrroFiscalNumber,
                ReceiptFiscalNumber = getReceiptModel.ReceiptFiscalNumber,
                PaperWidth = paperWidth,
                CompanyId = AppState.SelectedCompany.Id
            };

            return await _receiptHttpService.GetJpg(getJpgReceiptModel, token.AccessToken);
        }
        catch (Exception ex)
        {
            return null;
        }
    }
}
