/*
 * Serves system-maintenance HTTP endpoints that report and change license state, return the
 * server's hardware id, start or check a move of data from SQLite to SQL Server, and report
 * whether the tax server is offline. Each action hands its work to a service injected through the
 * constructor and turns the result into a status code. The license refresh needs its calls in
 * order: checkouts are made inactive first, and the license is pulled from the server only when
 * that succeeds. The migration runs in the background, so its trigger responds before the move
 * finishes.
 */
using AltaLia.EReceipt.DataAccess;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.EReceipt.Utils;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.Prro.Core;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SystemController : BaseController
    {
        private readonly LicenseValidator _licenseValidator;
        private readonly CheckoutService _checkoutService;
        private readonly LicenseService _licenseService;
        private readonly CompaniesService _companyService;
        private readonly DatabaseEditor _databaseEditor;

        /// <summary>
        /// The JWT token service goes only to the base constructor; the other services are kept in
        /// fields for the actions below.
        /// </summary>
        public SystemController(JwtTokenService jwtTokenService,
                                LicenseValidator licenseValidator,
                                LicenseService licenseService,
                                CheckoutService checkoutService,
                                CompaniesService companyService,
                                DatabaseEditor databaseEditor) : base(jwtTokenService)
        {
            _licenseValidator = licenseValidator;
            _licenseService = licenseService;
            _checkoutService = checkoutService;
            _companyService = companyService;
            _databaseEditor = databaseEditor;
        }

        /// <summary>
        /// Статус лицензии в системе
        /// </summary>
        /// <param name="companyId">Подразделение</param>
        [HttpGet("LicenseStatus/{companyId}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> LicenseStatus(string companyId)
        {
            // An empty or whitespace route value falls back to CompanyId.
            string currentCompanyId = string.IsNullOrWhiteSpace(companyId) ? CompanyId : companyId;

            // A 400 is returned only when neither the route nor the fallback gives an id.
            if (string.IsNullOrWhiteSpace(currentCompanyId))
            {
                ModelState.AddModelError("InvalidCompanyId", "некоректний ідентифікатор компанії");

                return BadRequest(ModelState);
            }

            var res = await _licenseValidator.LicenseInfo(companyId);

            return Ok(res);
        }

        /// <summary>
        /// Установка новой лицензии
        /// </summary>
        /// <param name="license">Объект лицензии</param>
        [HttpPost("UploadLicense")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> UploadLicense([FromForm] LicenseForm license)
        {
            // Success comes back as a bool: true gives 204 with no body, and false gives 400 with
            // the model error below.
            bool result = await _licenseValidator.CreateLicenseInvoice(license);

            if (result)
                return NoContent();

            ModelState.AddModelError("ErrorChangeLicense", "Помилка під час оновлення ліцензії");

            return BadRequest(ModelState);
        }

        /// <summary>
        /// получение HardwareId сервера
        /// </summary>
        [HttpGet("HardwareId")]
        [Produces("application/json")] // the UI reads it as a JSON string; with no Accept header a bare string would go as text/plain
        [ApiExplorerSettings(IgnoreApi = true)]
        public IActionResult HardwareId()
        {
            return Ok(_licenseService.GetHardwareId());
        }

        /// <summary>
        /// обновить статус лицензии
        /// </summary>
        [HttpGet("UpdateLicenseStatus/{companyId}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> UpdateLicenseStatus(Guid companyId)
        {
            var company = await _companyService.GetCompanyById(companyId);
            // All checkouts of the company, found by its id string and EDRPOU, are set inactive
            // before the license is refreshed.
            var isInactive = await _checkoutService.SetInactiveAll(company.Id.ToString(), company.EDRPOU);

            // Both outcomes are 200, so a failed deactivation shows up only as a false body, and
            // callers must read the body to tell.
            return isInactive ? Ok(await _licenseValidator.UpdateLicenseFromServer(company)) : Ok(false);
        }

        [HttpPost("MoveFromSqLiteToMsSql")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public IActionResult MoveFromSqLiteToMsSql()
        {
            // The move is started without being awaited, so the request returns 204 at once and
            // errors from the move don't reach this response; IsNeedMoveFromSqLiteToMsSql can be
            // called afterwards to check whether a move is still needed.
            Task.Run(MoveToSqlServer);

            return NoContent();
        }

        [HttpGet("IsNeedMoveFromSqLiteToMsSql")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> IsNeedMoveFromSqLiteToMsSql()
        {
            bool result = await _databaseEditor.IsNeedMoveFromSqLiteToMsSql();

            return Ok(result);
        }

        /// <summary>
        /// Возращает: сервер налоговой работает в offline режиме или нет
        /// </summary>
        [HttpGet("GetTaxServerState")]
        public async Task<IActionResult> GetTaxServerState()
        {
            var isOffline = await OfflineModeWatcher.GetCurrentState();
            // The bool state is sent as the text "Offline" or "Online" rather than as true or
            // false.
            return Ok((isOffline) ? "Offline" : "Online");
        }

        /// <summary>
        /// Gives Task.Run a parameterless async method, so the task it starts covers the whole
        /// awaited move.
        /// </summary>
        private async Task MoveToSqlServer()
        {
            await _databaseEditor.MoveSqLiteToSqlServer();
        }
    }
}
