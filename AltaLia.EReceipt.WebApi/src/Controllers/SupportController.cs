/*
 * Exposes support maintenance endpoints that forward their request models to SupportService. They
 * cover receipt creation, update, deletion, renumbering, search and sending, as well as offline
 * sessions, Z-reports, shift lists, document timestamps and register state. Every action requires
 * SuppotAuthorize and the token filter with ValidateToken only, with no HasInstance check. Fifteen
 * actions return the service result with 200. UpdateReceipt returns 400 when the service reports
 * false, while SendReceipt, ChangeDocumentsTimestamp and UpdateUnuploadedReceiptFiscalNumber
 * return 204. Where the service expects a company id string, the model's CompanyId is converted
 * with ToString.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels.FilteringModels;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Dto.PrroState;

namespace AltaLia.EReceipt.WebApi.Controllers
{
    /// <summary>
    /// Authorization is declared on each action, not on the class, so a new action needs
    /// SuppotAuthorize and the token filter added to it directly.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SupportController : BaseController
    {
        private readonly SupportService _supportService;

        /// <summary>
        /// fiscalServiceFactory is handed to BaseController; SetManualOffline reads it back through
        /// the FiscalServiceFactory member.
        /// </summary>
        public SupportController(JwtTokenService jwtTokenService, SupportService supportService, FiscalServiceFactory fiscalServiceFactory)
            : base(jwtTokenService, fiscalServiceFactory)
        {
            _supportService = supportService;
        }

        [HttpPost("UpdateReceiptsNumber")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<IActionResult> UpdateReceiptsNumber([FromBody] UpdateReceiptNumber updateReceiptNumber)
        {
            // The whole UpdateReceiptNumber model goes to the service unchanged, and its result
            // becomes the 200 body.
            var result = await _supportService.UpdateReceiptNumber(updateReceiptNumber);
            return Ok(result);
        }

        [HttpPost("Create")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<IActionResult> Create([FromBody] CreateSupportReceiptModel model)
        {
            // The model is forwarded as is, so any validation of the new document happens in
            // SupportService.CreateDocument.
            var result = await _supportService.CreateDocument(model);
            return Ok(result);
        }
        
        [HttpPost("Delete")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<IActionResult> Delete([FromBody] GetSupportReceipt getSupportReceipt)
        {
            // Delete takes the same GetSupportReceipt model as Get, SetNotUploadedReceipt and
            // GetReceiptByFiscalNumber, so one identifying model serves four actions.
            var result = await _supportService.DeleteReceipt(getSupportReceipt);
            return Ok(result);
        }
        
        [HttpPost("UpdateReceipt")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<IActionResult> UpdateReceipt([FromBody] UpdateReceipt updateReceipt)
        {
            // Only the RegistrarEntry and the company id string reach the service. A false result
            // becomes 400 under the key Receipt not update; a true result is returned as 200 with
            // true.
            var result = await _supportService.UpdateReceipt(updateReceipt.RegistrarEntry, updateReceipt.CompanyId.ToString());
            if (!result)
            {
                ModelState.AddModelError("Receipt not update", "Чек не оновлено");
                return BadRequest(ModelState);
            } 
            
            return Ok(result);
        }
        
        [HttpPost("SendReceipt")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<IActionResult> SendReceipt([FromBody] SendReceipt sendReceiptModel)
        {
            // The service returns nothing, so success answers 204 with no body, and an exception
            // from the service reaches the pipeline unhandled.
            await _supportService.SendReceipts(sendReceiptModel);
            return NoContent();
        }
        
        [HttpPost("GetAllReceiptsByFilter")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<IActionResult> GetAllReceiptsByFilter([FromBody] SupportFilterModel supportFilterModel)
        {
            // This returns the matching receipts, while GetReceiptsCountByFilter takes the same
            // SupportFilterModel and returns their count.
            var result = await _supportService.GetAllReceiptsByFilter(supportFilterModel);
            return Ok(result);
        }
        
        [HttpPost("GetReceiptsCountByFilter")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<IActionResult> GetReceiptsCountByFilter([FromBody] SupportFilterModel supportFilterModel)
        {
            var result = await _supportService.GetReceiptsCountByFilter(supportFilterModel);
            return Ok(result);
        }
        
        [HttpPost("Get")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<IActionResult> Get([FromBody] GetSupportReceipt getSupportReceipt)
        {
            var result = await _supportService.GetReceipt(getSupportReceipt);
            return Ok(result);
        }
        
        /// <summary>
        /// Like ChangeDocumentsTimestamp and UpdateUnuploadedReceiptFiscalNumber, this action has
        /// no FromBody attribute. Under ApiController a complex parameter is still bound from the
        /// request body.
        /// </summary>
        [HttpPost("GetOfflineSessions")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<IActionResult> GetOfflineSessions(GetOfflineSessionsModel model)
        {
            var result = await _supportService.GetAllOfflineSessions(model);
            return Ok(result);
        }

        [HttpPost("Search")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> Search([FromBody] SearchReceiptModel searchReceiptModel)
        {
            // The search text is the model's OrderTaxNum, and CompanyId is converted to a string
            // for the service.
            var resultModel = await _supportService
                .GetReceiptsBySearchText(searchReceiptModel.OrderTaxNum, searchReceiptModel.CompanyId.ToString());

            return Ok(resultModel);
        }
        
        [HttpPost("SetManualOffline")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> SetManualOffline([FromBody] SetManualOffline setManualOffline)
        {
            // FiscalServiceFactory.Get is passed as a method group, so the controller resolves no
            // fiscal service itself.
            var resultModel = await _supportService.SetManualOffline(setManualOffline, FiscalServiceFactory.Get);

            return Ok(resultModel);
        }
        
        [HttpPost("UpdateZReport")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> UpdateZReport([FromBody] UpdateZReportModel updateZReportModel)
        {
            // UpdateZReportIfNeeded receives ShiftId and CompanyId as they are, without ToString,
            // and a constant true as its third argument.
            var resultModel = await _supportService.UpdateZReportIfNeeded(updateZReportModel.ShiftId, updateZReportModel.CompanyId, true);

            return Ok(resultModel);
        }
        
        [HttpPost("GetPRROStateFromTax")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetPRROStateFromTax([FromBody] GetPrroState getPrroState)
        {
            // This takes the same GetPrroState model as GetPRROStateFromStorage; only the
            // SupportService method that answers differs.
            var result = await _supportService.GetPRROStateFromTax(getPrroState);

            return Ok(result);
        }
        
        [HttpPost("GetPRROStateFromStorage")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetPRROStateFromStorage([FromBody] GetPrroState getPrroState)
        {
            var result = await _supportService.GetPRROStateFromStorage(getPrroState);

            return Ok(result);
        }
        
        [HttpPost("SetNotUploadedReceipt")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> SetNotUploadedReceipt([FromBody] GetSupportReceipt supportReceipt)
        {
            // The receipt is identified by the shared GetSupportReceipt model, and the service
            // result is returned with 200.
            var result = await _supportService.SetNotUploadedReceipt(supportReceipt);

            return Ok(result);
        }
        
        [HttpPost("GetReceiptByFiscalNumber")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetReceiptByFiscalNumber([FromBody] GetSupportReceipt supportReceipt)
        {
            // The lookup uses the same GetSupportReceipt model as Get, but is answered by
            // GetReceiptByFiscalNumber in the service.
            var result = await _supportService.GetReceiptByFiscalNumber(supportReceipt);

            return Ok(result);
        }
        
        [HttpPost("GetAllShifts")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetAllShifts([FromBody] GetShiftsModel getShiftsModel)
        {
            // FiscalNumber is nullable here: reading .Value throws InvalidOperationException when
            // the body omits it, before the service runs.
            var result = await _supportService.GetAllShifts(getShiftsModel.FiscalNumber.Value, 
                getShiftsModel.CompanyId.ToString());
            
            return Ok(result);
        }
        
        [HttpPost("ChangeDocumentsTimestamp")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> ChangeDocumentsTimestamp(ChangeDocumentsTimestampModel model)
        {
            // The service call returns no value, so a successful change answers 204.
            await _supportService.ChangeDocumentsTimestamp(model);
            return NoContent();
        }
        
        [HttpPost("UpdateUnuploadedReceiptFiscalNumber")]
        [SuppotAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> UpdateUnuploadedReceiptFiscalNumber(SupportService.ChangeUnuploadedReceiptFiscalNumber model)
        {
            // The model type is nested inside SupportService itself; as with
            // ChangeDocumentsTimestamp, success returns 204 with no body.
            await _supportService.UpdateUnuploadReceiptsFiscalNumbers(model);
            return NoContent();
        }
    }
}
