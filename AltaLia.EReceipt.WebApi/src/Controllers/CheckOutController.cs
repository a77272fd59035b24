/*
 * Exposes HTTP endpoints for cash register (PRRO) checkouts: activating one checkout or all of a
 * company's checkouts, listing them by company or by a cashier's key, and switching offline or
 * testing mode. The endpoints delegate to CheckoutService for lookups and status changes. The mode
 * switches first ask FiscalServiceFactory for a live registrar for the fiscal number. When there
 * is one, the registrar changes its own state. When there is none, the stored PRRO record is
 * loaded, its flag is changed and it is saved through IPrroStorage, which must be scoped to the
 * company first.
 */
using System.Threading.Tasks;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.Prro.Dto.Enums;

namespace AltaLia.EReceipt.WebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CheckOutController : BaseController
    {
        /// <summary>
        /// Service used to read checkouts and to change their active status.
        /// </summary>
        private readonly CheckoutService _checkOutService;

        private readonly CompaniesService _companyService;

        /// <summary>
        /// Used only to look up a cashier account by user name.
        /// </summary>
        private readonly UserManager<AppIdentityUser> _userManager;

        /// <summary>
        /// Storage for PRRO records; each save below calls SetCompanyId first so the write lands
        /// under the right company.
        /// </summary>
        private readonly IPrroStorage _prroStorage;

        public CheckOutController(JwtTokenService jwtTokenService, IPrroStorage prroStorage,
            CheckoutService checkOutService, CompaniesService companyService,
            FiscalServiceFactory fiscalServiceFactory, UserManager<AppIdentityUser> userManager)
            : base(jwtTokenService, fiscalServiceFactory)
        {
            _checkOutService = checkOutService;
            _companyService = companyService;
            _userManager = userManager;
            _prroStorage = prroStorage;
        }

        [HttpPost("ChangeCheckOutStatus")] // api/checkout/changecheckoutstatus
        [ManagerAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> ChangeCheckOutStatus([FromBody] ChangeCheckOutStatus changeCheckOutStatus)
        {
            // The company is looked up so that both its Id and its EDRPOU can be passed on;
            // Guid.Parse throws if CompanyId does not format as a GUID.
            var company = await _companyService.GetCompanyById(System.Guid.Parse(changeCheckOutStatus.CompanyId.ToString()));
            var res = await _checkOutService.ChangeCheckOutStatus(changeCheckOutStatus.FiscalNumber, changeCheckOutStatus.IsActive, company.Id.ToString(),company.EDRPOU);
            // A null result from the service counts as a failed update and becomes a 400 with a
            // model error.
            if (res != null) return Ok(res);
            else
            {
                ModelState.AddModelError("ErrorChangeCheckOutStatus", "Помилка під час оновлення статусу ліцензії спробуйте пізніше");
                return BadRequest(ModelState);
            }
        }

        [HttpPost("SetInactiveAll")] // api/checkout/setinactiveall
        [ManagerAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> SetInactiveAll([FromBody] string companyId)
        {
            // A null body falls back to the inherited CompanyId, so a manager can deactivate every
            // checkout of their own company without naming it.
            var company = await _companyService.GetCompanyById(System.Guid.Parse(companyId ?? CompanyId));

            var res = await _checkOutService.SetInactiveAll(company.Id.ToString(), company.EDRPOU);
            // The service returns a bool here, so success gives 204 with no body.
            if (res) return NoContent();
            else
            {
                ModelState.AddModelError("CheckoutUpdateFailure", "Касові місця не оновлені");
                return BadRequest(ModelState);
            }
        }

        [HttpGet("GetAll/{companyId}")] // api/checkout/GetAll
        public async Task<IActionResult> GetAll(string companyId = null)
        {
            // A 400 is returned only when neither the route value nor the inherited CompanyId is
            // available; otherwise the route value wins.
            if (companyId == null && CompanyId == null)
            {
                ModelState.AddModelError("InvalidCompanyId", "некоректний ідентифікатор компанії");
                return BadRequest(ModelState);
            }
            var res = await _checkOutService.GetAll(companyId ?? CompanyId);
            return Ok(res);
        }

        [HttpPost("GetAllByCashierName")] // api/checkout/GetAllByCashierName
        public async Task<IActionResult> GetAllByCashierName([FromBody] string name)
        {
            // Three checks run in order and each stops with its own 400 key: the user must exist,
            // must be a cashier, and must have a private key serial number bound to them.
            var user = await _userManager.FindByNameAsync(name);
            if (user == null)
            {
                ModelState.AddModelError("UserNotFound", $"Користувача з іменем {name} не знайдено");
                return BadRequest(ModelState);
            }

            if (!user.IsCashierUser())
            {
                ModelState.AddModelError("UserNotCashier", $"Користувача з іменем {name} не є касиром");
                return BadRequest(ModelState);
            }

            if (string.IsNullOrWhiteSpace(user.PrivateKeySerialNumber))
            {
                ModelState.AddModelError("PrivateKeyNotExist", $"Користувача з іменем {name} не має прив'язаних ключів");
                return BadRequest(ModelState);
            }

            // Checkouts are matched by the cashier's key serial number within the cashier's own
            // company, not the caller's.
            return Ok(await _checkOutService.GetByPrivateKeySerialNumber(user.PrivateKeySerialNumber, user.CompanyId.ToString()));
        }

        [HttpPost("SwitchOfflineMode")] // api/checkOut/SwitchOfflineMode
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> SwitchOfflineMode([FromBody] SwitchOfflineModeModel switchOfflineMode)
        {
            // A registrar is returned only for a fiscal number the factory currently holds; null
            // means the PRRO is not loaded and only its stored record can be changed.
            var registrar = FiscalServiceFactory?.Get(switchOfflineMode.FiscalNumber);
            var userInfo = GetUserInfo(Request);
            // A SUPPORT role may change the stored record but is refused when a live registrar
            // exists, because that changes the running PRRO.
            if (registrar != null && userInfo.RoleName == "SUPPORT")
            {
                ModelState.AddModelError("UpdatePrroInfoFail", "Для зміни стану прро потрібен дозвіл касира або адміністратора");
                return BadRequest(ModelState);
            }

            if (registrar == null)
            {
                var prroInfo = await _checkOutService.FindByFiscalNumber(switchOfflineMode.FiscalNumber, switchOfflineMode.CompanyId.ToString());
                // Only the manual offline flag is changed on the stored record before it is saved
                // back.
                prroInfo.IsManualOfflineMode = switchOfflineMode.Enabled;
                _prroStorage.SetCompanyId(switchOfflineMode.CompanyId.ToString());
                var result = await _prroStorage.SaveOrUpdatePrroInfo(prroInfo);
                if (result) return NoContent();

                ModelState.AddModelError("UpdatePrroInfoFail", $"Помилка під час оновлення інформації про стан ПРРО");
                return BadRequest(ModelState);
            }

            // The live registrar applies the offline switch itself; this path always answers 204
            // and does not save to storage here.
            await registrar.SetManualOfflineMode(switchOfflineMode.Enabled);

            return NoContent();
        }

        [HttpPost("SwitchTestingMode")] // api/checkOut/SwitchTestingMode
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> SwitchTestingMode([FromBody] SwitchOfflineModeModel switchOfflineMode)
        {
            var registrar = FiscalServiceFactory?.Get(switchOfflineMode.FiscalNumber);
            var userInfo = GetUserInfo(Request);
            if (registrar != null && userInfo.RoleName == "SUPPORT")
            {
                ModelState.AddModelError("UpdatePrroInfoFail", "Для зміни стану прро потрібен дозвіл касира або адміністратора");
                return BadRequest(ModelState);
            }

            if (registrar == null)
            {
                var prroInfo = await _checkOutService.FindByFiscalNumber(switchOfflineMode.FiscalNumber, switchOfflineMode.CompanyId.ToString());
                prroInfo.IsTestingMode = switchOfflineMode.Enabled;
                _prroStorage.SetCompanyId(switchOfflineMode.CompanyId.ToString());
                var result = await _prroStorage.SaveOrUpdatePrroInfo(prroInfo);
                if (result) return NoContent();

                ModelState.AddModelError("UpdatePrroInfoFail", $"Помилка під час оновлення інформації про стан ПРРО");
                return BadRequest(ModelState);
            }

            // SetTestingMode returns false when the mode cannot be changed; on true, the
            // registrar's current info is saved so storage matches the live state.
            var isPrroModeChanged = registrar.SetTestingMode(switchOfflineMode.Enabled);
            if (isPrroModeChanged)
            {
                _prroStorage.SetCompanyId(switchOfflineMode.CompanyId.ToString());
                await _prroStorage.SaveOrUpdatePrroInfo(registrar.CurrentRegistrarInfo);
                return NoContent();
            }

            // The message depends on shift state. If the shift is open, it says which mode the
            // shift was opened in, taken as the opposite of the requested mode. For example,
            // Enabled = true reports that the shift is open in fiscal mode.
            ModelState.AddModelError("ChangePrroWorkModeError",
                registrar.GetCurrentState().CurrentShiftState != ShiftState.Opened
                    ? $"Неможливо змінити режим роботи прро {registrar.CurrentRegistrarInfo.FiscalNumber}"
                    : $"Неможливо змінити режим роботи прро {registrar.CurrentRegistrarInfo.FiscalNumber}, зміна відкрита в {(switchOfflineMode.Enabled ? "фіскальному" : "тестовому")} режимі");
            return BadRequest(ModelState);
        }
    }
}
