/*
 * Lets Bearer-authenticated callers with a valid token save and read store settings per company
 * through StoreSettingsStorage. The controller is hidden from the API explorer and returns storage
 * results with 200.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.WebApi.Actions;

namespace AltaLia.EReceipt.WebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class StoreSettingsController : ControllerBase
    {
        private readonly StoreSettingsStorage _storeSettingsService;

        public StoreSettingsController(StoreSettingsStorage storeSettingsService)
        {
            _storeSettingsService = storeSettingsService;
        }

        [HttpPost("CreateOrUpdate")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> CreateOrUpdate([FromBody] StoreSettingsModel storeSettings)
        {
            // Both creating and updating go through Update, and its result is returned unchanged
            // as the 200 body.
            var res = await _storeSettingsService.Update(storeSettings);

            return Ok(res);
        }
        
        [HttpGet("Get/{companyId}")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> Get(string? companyId = null)
        {
            // A missing company id gets 400 under InvalidCompanyId before storage is queried; any
            // other string is passed on without a format check.
            if (companyId == null) {
                ModelState.AddModelError("InvalidCompanyId", "некоректний ідентифікатор компанії");
                return BadRequest(ModelState);
            }
          var settings = await _storeSettingsService.Get(companyId);

            return Ok(settings);
        }
    }
}
