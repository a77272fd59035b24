/*
 * Serves Z, X and periodic sales reports over POST, each as a structured model, as text, or as a
 * JPEG image. Z reports are read through ReportService by server shift id or by fiscal number. X
 * reports are taken from a program registrar chosen by GetXReportData, which may build one just
 * for the request and remove it afterwards. Periodic reports are built by the private
 * GetPeriodicReport and then formatted by PeriodicReportService. Registrar, CompanyId and
 * FiscalServiceFactory are inherited, and every failure returns 400 with a keyed ModelState error.
 */
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.Models.BackwardCompatibility;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.SalesReport;
using AltaLia.EReceipt.Utils;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using AltaLia.Prro.Core.Models.PeriodicReport;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Documents.Interfaces;

namespace AltaLia.EReceipt.WebApi.Controllers
{
    /// <summary>
    /// Actions extend the controller route with their own segment, so the Z report endpoint is POST
    /// api/SalesReport/GetZReport.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SalesReportController : BaseController
    {
        private readonly UserManager<AppIdentityUser> _userManager;
        /// <summary>
        /// Turns a built PeriodicReport into text or JPEG for a given paper width and company.
        /// </summary>
        private readonly PeriodicReportService _periodicReportStorageService;
        private readonly ReportService _reportService;
        /// <summary>
        /// Supplies the private key when GetXReportData must create a registrar for a user who has
        /// none in the factory.
        /// </summary>
        private readonly PrivateKeysService _privateKeysService;
        private readonly IPrroStorage _prroStorage;
        /// <summary>
        /// Used only to fetch periodic reports; X reports go through a registrar resolved per
        /// request instead.
        /// </summary>
        private readonly IProgramRegistrar _programRegistrar;

        /// <summary>
        /// The token service and fiscal service factory are handed to BaseController, which exposes
        /// the factory and the current Registrar to the actions.
        /// </summary>
        public SalesReportController(
            JwtTokenService jwtTokenService,
            UserManager<AppIdentityUser> userManager,
            PeriodicReportService periodicReportStorageService,
            ReportService reportService,
            FiscalServiceFactory fiscalServiceFactory,
             PrivateKeysService privateKeysService,
             IPrroStorage prroStorage,
             IProgramRegistrar programRegistrar) : base(jwtTokenService, fiscalServiceFactory)
        {
            _userManager = userManager;
            _periodicReportStorageService = periodicReportStorageService;
            _reportService = reportService;
            _privateKeysService = privateKeysService;
            _prroStorage = prroStorage;
            _programRegistrar = programRegistrar;
        }

        /// <summary>
        /// Takes a bare integer shift id as the JSON body, not an object.
        /// </summary>
        [HttpPost]
        [Route("GetZReport")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> GetZReport([FromBody] int shiftId)
        {
            // Every lookup in this action is scoped by the current registrar's fiscal number and
            // the caller's CompanyId, so a shift id from another registrar or company finds
            // nothing.
            var zReport = await _reportService.GetZReportByServerShiftId(
                shiftId,
                Registrar.CurrentRegistrarInfo.FiscalNumber,
                CompanyId);

            if (zReport == null)
            {
                ModelState.AddModelError("ZReportNotFound", "Z-звіт не знайдено");
                return BadRequest(ModelState);
            }

            // The shift is fetched only after the Z report is found, so a missing report is
            // reported before a missing shift.
            var shift = await _reportService.GetShiftByShiftServerId(shiftId, Registrar.CurrentRegistrarInfo.FiscalNumber, CompanyId);
            if (shift == null)
            {
                ModelState.AddModelError("ShiftNotFound", "Зміну не знайдено");
                return BadRequest(ModelState);
            }

            // Uses the shift record's own Id, not the server shift id from the request, to find
            // the shift's last receipt.
            var lastReceiptByShift = await _reportService.GetLastReceiptByShiftId(shift.Id, Registrar.CurrentRegistrarInfo.FiscalNumber, CompanyId);

            // Combines the Z report, its shift and the last receipt into the older
            // OldGetReportModel response shape.
            OldGetReportModel backwardCompatibilityReportModel = BackwardCompatibilityConvertor.ToOldGetReport(zReport, shift, lastReceiptByShift);

            return Ok(backwardCompatibilityReportModel);
        }

        [HttpPost]
        [Route("GetTxtZReport")]
        [Produces("application/json")] // the UI reads it as a JSON string; with no Accept header a bare string would go as text/plain
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetTxtZReport([FromBody] GetReceiptVisualizationModel requestData)
        {
            var user = await _userManager.FindByIdAsync(GetUserId(Request));

            // With ShiftId set, the report is found by server shift id under the current
            // registrar; otherwise by requestData.FiscalNumber. A CompanyId in the body overrides
            // the caller's, so a body CompanyId of 7 queries company "7".
            string? zReportTxt = requestData.ShiftId.HasValue
                ? await _reportService.GetZReportTxtByServerShiftId(
                    requestData.ShiftId.Value,
                    Registrar.CurrentRegistrarInfo.FiscalNumber,
                    requestData.PaperWidth,
                    user.TinName,
                    requestData.CompanyId?.ToString() ?? CompanyId)
                : await _reportService.GetZReportTxtByFiscalNumber(
                    requestData.FiscalNumber,
                    requestData.PaperWidth,
                    user.TinName,
                    requestData.CompanyId?.ToString() ?? CompanyId);

            // Both a null and an empty string fail this check and fall through to the not-found
            // error.
            if (zReportTxt?.Length > 0)
                return Ok(zReportTxt);

            ModelState.AddModelError("ZReportNotFound", "Z-звіт не знайдено");
            return BadRequest(ModelState);
        }

        [HttpPost]
        [Route("GetJpgZReport")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetJpgZReport([FromBody] GetReceiptVisualizationModel requestData)
        {
            var user = await _userManager.FindByIdAsync(GetUserId(Request));

            // Same lookup choice and company precedence as GetTxtZReport, but returns image bytes
            // despite the variable name.
            byte[] zReportTxt = requestData.ShiftId.HasValue
                ? await _reportService.GetZReportJpgByServerShiftId(
                    requestData.ShiftId.Value,
                    Registrar.CurrentRegistrarInfo.FiscalNumber,
                    requestData.PaperWidth,
                    user.TinName,
                    requestData.CompanyId?.ToString() ?? CompanyId)
                : await _reportService.GetZReportJpgByFiscalNumber(
                    requestData.FiscalNumber,
                    requestData.PaperWidth,
                    user.TinName,
                    requestData.CompanyId?.ToString() ?? CompanyId);

            // A null or zero-length byte array falls through to the not-found error.
            if (zReportTxt?.Length > 0)
                return File(zReportTxt, "image/jpg");

            ModelState.AddModelError("ZReportNotFound", "Z-звіт не знайдено");
            return BadRequest(ModelState);
        }

        [HttpPost]
        [Route("GetXReport")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> GetXReport()
        {
            // GetXReportData has already put the reason into ModelState when it returns no report.
            var (xReport, registrarFiscalNumber, tinName) = await GetXReportData();
            if (xReport == null)
                return BadRequest(ModelState);

            // The shift is the last one stored for the registrar that produced the X report, not
            // one named by the request.
            var shift = await _reportService.GetLastShiftForPrro(registrarFiscalNumber, CompanyId);
            if (shift == null)
            {
                ModelState.AddModelError("ShiftNotFound", "Зміну не знайдено");
                return BadRequest(ModelState);
            }
            var lastReceiptByShift = await _reportService.GetLastReceiptByShiftId(shift.Id, registrarFiscalNumber, CompanyId);

            // Shapes the live X report the same way GetZReport shapes a stored Z report.
            var backwardCompatibilityReport = BackwardCompatibilityConvertor.ToOldGetReport(xReport, shift, lastReceiptByShift);

            return Ok(backwardCompatibilityReport);
        }

        /// <summary>
        /// Hidden from the API explorer; returns the registrar's X report entry as is, with no
        /// shift or receipt lookup.
        /// </summary>
        [HttpPost]
        [Route("GetXReportWithoutConvertors")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> GetXReportWithoutConvertors([FromBody] Guid? userId)
        {
            var (xReport, registrarFiscalNumber, tinName) = await GetXReportData(userId);
            if (xReport == null)
                return BadRequest(ModelState);

            return Ok(xReport);
        }

        [HttpPost]
        [Route("GetTxtXReport")]
        [Produces("application/json")] // the UI reads it as a JSON string; with no Accept header a bare string would go as text/plain
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetTxtXReport([FromBody] GetTxtXReportModel requestData)
        {
            var (xReport, registrarFiscalNumber, tinName) = await GetXReportData(requestData.UserId);
            if (xReport == null)
                return BadRequest(ModelState);

            // Company precedence is the reverse of the Z endpoints: the caller's CompanyId wins,
            // and the body's CompanyId is used only when it is blank.
            string txtReport = await _reportService.GetXReportTxt(
                xReport,
                registrarFiscalNumber,
                requestData.PaperWidth,
                tinName,
                string.IsNullOrWhiteSpace(CompanyId) 
                    ? requestData.CompanyId.ToString() 
                    : CompanyId);

            return Ok(txtReport);
        }

        [HttpPost]
        [Route("GetJpgXReport")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetJpgXReport([FromBody] GetJpgXReportModel requestData)
        {
            var (xReport, registrarFiscalNumber, tinName) = await GetXReportData(requestData.UserId);
            if (xReport == null)
                return BadRequest(ModelState);

            // Same company precedence as GetTxtXReport; the rendered image is returned as
            // image/jpg.
            byte[] image = await _reportService.GetXReportJpg(
                xReport,
                registrarFiscalNumber,
                requestData.PaperWidth,
                tinName,
                string.IsNullOrWhiteSpace(CompanyId)
                    ? requestData.CompanyId.ToString()
                    : CompanyId);

            return File(image, "image/jpg");
        }

        [HttpPost]
        [Route("GetPeriodicReport")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetPeriodicReport([FromBody] GetPeriodicReportModel requestData)
        {
            // A UserId in the body overrides the user id taken from the request token.
            var user = await _userManager.FindByIdAsync(requestData.UserId?.ToString() ?? GetUserId(Request));
            if (user == null)
            {
                ModelState.AddModelError("UserNotFound", "Користувача не знайдено");
                return BadRequest(ModelState);
            }
            // The caller's CompanyId is preferred; the found user's CompanyId is the fallback when
            // it is blank.
            var companyId = string.IsNullOrWhiteSpace(CompanyId) ? user.CompanyId.ToString() : CompanyId;
            var periodicReport = await GetPeriodicReport(requestData, companyId);

            return Ok(periodicReport);
        }

        [HttpPost]
        [Route("GetTxtPeriodicReport")]
        [Produces("application/json")] // the UI reads it as a JSON string; with no Accept header a bare string would go as text/plain
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetTxtPeriodicReport([FromBody] GetFormattedPeriodicReportModel requestData)
        {
            var user = await _userManager.FindByIdAsync(requestData.UserId?.ToString() ?? GetUserId(Request));
            if (user == null)
            {
                ModelState.AddModelError("UserNotFound", "Користувача не знайдено");
                return BadRequest(ModelState);
            }
            var companyId = string.IsNullOrWhiteSpace(CompanyId) ? user.CompanyId.ToString() : CompanyId;

            var periodicReport = await GetPeriodicReport(requestData, companyId);
            // The report data is built first and only then formatted to text at the requested
            // paper width.
            var periodicTxtReport = await _periodicReportStorageService.GetTxtPeriodicReport(periodicReport, requestData.PaperWidth, companyId);

            return Ok(periodicTxtReport);
        }

        [HttpPost]
        [Route("GetJpgPeriodicReport")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetJpgPeriodicReport([FromBody] GetFormattedPeriodicReportModel requestData)
        {
            var user = await _userManager.FindByIdAsync(requestData.UserId?.ToString() ?? GetUserId(Request));
            if (user == null)
            {
                ModelState.AddModelError("UserNotFound", "Користувача не знайдено");
                return BadRequest(ModelState);
            }
            var companyId = string.IsNullOrWhiteSpace(CompanyId) ? user.CompanyId.ToString() : CompanyId;

            var periodicReport = await GetPeriodicReport(requestData, companyId);

            // Same flow as the text variant, but formatted to JPEG bytes.
            var periodicJpgReport = await _periodicReportStorageService.GetJpgPeriodicReport(periodicReport, requestData.PaperWidth, companyId);

            return File(periodicJpgReport, "image/jpg");
        }

        /// <summary>
        /// Accepts GetFormattedPeriodicReportModel as well, so the text and JPEG actions reuse this
        /// path.
        /// </summary>
        private async Task<PeriodicReport> GetPeriodicReport(GetPeriodicReportModel getReportModel, string companyId)
        {
            // Prefers the inherited Registrar and otherwise looks one up in the factory by the
            // fiscal number in the request.
            var activeRegistrar = Registrar ?? FiscalServiceFactory.Get(getReportModel.RegistrarFiscalNumber);

            // The query goes to the injected program registrar with one fiscal number: the active
            // registrar's, else the request's, else 0. With no registrar found and a null
            // RegistrarFiscalNumber, the list is {0}.
            return await _programRegistrar.GetPeriodicReport(new()
            {
                From = getReportModel.StartDate,
                To = getReportModel.EndDate,
                RegistrarFiscalNumbers = new()
                {
                    activeRegistrar?.CurrentRegistrarInfo?.FiscalNumber ?? getReportModel.RegistrarFiscalNumber ?? 0
                },
                CompanyId = companyId
            });
        }

        /// <summary>
        /// Returns the X report, the registrar's fiscal number and the user's TinName. On any
        /// failure it adds a ModelState error and returns (null, 0, null), which the callers check.
        /// </summary>
        private async Task<(IRegistrarEntry? xReport, long registrarFiscalNumber, string tinName)> GetXReportData(Guid? userId = null)
        {
            var userInfo = GetUserInfo(Request);
            var isNeedToDeleteRegistrar = false;
            IProgramRegistrar? registrar;
            AppIdentityUser? user;
            // Admins, and callers with no registrar of their own, must name the user whose
            // registrar produces the report.
            if (userInfo.RoleName == "ADMIN" || Registrar == null)
            {
                if (userId == null)
                {
                    ModelState.AddModelError("UserIdInvalid", "Некоректний дані про користувача");
                    return (null,0, null);
                }

                user = await _userManager.FindByIdAsync(userId.ToString());
                // The user must exist, be active, and have both a registrar fiscal number and a
                // private key serial number; without them a registrar could not be found or
                // created.
                if (user == null || !user.ProgramRegistrarFiscalNumber.HasValue || user.PrivateKeySerialNumber == null || !user.IsActive)
                {
                    ModelState.AddModelError("UserNotFound", "Користувача не знайдено");
                    return (null, 0, null);
                }

                // The user record must show an open shift before any registrar is resolved.
                if (user != null && !user.IsShiftOpen)
                {
                    ModelState.AddModelError("RegistrarNotActive", "Неможливо отримати звіт зміна закрита");
                    return (null, 0, null);
                }

                registrar = FiscalServiceFactory.Get(user.ProgramRegistrarFiscalNumber.Value);
                if (registrar == null)
                {
                    // The key is loaded by the user's serial number within the user's company.
                    var key = await _privateKeysService.Get(user.PrivateKeySerialNumber, user.CompanyId?.ToString());

                    // Builds a registrar from the user's company, fiscal number, key and tax
                    // definitions.
                    registrar = await FiscalServiceFactory.CreateNew(new()
                    {
                        CompanyId = user.CompanyId?.ToString(),
                        FiscalNumber = user.ProgramRegistrarFiscalNumber.Value,
                        PrivateKey = key,
                        TaxDefinition = user.TaxDefinitions,
                        User = user
                    });

                    // Marks the registrar as created here, so it is removed from the factory once
                    // the report is taken.
                    isNeedToDeleteRegistrar = true;
                }
            }
            else
            {
                // In the ordinary case the token's user and the inherited Registrar are used.
                user = await _userManager.FindByIdAsync(userInfo.Id.ToString());
                registrar = Registrar;
            }

            // Shift state is checked on the registrar itself before the X report is requested.
            ProgramRegistrarUtils.ValidateShiftOpened(registrar!);
            // The fiscal number is read from the resolved registrar, so both paths report it the
            // same way.
            var fn = registrar.CurrentRegistrarInfo.FiscalNumber;
            var xReport = await registrar.XReport();

            // Deletes by the user's fiscal number, matching the key the registrar was created
            // under.
            if (isNeedToDeleteRegistrar)
                FiscalServiceFactory.Delete(user.ProgramRegistrarFiscalNumber.Value);

            return (xReport, fn, user.TinName);
        }
    }
}
