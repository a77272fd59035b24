/*
 * Opens and closes the fiscal register shift for the company in the request token, through two GET
 * endpoints. Open first refreshes application settings from the updater service. It then checks
 * the company id, the company record and the checkout license, refuses a shift that is already
 * open, opens one through Registrar and records which user opened it. Close refuses a shift that
 * is already closed. It closes at once when the register was deleted with an open shift or holds
 * no cash; otherwise it withdraws all the cash first, but only when store settings allow automatic
 * cash-out. Registrar, CompanyId and GetUserId come from BaseController.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Services.HttpService;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.EReceipt.WebApi.Utils;
using AltaLia.EReceipt.WebApi.Actions;

namespace AltaLia.EReceipt.WebApi.Controllers
{
    /// <summary>
    /// The class-level guards apply to every action: CashierAuthorize and the token filter with
    /// ValidateToken and HasInstance. Each action repeats the filter and adds the Bearer scheme.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [CashierAuthorize]
    [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
    public class ShiftController : BaseController
    {
        private readonly ShiftExtraService _shiftExtraService;
        private readonly UserManager<AppIdentityUser> _userManager;
        private readonly StoreSettingsStorage _storeSettings;
        private readonly LicenseService _licenseService;
        private readonly CheckoutService _checkoutService;
        private readonly UpdaterHttpService _updaterHttpService;
        private readonly ILogger<ShiftController> _logger;
        private readonly CompaniesService _companiesService;
        /// <summary>
        /// jwtTokenService and fiscalServiceFactory go to BaseController; every other dependency is
        /// kept in this controller's own readonly fields.
        /// </summary>
        public ShiftController(
            JwtTokenService jwtTokenService,
            FiscalServiceFactory fiscalServiceFactory,
            ShiftExtraService shiftExtraService,
            UserManager<AppIdentityUser> userManager,
            StoreSettingsStorage storeSettings,
            LicenseService licenseService,
            CheckoutService checkoutService,
            UpdaterHttpService updaterHttpService,
            ILogger<ShiftController> logger,
            CompaniesService companiesService) : base(jwtTokenService, fiscalServiceFactory)
        {
            _updaterHttpService = updaterHttpService;
            _storeSettings = storeSettings;
            _shiftExtraService = shiftExtraService;
            _userManager = userManager;
            _licenseService = licenseService;
            _checkoutService = checkoutService;
            _logger = logger;
            _companiesService = companiesService;
        }

        [HttpGet("Open")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
        [Authorize(AuthenticationSchemes = "Bearer")]
        public async Task<IActionResult> Open()
        {
            _logger.LogDebug("Request: Open");

            // This runs before any check and does not throw, because ChangeAppSettings logs and
            // swallows its errors, so a failed settings fetch does not block opening.
            await ChangeAppSettings();

            var fiscalNumber = Registrar.CurrentRegistrarInfo.FiscalNumber;
            // CompanyId is a string; a value that is not a GUID gets 400 before any company lookup
            // or license call.
            if (!Guid.TryParse(CompanyId, out var companyId)) 
                return BadRequest("Невірний ідентифікатор компанії");

            var company = await _companiesService.GetCompanyById(companyId);
            if (company == null) 
                return BadRequest("Компанію не знайдено");

            // The license is checked by the registrar's fiscal number together with the company's
            // EDRPOU, so the company must be loaded first.
            var isActiveCheckout = await _licenseService.IsActiveCheckoutInCurrentDevice(fiscalNumber, company.EDRPOU);

            if (!isActiveCheckout)
            {
                // An inactive license also marks the checkout inactive locally, before the 400
                // under the key CheckoutNotActive is returned.
                await _checkoutService.SetUnActiveInLocalDevice(fiscalNumber, CompanyId);
                ModelState.AddModelError("CheckoutNotActive", $"Касове місце {fiscalNumber} не активовано");
                return BadRequest(ModelState);
            }

            var state = Registrar.GetCurrentState();

            // An already opened shift is refused with 400 under ShiftAlreadyOpened, and the
            // response carries the current shift id.
            if (state.CurrentShiftState == Prro.Dto.Enums.ShiftState.Opened)
            {
                ModelState.AddModelError("ShiftAlreadyOpened", $"Зміну наразі відкрито. ID = {Registrar.CurrentShift.ShiftId}");
                return BadRequest(ModelState);
            }

            // openedShiftId is what the client receives, while the opening user below is stored
            // under Registrar.CurrentShift.ShiftId, read after this call.
            var openedShiftId = await Registrar.OpenShift();

            // The user id comes from the request through GetUserId; the cast to IdentityUser<Guid>
            // exposes the Guid Id that SetOpenUserIdForShift takes.
            var user = await _userManager.FindByIdAsync(GetUserId(Request));
            
            await _shiftExtraService.SetOpenUserIdForShift(Registrar.CurrentShift.ShiftId, ((IdentityUser<Guid>)user).Id, CompanyId);

            return Ok(openedShiftId);
        }

        [HttpGet("Close")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
        [Authorize(AuthenticationSchemes = "Bearer")]
        public async Task<IActionResult> Close()
        {
            _logger.LogDebug("Request: Close");

            var state = Registrar.GetCurrentState();

            if (state.CurrentShiftState == Prro.Dto.Enums.ShiftState.Closed)
            {
                ModelState.AddModelError("ShiftAlreadyClosed", $"Зміну наразі закрито. ID = {Registrar.CurrentShift.ShiftId}");
                return BadRequest(ModelState);
            }

            // A register deleted while its shift was open is closed without reading cash or store
            // settings.
            if (Registrar.CurrentRegistrarInfo.IsPrroWasDeletedWithOpenedShift)
                return await CloseShift();

            var cashCurrentValue = await Registrar.GetCashCurrentValue();

            // Zero or negative cash needs no withdrawal: cash 0 goes straight to CloseShift, while
            // cash 150.50 continues to the store settings check.
            if (cashCurrentValue <= 0)
                return await CloseShift();
            
            var storeSettings = await _storeSettings.Get(CompanyId);

            // Missing settings throw rather than returning a model-state error.
            if (storeSettings == null)
                throw new Exception("Налаштувань не знайдено");
            
            //Виїмка коштів, якщо дозволено автоматичну виїмку
            if (!storeSettings.IsAutoCashOutEnabled)
            {
                // With auto cash-out off, the shift stays open and the 400 under CashInSafeExist
                // reports the current cash amount.
                ModelState.AddModelError("CashInSafeExist",
                                         $"Сума готівки в касі {cashCurrentValue}. Для закриття зміни потрібно вилучити готівку або увімкнути автоматичне вилучення готівки");
                return BadRequest(ModelState);
            }

            // The whole current amount is withdrawn, e.g. all 150.50, before closing. A blank
            // fiscal number on the returned document counts as failure and throws, which leaves
            // the shift open.
            var fiscalNumber = await Registrar.CashOut(cashCurrentValue, null);
            if (string.IsNullOrWhiteSpace(fiscalNumber)) throw new Exception("Помилка під час автоматичного вилучення готівки спробуйте знову");
            return await CloseShift();
        }

        /// <summary>
        /// This is the shared close path for all three Close branches; it returns the closed shift
        /// id with 200.
        /// </summary>
        private async Task<IActionResult> CloseShift()
        {
            var closedShiftId = await Registrar.CloseShift();
            return Ok(closedShiftId);
        }

        /// <summary>
        /// Pulls a JSON object of settings from the updater service and merges its top-level keys
        /// into the app settings through AppSettingsUtils. An empty or whitespace response changes
        /// nothing, and any exception, HTTP or other, is only logged with its message.
        /// </summary>
        private async Task ChangeAppSettings()
        {
            try
            {
                var jsonSettings = await _updaterHttpService.GetPrroSettings();
                if (!string.IsNullOrWhiteSpace(jsonSettings))
                {
                    // Only the top level becomes a dictionary; nested JSON objects stay as
                    // Newtonsoft JObject values and are passed on as they are.
                    var keyValuePairs = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonSettings);
                    AppSettingsUtils.AddOrUpdateAppSetting(keyValuePairs);
                }
            }
            catch (HttpRequestException exceptHttp)
            {
                // HTTP failures get their own log text so they can be told apart from
                // deserialization or settings-write errors.
                _logger.LogError("Get appSettings from http server error: " + exceptHttp.Message);
            }
            catch (Exception e)
            {
                _logger.LogError("Change appSettings error: " + e.Message);
            }
        }
    }
}
