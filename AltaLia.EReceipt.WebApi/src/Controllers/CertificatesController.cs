/*
 * Manages the signing-key certificates of companies: validating and storing uploaded
 * key/certificate pairs, reading, listing and deleting them, and refreshing the business-unit data
 * tied to a key. It also exposes the certificate-authority list and the hardware key providers.
 * Several endpoints take a company id from the route and fall back to the token's CompanyId from
 * BaseController when it is null. Validation results from PrivateKeysService become ModelState
 * errors, one per key, returned as 400. Deleting or reloading a key first deactivates the
 * company's checkouts through CheckoutService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.EReceipt.SharedModels.Certificates.Enums;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.Utils;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.EuSignCpWrapper;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Dto.PrivateKey;

namespace AltaLia.EReceipt.WebApi.Controllers
{
	[Route("api/[controller]")]
	[ApiController]
	public class CertificatesController : BaseController
	{
		private readonly PrivateKeysService _privateKeysService;
		private readonly CheckoutService _checkoutService;
		private readonly ILogger<CertificatesController> _logger;
		private readonly Microsoft.AspNetCore.Identity.UserManager<EReceipt.DataAccess.Identity.AppIdentityUser> _userManager;
		private readonly CompaniesService _companyService;
		private readonly UsersExtraService _usersExtraService;
		/// <summary>
		/// This storage is company-scoped: ReloadPrivateKeyInformation calls SetCompanyId before
		/// querying it.
		/// </summary>
		private readonly IPrroStorage _prroStorage;

		public CertificatesController(
			AltaLia.EReceipt.WebApi.Classes.JwtTokenService jwtTokenService,
			PrivateKeysService privateKeysService,
			CheckoutService checkoutService,
			FiscalServiceFactory fsf,
			Microsoft.AspNetCore.Identity.UserManager<EReceipt.DataAccess.Identity.AppIdentityUser> userManager,
			ILogger<CertificatesController> logger,
			UsersExtraService usersExtraService,
			CompaniesService companyService,
			IPrroStorage prroStorage)
			: base(jwtTokenService, fsf)
		{
			_privateKeysService = privateKeysService;
			_checkoutService = checkoutService;
			_logger = logger;
			_userManager = userManager;
			_companyService = companyService;
			_usersExtraService = usersExtraService;
			_prroStorage = prroStorage;
		}

		/// <summary>
		///   Create certificate
		/// </summary>
		[HttpPost("Create/{companyId}")]
		[ManagerAuthorize]
		[TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
		public async Task<IActionResult> Create([FromForm] CertificateCreateModel keyCreateModel, [FromRoute] Guid companyId)
		{
			// Both uploaded parts are read fully into memory. They are then passed to ReadAndSave
			// together with the original form model, which carries the rest of the input.
			var privateKey = await keyCreateModel.PrivatePart.ToByteArray();
			var certificate = await keyCreateModel.CertificatePart.ToByteArray();
			var company = await _companyService.GetCompanyById(companyId);

			var val = await _privateKeysService.ReadAndSave(new InternalCertificateCreateModel(keyCreateModel, privateKey, certificate), company);
			// Outcome mapping: valid gives 204 and a missing digital-signature role gives 418. Any
			// other status gives 400, with each validation error added under its own key.
			if (val.Status == CertificateValidationTypes.ValidationStatus.IsValid)
				return NoContent();
			if (val.Status == CertificateValidationTypes.ValidationStatus.IsDigitalSignatureRoleMissed)
				return StatusCode(418);
			var statuses = val.PassValidationErrorsToString();
			foreach (var (key, messages) in statuses)
				ModelState.AddModelError(key, messages);
			return BadRequest(ModelState);
		}

		/// <summary>
		/// Delete certificate
		/// </summary>
		[HttpDelete("Delete/{serialNumber}/{companyId}")]
		[ManagerAuthorize]
		[TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
		public async Task<IActionResult> Delete(string serialNumber, string? companyId = null)
		{
			var privateKey = await _privateKeysService.Get(serialNumber, companyId);
			// If the service refuses deletion, nothing has been changed yet and the request ends
			// with 400.
			var isEnabled = await _privateKeysService.IsDeletePrivateKeyEnabled(privateKey, companyId ?? CompanyId);
			if (!isEnabled)
			{
				ModelState.AddModelError("DeletePrivateKeyError", "Помилка при видаленні ключа");
				return BadRequest(ModelState);
			}
			var company = await _companyService.GetCompanyById(Guid.Parse(companyId ?? CompanyId));
			var keysForCompany = (await _privateKeysService.GetAll(company.Id.ToString()))?.ToList();
			// Only active checkouts are collected, by fiscal number, and each one is switched off
			// individually with the company's EDRPOU.
			var checkouts = (await _checkoutService.GetAll(company.Id.ToString()))?.Where(w => w.IsActive).Select(s=>s.FiscalNumber).ToList();
			foreach (var active in checkouts)
			{
				var checkoutStatus = await _checkoutService.ChangeCheckOutStatus(active, false, company.Id.ToString(), company.EDRPOU);
				// The loop stops at the first checkout that does not reach UnActive and returns
				// 400. Checkouts switched off earlier in the loop stay off, and the key is not
				// deleted.
				if (checkoutStatus.Status != EReceipt.SharedModels.LicenseRequestModels.Enums.CheckOutStatus.UnActive)
				{
					ModelState.AddModelError("DeletePrivateKeyError", "Помилка при видаленні ключа");
					return BadRequest(ModelState);
				}
			}
			// The removal order is: a bulk checkout deactivation, then the users bound to this
			// serial number, then the key record itself.
			await _checkoutService.SetInactiveAll(companyId, company.EDRPOU);
			await _usersExtraService.DeleteUserBySerialNumber(serialNumber, companyId ?? CompanyId);
			await _privateKeysService.Delete(serialNumber, companyId ?? CompanyId);
			return NoContent();
		}


		/// <summary>
		/// Get certificate by serial serialNumber
		/// </summary>
		[HttpGet("Get/{serialNumber}/{companyId}")]
		[ManagerAuthorize]
		[TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
		public async Task<IActionResult> Get(string serialNumber, string? companyId = null)
		{
			var res = await _privateKeysService.Get(serialNumber, companyId ?? CompanyId);
			// A missing key is reported as 400 with a not-found message, not as 404.
			if (res != null)
				return Ok(res);
			ModelState.AddModelError("PrivateKeyErrorNotFound", "Ключ не знайдено");
			return BadRequest(ModelState);
		}

		[HttpPost("ReloadPrivateKeyInformation/{companyId}")]
		[ManagerAuthorize]
		[TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
		[ApiExplorerSettings(IgnoreApi = true)]
		public async Task<IActionResult> ReloadPrivateKeyInformation([FromBody] string serialNumber, [FromRoute] string? companyId = null)
		{
			var privateKey = await _privateKeysService.Get(serialNumber, companyId);
			var company = await _companyService.GetCompanyById(Guid.Parse(companyId));
			// All checkouts are deactivated before the key is reloaded. If that fails, the key is
			// left untouched.
			var isInactiveAll = await _checkoutService.SetInactiveAll(companyId, company.EDRPOU);
			if (!isInactiveAll)
			{
				ModelState.AddModelError("ErrorReloadPrivateKeyInformation", "Помилка оновлення бізнес одиниць");
				return BadRequest(ModelState);
			}
			var result = await _privateKeysService.ReloadPrivateKeyInformation(privateKey, companyId);
			if (result)
			{
				// The storage must be pointed at the company before business units are looked up
				// by the key's serial number.
				_prroStorage.SetCompanyId(companyId);
				var businessUnits = (await _prroStorage.GetBusinessUnitByPrivateKeySerialNumber(serialNumber))?.ToList();
				var activeRegistrars = new List<AltaLia.Prro.Core.Services.IProgramRegistrar>();
				// Registrars still running for each linked business unit are gathered from the
				// factory. For example, two units with one running registrar each produce a
				// message listing both fiscal numbers joined by ", ".
				foreach (var businessUnit in businessUnits)
				{
					var activeRegistrarsByBusinessUnits = FiscalServiceFactory.GetAllByBusinessUnitEntity(businessUnit.Entity);
					activeRegistrars.AddRange(activeRegistrarsByBusinessUnits);
				}
				// With no running registrars the result is 204. Otherwise the result is 200 with a
				// text naming those fiscal numbers, saying their data will refresh once the
				// registrars finish.
				return activeRegistrars.Count == 0
					? NoContent()
					: Ok("Ключ з серійним номером: " + serialNumber + " має активні ПРРО з фіскальними номерами: " + string.Join(", ", activeRegistrars.Select(i => i.CurrentRegistrarInfo.FiscalNumber)) + ". Інформація, що до даних ПРРО буде оновлена по завершенню роботи реєстраторів");
			}

			ModelState.AddModelError("ErrorReloadPrivateKeyInformation", "Помилка оновлення бізнес одиниць");
			return BadRequest(ModelState);
		}

		/// <summary>
		/// Get all user certificates
		/// </summary>
		[HttpGet("GetAll/{companyId}")]
		[ManagerAuthorize]
		[TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
		public async Task<IActionResult> GetAll(string? companyId = null)
		{
			// A company id must come from either the route or the token; if both are null, the
			// request ends with 400.
			if (companyId == null && CompanyId == null)
			{
				ModelState.AddModelError("InvalidCompanyId", "Некоректний ідентифікатор компанії");
				return BadRequest(ModelState);
			}
			try
			{
				var privateKeys = await _privateKeysService.GetAll(companyId ?? CompanyId);
				IList<PrivateKeyEntity>? searchData = privateKeys?.ToList();
				var privateKeyList = new List<CertificateViewModel>();
				// A null or empty result still returns 200 with an empty list.
				if (searchData != null && searchData.Count > 0)
				{
					var cmps = CAInformation.Instance.Cas;

					foreach (var certificate in searchData)
					{
						var addCert = new CertificateViewModel
						{
							SerialNumber = certificate.SerialNumber,
							CertificateUserFullName = certificate.FullName,
							CmpName = cmps.FirstOrDefault(f => f.Index == certificate.CertificateAuthorityId)?.IssuerCNs.First() ?? "",
							DateBegin = certificate.ValidFrom,
							DateEnd = certificate.ValidTo,
							CertificateStatus = CertificateStatus.Ok
						};
						// Status starts as Ok, and DateInvalid is OR-ed in when local now falls
						// outside ValidFrom..ValidTo. For example, a key valid until yesterday
						// gets Ok | DateInvalid.
						if (addCert.DateBegin > DateTime.Now || addCert.DateEnd < DateTime.Now)
							addCert.CertificateStatus |= CertificateStatus.DateInvalid;
						privateKeyList.Add(addCert);
					}
				}
				return Ok(privateKeyList);
			}
			catch (Exception ex)
			{
				// Any failure while building the list is logged and reported as 400 with a
				// certificate-not-found error.
				_logger.LogError(ex, ex.Message);
				ModelState.AddModelError("CertificateErrorNotFound", "Сертифікат не знайдено");
				return BadRequest(ModelState);
			}
		}

		[HttpPost("GetBusinessUnitsFromPrivateKey")]
		[ManagerAuthorize]
		[TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
		public async Task<IActionResult> GetBusinessUnitsFromPrivateKey([FromForm] CertificateCreateModel keyCreateModel)
		{
			var privateKey = await keyCreateModel.PrivatePart.ToByteArray();
			var certificate = await keyCreateModel.CertificatePart.ToByteArray();
			var certificateCreate = new InternalCertificateCreateModel(keyCreateModel, privateKey, certificate);
			// The key is only read and validated here, never saved, so business units can be
			// previewed before calling Create.
			var validationResult = _privateKeysService.ReadAndValidate(certificateCreate);
			if (validationResult.Status != CertificateValidationTypes.ValidationStatus.IsValid)
				return ConvertValidationResultToBadRequest(validationResult);
			var businessUnits = await _privateKeysService.GetBusinessUnitsEntityFromPrivateKey(certificateCreate);
			// A valid key with no business units still ends in 400.
			if (businessUnits.Any())
				return Ok(businessUnits);
			ModelState.AddModelError("BusinessUnitsMissed", "Господарських одиниць не знайдено");
			return BadRequest(ModelState);
		}

		/// <summary>
		/// This endpoint and HardwareKeyProviders carry no authorization attributes; it returns the
		/// CA list held by the CAInformation singleton.
		/// </summary>
		[HttpGet("CmpInfo")]
		public IActionResult GetCmpInfo()
			=> Ok(CAInformation.Instance.Cas);

		[HttpGet("HardwareKeyProviders")]
		public IActionResult GetHardwareKeyProviders()
			=> Ok(PrivateKeyUtils.GetHardwareKeyProviders());

		/// <summary>
		/// This converts validation errors the same way Create does inline: each key and message
		/// pair goes into ModelState, and the result is 400.
		/// </summary>
		private IActionResult ConvertValidationResultToBadRequest(PrivateKeyValidationResult validationResult)
		{
			var statuses = validationResult.PassValidationErrorsToString();
			foreach (var (key, messages) in statuses)
				ModelState.AddModelError(key, messages);
			return BadRequest(ModelState);
		}
	}
}
