/*
 * Forwards support operations on receipts, offline sessions, shifts and stored PRRO state to
 * SupportHttpService. Each time it loads the TokenModel from protected local storage and passes on
 * its AccessToken. No method catches exceptions, so storage and HTTP failures reach the caller.
 * When no token is stored, most methods send a null access token through the null-conditional
 * operator, but ChangeDocumentsTimestamp dereferences the token directly and throws instead.
 * Company scope comes from AppState.SelectedCompany, written either into the caller's model or
 * into a request model built here.
 */
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using AltaLia.EReceipt.SharedModels.FilteringModels;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Dto;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Shift;
using AltaLia.Prro.Documents.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services
{
    public class SupportService
    {
        private readonly ProtectedLocalStorage _localStorageService;
        private readonly SupportHttpService _supportHttpService;

        public SupportService(ProtectedLocalStorage localStorageService, SupportHttpService supportHttpService)
        {
            _localStorageService = localStorageService;
            _supportHttpService = supportHttpService;
        }

        public async Task<List<SupportReceiptModel>> GetAllReceiptsByFilter(SupportFilterModel filterModel)
        {
            // Overwrites the caller's CompanyId before the request, so the filter always targets
            // the selected company. The same happens in GetReceiptsCountByFilter, CreateReceipt
            // and Delete.
            filterModel.CompanyId = AppState.SelectedCompany.Id;
            // The type is written in full because SharedModels.Identity is not imported in this
            // file. GetAsync leaves Value null when the key is missing.
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;

            // token?.AccessToken yields null instead of throwing when nothing is stored, leaving
            // the HTTP service to receive a null token.
            return await _supportHttpService.GetAllReceiptsByFilter(token?.AccessToken, filterModel);
        }

        public async Task<int?> GetReceiptsCountByFilter(SupportFilterModel filterModel)
        { 
            filterModel.CompanyId = AppState.SelectedCompany.Id;
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;

            return await _supportHttpService.GetReceiptsCountByFilter(token?.AccessToken, filterModel);
        }

        public async Task<bool> UpdateReceipt(IRegistrarEntry receipt)
        {
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;
            // The entry is sent wrapped in UpdateReceipt, which pairs it with the selected
            // company's id; the entry object itself is not changed here.
            var updateReceipt = new UpdateReceipt()
            {
                CompanyId = AppState.SelectedCompany.Id,
                RegistrarEntry = receipt
            };

            return await _supportHttpService.Update(updateReceipt, token?.AccessToken);
        }

        public async Task<bool> CreateReceipt(CreateSupportReceiptModel model)
        {
            model.CompanyId = AppState.SelectedCompany.Id;
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;

            return await _supportHttpService.Create(model, token?.AccessToken);
        }

        public async Task<List<SupportReceiptModel>> SearchReceipts(string searchText)
        {
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;
            // Same request shape as ReceiptService.SearchReceipts, with the search text going into
            // OrderTaxNum for the selected company. Here, though, the result is a list of
            // SupportReceiptModel and errors are not caught.
            var model = new SearchReceiptModel
            {
                CompanyId = AppState.SelectedCompany.Id,
                OrderTaxNum = searchText
            };

            var response = await _supportHttpService.SearchReceipts(model, token?.AccessToken);

            return response;
        }

        public async Task<bool> UpdateAllReceiptNumber(UpdateReceiptNumber updateAllReceiptNumber)
        {
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;

            // The model is passed as given; no CompanyId is set here, unlike most other methods.
            return await _supportHttpService.UpdateOfflineReceiptsNumber(updateAllReceiptNumber, token?.AccessToken);
        }

        public async Task<bool> Delete(GetSupportReceipt receipt)
        {
            receipt.CompanyId = AppState.SelectedCompany.Id;
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;

            return await _supportHttpService.Delete(receipt, token?.AccessToken);
        }

        public async Task<List<OfflineSession>> GetAllOfflineSessions(long fiscalNumberPrro)
        {
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;
            // OnlyNotUploaded = false asks for every offline session of the PRRO.
            // GetNotUploadedOfflineSessions sends the same request with true.
            var model = new GetOfflineSessionsModel()
            {
                FiscalNumber = fiscalNumberPrro,
                CompanyId = AppState.SelectedCompany.Id,
                OnlyNotUploaded = false
            };

            return await _supportHttpService.GetOfflineSessions(model, token?.AccessToken);
        }

        public async Task<List<OfflineSession>> GetNotUploadedOfflineSessions(long fiscalNumberPrro)
        {
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;
            var model = new GetOfflineSessionsModel()
            {
                FiscalNumber = fiscalNumberPrro,
                CompanyId = AppState.SelectedCompany.Id,
                OnlyNotUploaded = true
            };

            return await _supportHttpService.GetOfflineSessions(model, token?.AccessToken);
        }

        public async Task<List<ShiftEntity>> GetAllShifts(long? fiscalNumPrro)
        {
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;
            // FiscalNumber may be null and is passed on as is.
            var model = new GetShiftsModel()
            {
                CompanyId = AppState.SelectedCompany.Id,
                FiscalNumber = fiscalNumPrro
            };

            return await _supportHttpService.GetAllShifts(token?.AccessToken, model);
        }

        public async Task<bool> ChangeDocumentsTimestamp(ChangeDocumentsTimestampModel model)
        {
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;

            // Here token.AccessToken is read without the null-conditional operator, so a missing
            // token throws a NullReferenceException before any request is made.
            return await _supportHttpService.ChangeDocumentsTimestamp(token.AccessToken, model);

        }

        public async Task<PrroStateEntity> GetPrroStateFromStorage(long fiscalNumberPrro)
        {
            var result = await _localStorageService.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            var token = result.Value;

            // The request pairs the selected company with the given PRRO fiscal number.
            return await _supportHttpService.GetPrroStateFromStorage(token?.AccessToken, new GetPrroState()
            {
                CompanyId = AppState.SelectedCompany.Id,
                FiscalNumberPrro = fiscalNumberPrro,
            });
        }
    }
}
