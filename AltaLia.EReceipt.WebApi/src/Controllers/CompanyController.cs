/*
 * Admin and general endpoints for companies: listing, lookup by id or EDRPOU, creation from an
 * uploaded key and certificate, and guarded deletion. Create reads the uploaded parts into byte
 * arrays and validates them through PrivateKeysService. It then creates the company and license
 * through CompaniesService, and can also store the key and reload the checkouts. Delete asks
 * CompaniesService whether deletion is allowed before deleting.
 */
using System.Threading.Tasks;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.SharedModels.Company;
using System;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.Utils;
namespace AltaLia.EReceipt.WebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class CompanyController : BaseController
    {
        private readonly CompaniesService _companyService;
        private readonly PrivateKeysService _privateKeysService;
        private readonly UserManager<AppIdentityUser> _userManager;

        /// <summary>
        /// All dependencies come from DI; the base controller receives the JWT service and the
        /// fiscal service factory.
        /// </summary>
        public CompanyController(FiscalServiceFactory fiscalServiceFactory, JwtTokenService jwtTokenService, CompaniesService companyService, PrivateKeysService privateKeysService, UserManager<AppIdentityUser> userManager) :
            base(jwtTokenService, fiscalServiceFactory)
        {
            _companyService = companyService;
            _privateKeysService = privateKeysService;
            _userManager = userManager;
        }

        [HttpGet("GetAll")]   // api/Company/GetAll
        [AdminAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> GetAll()
        {
            var result = await _companyService.GetAllCompanies();
            return Ok(result);
        }

        /// <summary>
        /// The guid route constraint means a non-GUID id never matches this route.
        /// </summary>
        [HttpGet("GetById/{id:guid}")] // api/Company/GetById
        [AnyAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> GetById(Guid id)
        {
            var result = await _companyService.GetCompanyById(id);
            return Ok(result);
        }

        [HttpGet("GetByEDRPOU/{edrpou}")]// api/Company/GetByEdrpou
        [AdminAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> GetByEDRPOU(string edrpou)
        {
            var result = await _companyService.GetCompanyByEdrpou(edrpou);
            return Ok(result);
        }


        [HttpPost("Create")]// api/Company/Create
        [AdminAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> Create([FromForm] CreateCompanyModel createCompanyModel)
        {
            // Both uploaded parts are read fully into memory before validation, because the
            // validator works on byte arrays.
            var privateKey = await createCompanyModel.PrivatePart.ToByteArray();
            var certificate = await createCompanyModel.CertificatePart.ToByteArray();
            var internalCertificateCreateModel = new SharedModels.Certificates.Create.InternalCertificateCreateModel(createCompanyModel, privateKey, certificate);
            var validationResult = _privateKeysService.ReadAndValidate(internalCertificateCreateModel);
            // Any status other than IsValid stops creation before anything is written.
            if (validationResult.Status != SharedModels.Certificates.Enums.CertificateValidationTypes.ValidationStatus.IsValid)
            {
                var statuses = validationResult.PassValidationErrorsToString();
                // Each validation error key is copied into ModelState with its messages, so the
                // client sees every failure at once.
                foreach (var (key, messages) in statuses)
                {
                    ModelState.AddModelError(key, messages);
                }
                return BadRequest(ModelState);
            }

            // The company and its license are created from the validated key info before any key
            // is saved.
            var savedCompany = await _companyService.CreateCompanyAndLicense(validationResult.PrivateKeyInfo, createCompanyModel.ContactInformation);
            // When the client does not ask to keep the certificate, creation ends here and the key
            // is not stored.
            if (!createCompanyModel.IsNeedToSaveCertificate) return NoContent();

            // A null result means the key was not saved. The company created above is not removed
            // by this controller in that case.
            var privateKeyEntity = await _privateKeysService.SavePrivateKeyAndReloadCheckOut(internalCertificateCreateModel, validationResult, savedCompany);
            if (privateKeyEntity == null)
            {
                ModelState.AddModelError("PrivateKeyNotSaved", $"Помилка збереження приватного ключа");
                return BadRequest(ModelState);
            }

            return NoContent();
        }

        [HttpDelete("Delete/{id}")]// api/Company/Delete
        [AdminAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> Delete(string id)
        {
            // Deletion proceeds only when the service reports it allowed; otherwise a 400 is
            // returned and nothing is deleted.
            bool isEnabled = await _companyService.IsDeleteCompanyEnabled(id);
            if (!isEnabled)
            {
                ModelState.AddModelError("DeleteCompanyError", $"Помилка під час видалення компанії");
                return BadRequest(ModelState);
            }
            await _companyService.DeleteCompany(id);

            return NoContent();
        }
    }
}
