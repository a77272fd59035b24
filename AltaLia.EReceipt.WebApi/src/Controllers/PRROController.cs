/*
 * Serves cashier operations on the program registrar: restoring receipt history from the server,
 * switching manual offline and testing modes, and reporting registrar info and state. Most actions
 * use the Registrar supplied by the base controller. RestoreHistory instead creates its own fiscal
 * service for a chosen cashier and runs the restore in the background. Static fields shared by all
 * requests hold a busy flag and the latest progress model; RestoreHistory sets them, the
 * registrar's progress event updates the model, and GetRestoreReceiptState returns it to polling
 * clients.
 */
using System;
using System.Threading.Tasks;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.WebApi.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.SharedModels.PRRO;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.EReceipt.Models.BackwardCompatibility;
using AltaLia.Prro.Core;

namespace AltaLia.EReceipt.WebApi.Controllers
{
	[Route("api/[controller]")]
	[ApiController]
	public class PRROController : BaseController
	{
		private readonly UserManager<AppIdentityUser> _userManager;
		private readonly PrivateKeysService           _privateKeysService;
		private readonly IPrroStorage                  _storage;
		/// <summary>
		/// These fields are static, so the busy flag and the progress model are shared by every
		/// controller instance and request. _lock wraps the writes to _isRestoreReceipt.
		/// </summary>
		private static readonly object                _lock = new object();
		private static   bool                         _isRestoreReceipt;
		private static   ProgressStatusModel          _restoreReceiptStatus;

		public PRROController
		(
			JwtTokenService     jwtTokenService,
			UserManager<AppIdentityUser> userManager,
			PrivateKeysService  privateKeysService,
			IPrroStorage         storage,
			FiscalServiceFactory fiscalServiceFactory
		) : base(jwtTokenService, fiscalServiceFactory)
		{
			_userManager = userManager;
			_privateKeysService = privateKeysService;
			_storage = storage;
		}

		#region RestoreHistoryAllKasir
		[HttpPost("RestoreAllHistory")]
        [CashierAuthorize]
		public async Task<IActionResult> RestoreAllHistory()
        {
            // Only the flag set by RestoreHistory is checked here. This action does not set the
            // flag and awaits the whole restore before returning 204.
            if(_isRestoreReceipt)
            {
                ModelState.AddModelError("RestoreAlreadyCreating", "Відновлення чеків наразі відбувається");
                return BadRequest(ModelState);
            }

            await Registrar.RestoreAllReceiptsFromServer(true);

            return NoContent();
        }
		#endregion
		
		#region RestoreHistory
		[HttpPost("RestoreHistory")]
		[Authorize(AuthenticationSchemes = "Bearer")]
		public async Task<IActionResult> RestoreHistory(RestoreReceipts restoreReceiptsModel)
		{
            // While a restore is running, this returns 200 with the error in the body, unlike the
            // 400 used elsewhere.
            if(_isRestoreReceipt)
            {
                ModelState.AddModelError("RestoreAlreadyCreating", "Відновлення чеків наразі відбувається");
                return Ok(ModelState);
            }
            // Clearing the status makes GetRestoreReceiptState report a fresh empty model until
            // the first progress event arrives.
            _restoreReceiptStatus = null;
            // The target cashier is the UserId from the request, or the caller when it is null.
            // The caller is loaded separately for the company check.
            var user   = await _userManager.FindByIdAsync(restoreReceiptsModel.UserId?.ToString() ?? GetUserId(Request));
            var caller = await _userManager.FindByIdAsync(GetUserId(Request));
            // Staff of a company restore only its own cashiers; the admin and support belong to none.
            if(caller.CompanyId != null && user.CompanyId != caller.CompanyId)
            {
                return Forbid();
            }
			
            // The target must be a cashier with a private key serial number, because the key is
            // loaded by that serial number and the user's company.
            if(!user.IsCashierUser() || user.PrivateKeySerialNumber == null)
            {
                ModelState.AddModelError("InvalidUserRole", "Для відновлення чеків виберіть касира");
                return BadRequest(ModelState);
            }

            // A fiscal number in the request overrides the user's stored one. If both are null,
            // .Value throws InvalidOperationException.
            var fiscalNumber = restoreReceiptsModel.FiscalNumber ?? user.ProgramRegistrarFiscalNumber!.Value;
            var privateKey = await _privateKeysService.Get(user.PrivateKeySerialNumber, user.CompanyId.ToString());

            var fiscalService = await FiscalServiceFactory.CreateNew(new InternalProgramRegistrarInitParameters
            {
                FiscalNumber   = fiscalNumber,
                PrivateKey     = privateKey,
                TaxDefinition  = user.TaxDefinitions,
                CompanyId      = user.CompanyId.ToString(),
                User           = user
            });

            var registrar = (IProgramRegistrar) fiscalService;
            // In offline mode the new registrar is logged out and removed from the factory before
            // returning 400, so the instance created above does not stay registered.
            if (registrar.CurrentWorkMode == WorkMode.Offline)
            {
	            registrar.Logout();
                FiscalServiceFactory.Delete(fiscalNumber);
                ModelState.AddModelError("CheckoutOffline", "Відновлення чеків неможливо в офлайн режимі");
                return BadRequest(ModelState);
            }
			
            // The flag is set only after every validation has passed, so rejected requests never
            // block later restores.
            lock(_lock)
            {
                _isRestoreReceipt = true;
            }
            registrar.RestoreReceiptStatus += RestoreReceiptStatusHasChange;
            // The restore runs on the thread pool and is not awaited, so the caller gets 204 at
            // once and polls GetRestoreReceiptState. ContinueWith runs whether the restore
            // succeeds or faults: it unsubscribes the progress handler, logs out, removes the
            // registrar from the factory and clears the busy flag.
            Task.Run(() => registrar.RestoreReceiptByDateFromServer(restoreReceiptsModel.DateStart, restoreReceiptsModel.DateEnd))
                .ContinueWith(_ =>
                {
	                registrar.RestoreReceiptStatus -= RestoreReceiptStatusHasChange;
                    registrar.Logout();
                    FiscalServiceFactory.Delete(fiscalNumber);
                    lock(_lock)
                    {
                        _isRestoreReceipt = false;
                    }
                });

            return NoContent();
		}
		
		#endregion
		
		#region Online
		
		[HttpPost("Online")]
		[CashierAuthorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
		public async Task<IActionResult> Online()
		{
			// Turns manual offline mode off on the registrar from the token's instance, then
			// returns 204.
			await Registrar.SetManualOfflineMode(false);

			return NoContent();
		}

		#endregion
		
		#region Offline

		[HttpPost("Offline")]
        [CashierAuthorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> Offline()
		{
			// Turns manual offline mode on. GetState reports ManualOffline as offline.
			await Registrar.SetManualOfflineMode(true);

			return NoContent();
		}

        #endregion

        #region GetInfo

        [HttpGet("GetInfo")]
        [CashierAuthorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> GetInfo()
		{
            // Times are formatted in local time as dd-MM-yyyy HH:mm:ss. ShiftOpenedAt and Cashier
            // stay null unless the shift is open, and null offline durations fall back to their
            // type's default.
            var currentState = Registrar.GetCurrentState();
            var shiftOpened  = currentState.CurrentShiftState == ShiftState.Opened;
			
            var model = new PRROInfo()
			{
				PRROFiscalNumber              = Registrar.CurrentRegistrarInfo.FiscalNumber,
                CurrentTime                   = $"{DateTime.Now:dd-MM-yyyy HH:mm:ss}",
				Mode                          = Registrar.CurrentWorkMode,
				ShiftOpenedAt                 = shiftOpened ? $"{Registrar.CurrentShift.OpenedAt:dd-MM-yyyy HH:mm:ss}" : null,
				Cashier                       = shiftOpened ? Registrar.CashierName : null,
                SpentInCurrentOfflineSession  = currentState.OfflineSessionDuration.GetValueOrDefault(),
                SpentByMonth                  = currentState.OfflineSessionsMonthlyDuration.GetValueOrDefault(),
                Cash                          = await Registrar.GetCashCurrentValue(),
                IsTestingMode                 = Registrar.IsTestingMode
			};

			return Ok(model);
		}

		#endregion
		
		#region ChangePrroWorkMode

		[HttpPost("ChangePrroWorkMode")]
		[CashierAuthorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
		public async Task<IActionResult> ChangePrroWorkMode([FromBody] bool isTestingMode)
		{
			// SetTestingMode reports whether the mode actually changed. Only then is the registrar
			// info saved under the caller's company.
			bool isPrroModeChanged = Registrar.SetTestingMode(isTestingMode);

			if (isPrroModeChanged)
			{
				_storage.SetCompanyId(CompanyId);
				await _storage.SaveOrUpdatePrroInfo(Registrar.CurrentRegistrarInfo);
				
				return NoContent();
			}

			// With no open shift the message names only the fiscal number. With an open shift it
			// adds that the shift was opened in the mode opposite the requested one; for example,
			// requesting testing mode names the fiscal mode.
			ModelState.AddModelError("ChangePrroWorkModeError",
				Registrar.GetCurrentState().CurrentShiftState != ShiftState.Opened
					? $"Неможливо змінити режим роботи прро {Registrar.CurrentRegistrarInfo.FiscalNumber}"
					: $"Неможливо змінити режим роботи прро {Registrar.CurrentRegistrarInfo.FiscalNumber}, зміна відкрита в {(isTestingMode ? "фіскальному" : "тестовому")} режимі"
			);

			return BadRequest(ModelState);
		}
		
		#endregion
		
		#region GetState

		[HttpGet("GetState")]
		[CashierAuthorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken, TokenAuthorizationFilter.Action.HasInstance)]
		public IActionResult GetState(bool isNeedToUseConverters = true)
		{
			// By default the state is converted to the older response model. Passing false returns
			// the raw current state.
			if (isNeedToUseConverters)
			{
				var state = Registrar.GetCurrentState();
				var model = new OldGetPrroStateRespons
				{
					IsOffline = Registrar.CurrentWorkMode == WorkMode.Offline || Registrar.CurrentWorkMode == WorkMode.ManualOffline,
					
					Is168LockedEnabled = !state.OfflineSupported,
					Is36LockedEnabled  = !state.OfflineSupported,
					Is2000OfflineReceipt = !state.OfflineSupported,
					IsZReportNeeded     = state.CurrentShiftState == ShiftState.Opened && Registrar.CurrentShift.OpenedAt.AddHours(24) < DateTime.Now
				};

				return Ok(model);
			}
			else
				return Ok(Registrar.GetCurrentState());
		}
		
		#endregion
		
		#region GetRestoreReceiptState

		[HttpGet("GetRestoreReceiptState")]
		[Authorize(AuthenticationSchemes = "Bearer")]
		public IActionResult GetRestoreReceiptState()
		{
			// The status is created empty when no restore has reported yet, or after
			// RestoreHistory cleared it, so the response body is never null.
			_restoreReceiptStatus ??= new ProgressStatusModel();
			return Ok(_restoreReceiptStatus);
		}

		#endregion

		/// <summary>
		/// Subscribed to the registrar's RestoreReceiptStatus event, it stores each progress model
		/// in the static field. It runs on whatever thread raises the event.
		/// </summary>
		private static void RestoreReceiptStatusHasChange(ProgressStatusModel progress)
		{
			_restoreReceiptStatus = progress;
		}
	}
}
