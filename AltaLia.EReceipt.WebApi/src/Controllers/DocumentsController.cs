/*
 * Exposes HTTP endpoints for registering cashiers and PRRO units with the tax service, fetching
 * default form bodies and tax tickets, browsing KATOTTG codes and tax office regions, querying
 * stored documents, and rendering stored registration forms as PDF. The five tax-facing actions
 * follow one sequence: set the company id on the PRRO storage, load the private key by serial
 * number, log the document builder in with that key, initialize the builder for the company, then
 * call it. The document storage is used as the concrete SQLite class, both for filtered queries
 * and for loading a stored form's XML, which is deserialized and passed to the PDF generator.
 */
using AltaLia.EReceipt.SharedModels.Documents;
using AltaLia.EReceipt.Utils;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Services;
using Microsoft.AspNetCore.Mvc;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Utils;
using AltaLia.PDFHelper.Models;

namespace AltaLia.EReceipt.WebApi.Controllers
{
	/// <summary>
	/// IgnoreApi keeps these actions out of the API descriptions that ASP.NET Core's API explorer
	/// produces, such as Swagger documents.
	/// </summary>
	[Route("api/[controller]")]
	[ApiController]
	[ApiExplorerSettings(IgnoreApi = true)]
    public class DocumentsController : ControllerBase
    {
        private readonly IServiceDocumentBuilder    _serviceDocumentBuilder;
		private readonly IPrroStorage               _prroStorage;
        private readonly DocumentsSqLiteStorage     _documentsSqLiteStorage;
        private readonly IDocumentsGenerator        _documentsGenerator;

        public DocumentsController(
			IServiceDocumentBuilder serviceDocumentBuilder,
			IPrroStorage            prroStorage,
			IDocumentStorage        documentStorage,
			IDocumentsGenerator     documentsGenerator
		)
        {
            _serviceDocumentBuilder     = serviceDocumentBuilder;
            _prroStorage                = prroStorage;
            // The cast requires the registered IDocumentStorage to be a DocumentsSqLiteStorage;
            // any other implementation makes the constructor throw InvalidCastException.
            _documentsSqLiteStorage     = (DocumentsSqLiteStorage)documentStorage;
            _documentsGenerator         = documentsGenerator;
        }

        [HttpPost("RegisterCashierForm")]
		public async Task<IActionResult> RegisterCashierForm([FromBody] ExtendedCreateCashierForm cashierForm)
		{
			// The company id is set on the storage before the key is looked up by the form's
			// serial number. A missing key ends the request with a 400 under the
			// PrivateKeyNotFound key.
			_prroStorage.SetCompanyId(cashierForm.CompanyId.ToString());
			
			var privateKey = await _prroStorage.GetPrivateKey(cashierForm.SerialNumber);
            if (privateKey == null)
			{
				ModelState.AddModelError("PrivateKeyNotFound", "Помилка читання ключа");
				return BadRequest(ModelState);
			}
			// Login uses the stored key's path, password hash and CertificateAuthorityId. Its
			// result is checked only after Initialize, so Initialize runs for the company even
			// when login fails.
			var isLogin = _serviceDocumentBuilder.Login(privateKey.Path, privateKey.PasswordHash, privateKey.CertificateAuthorityId);

			_serviceDocumentBuilder.Initialize(cashierForm.CompanyId.ToString());

			if (isLogin == false)
			{
				// The message text is the same as in the missing-key case, so clients tell the two
				// failures apart by the LoginError key.
				ModelState.AddModelError("LoginError", "Помилка читання ключа");
				return BadRequest(ModelState);
			}

            // The registration result from the builder is returned unchanged as a 200 body.
            var result = await _serviceDocumentBuilder.RegisterCashier(cashierForm);

            return Ok(result);
        }
		
		/// <summary>
		/// Runs the same key, login and initialize sequence as RegisterCashierForm, but returns the
		/// builder's default cashier registration body without registering anything.
		/// </summary>
		[HttpGet("GetDefaultCashierFormData/{companyId}/{serialNumber}")]
		public async Task<IActionResult> GetDefaultCashierFormData([FromRoute] string companyId, [FromRoute] string serialNumber)
        {
			_prroStorage.SetCompanyId(companyId);
            
            var privateKey = await _prroStorage.GetPrivateKey(serialNumber);
            if (privateKey == null)
            {
                ModelState.AddModelError("PrivateKeyNotFound", "Помилка читання ключа");
                return BadRequest(ModelState);
            }
            var isLogin = _serviceDocumentBuilder.Login(privateKey.Path, privateKey.PasswordHash, privateKey.CertificateAuthorityId);

            _serviceDocumentBuilder.Initialize(companyId);

            if (isLogin == false)
            {
                ModelState.AddModelError("LoginError", "Помилка читання ключа");
                return BadRequest(ModelState);
            }

			var result = _serviceDocumentBuilder.GetDefaultRegisterCashierBody();
            return Ok(result);
        }


        /// <summary>
        /// Same sequence as RegisterCashierForm, with the company id and serial number taken from
        /// the PRRO form.
        /// </summary>
        [HttpPost("RegisterPrroForm")]
        public async Task<IActionResult> RegisterPrroForm([FromBody] ExtendedCreatePrroForm prroForm)
        {
			_prroStorage.SetCompanyId(prroForm.CompanyId.ToString());

			var privateKey = await _prroStorage.GetPrivateKey(prroForm.SerialNumber);
			if (privateKey == null)
			{
				ModelState.AddModelError("PrivateKeyNotFound", "Помилка читання ключа");
				return BadRequest(ModelState);
			}
			var isLogin = _serviceDocumentBuilder.Login(privateKey.Path, privateKey.PasswordHash, privateKey.CertificateAuthorityId);

			_serviceDocumentBuilder.Initialize(prroForm.CompanyId.ToString());

			if (isLogin == false)
			{
				ModelState.AddModelError("LoginError", "Помилка читання ключа");
				return BadRequest(ModelState);
			}
			var result = await _serviceDocumentBuilder.RegisterPrro(prroForm);
			return Ok(result);
        }
		
		/// <summary>
		/// Returns the builder's default PRRO registration body after the usual key, login and
		/// initialize steps.
		/// </summary>
		[HttpGet("GetDefaultPrroFormData/{companyId}/{serialNumber}")]
		public async Task<IActionResult> GetDefaultPrroFormData([FromRoute] string companyId, [FromRoute] string serialNumber)
		{
			_prroStorage.SetCompanyId(companyId);
			
			var privateKey = await _prroStorage.GetPrivateKey(serialNumber);
			if (privateKey == null)
			{
				ModelState.AddModelError("PrivateKeyNotFound", "Помилка читання ключа");
				return BadRequest(ModelState);
			}
			var isLogin = _serviceDocumentBuilder.Login(privateKey.Path, privateKey.PasswordHash, privateKey.CertificateAuthorityId);

			_serviceDocumentBuilder.Initialize(companyId);

			if (isLogin == false)
			{
				ModelState.AddModelError("LoginError", "Помилка читання ключа");
				return BadRequest(ModelState);
			}

			var result = _serviceDocumentBuilder.GetDefaultRegisterPrroBody();
			return Ok(result);
		}
		
		/// <summary>
		/// After the shared sequence, tickets are fetched through the logged-in builder. The route
		/// values bind by name, without explicit FromRoute.
		/// </summary>
		[HttpGet("GetTickets/{companyId}/{serialNumber}")]
        public async Task<IActionResult> GetTickets(string companyId, string serialNumber)
        {
			_prroStorage.SetCompanyId(companyId);
	
			var privateKey = await _prroStorage.GetPrivateKey(serialNumber);
			if (privateKey == null)
			{
				ModelState.AddModelError("PrivateKeyNotFound", "Помилка читання ключа");
				return BadRequest(ModelState);
			}
			var isLogin = _serviceDocumentBuilder.Login(privateKey.Path, privateKey.PasswordHash, privateKey.CertificateAuthorityId);

			_serviceDocumentBuilder.Initialize(companyId);

			if (isLogin == false)
			{
				ModelState.AddModelError("LoginError", "Помилка читання ключа");
				return BadRequest(ModelState);
			}
			
			var result = await _serviceDocumentBuilder.GetTicketsFromTax();
			return Ok(result);
        }
		
		[HttpGet("GetRegionKATOTTG")]
		public async Task<IActionResult> GetRegionKATOTTG()
		{
			// Needs no key or company setup. It returns the top level of the KATOTTG hierarchy.
			var result = await _serviceDocumentBuilder.GetTopLevelKATOTTG();
			return Ok(result);
		}
		
		[HttpGet("GetKATOTTGByParentId/{code}")]
		public async Task<IActionResult> GetKATOTTGByParentId(string code)
		{
			// The route value is passed as a parent code. Passing a code returned by
			// GetRegionKATOTTG descends one level.
			var result = await _serviceDocumentBuilder.GetKATOTTGByParentCode(code);
			return Ok(result);
		}

		[HttpGet("GetTaxOfficePlacing")]
		public IActionResult GetTaxOfficePlacing()
		{
			// Returning an empty list when Regions is null means the client always gets a JSON
			// array, never null.
			return Ok(Prro.Core.Settings.DepartmentSettings.Instance.Regions ?? new List<Prro.Core.Settings.Region>());
		}
		
		[HttpPost("GetDocumentsByFilter")]
		public async Task<IActionResult> GetDocumentsByFilter(DocumentsFilterModel filter)
		{
            // Under ApiController the complex filter parameter binds from the request body. No
            // company id is set before this query.
            var tickets = await _documentsSqLiteStorage.GetReportsByFilter(filter);
            return Ok(tickets);
        }
		
		[HttpPost("GetTicketsByFilter")]
		public async Task<IActionResult> GetTicketsByFilter(DocumentsFilterModel filter)
		{
            var tickets = await _documentsSqLiteStorage.GetTicketsByFilter(filter);
            return Ok(tickets);
        }
		
		[HttpGet("GetPdfDocumentById/{id}/{companyId}")]
		public async Task<IActionResult> GetPdfDocumentById(Guid id, string companyId)
        {
            // The company id is set on the document storage before the lookup. An unknown id
            // yields a 400 under DocumentNotFound.
            _documentsSqLiteStorage.SetCompanyId(companyId);
            
            var documentEntity = await _documentsSqLiteStorage.GetReportById(id);
            if (documentEntity == null)
            {
	            ModelState.AddModelError("DocumentNotFound", $"Документ з Id - {id} не знайдено");
	            return BadRequest(ModelState);
			}
            
            // The stored integer Type is cast to XmlDocumentSubType, and only the two registration
            // form subtypes can be rendered.
            var type = (XmlDocumentSubType)documentEntity.Type;
            PdfFileInfo pdf = null;
              
            switch (type)
            {
	            case XmlDocumentSubType.RegisterCashierForm:
	            {
					// The stored XML is deserialized into the internal form model. Only its Body
					// goes to the generator, together with the stored file name.
					var cashierDocument = XmlConvertor.Deserialize<Prro.Documents.Internal.Models.XmlForms.RegisterCashierForm>(documentEntity.Xml);
					pdf = await _documentsGenerator.GetCashierForm(cashierDocument.Body, documentEntity.FileName);
					break;
	            }
	            case XmlDocumentSubType.RegisterPrroForm:
	            {
					var prroDocument = XmlConvertor.Deserialize<Prro.Documents.Internal.Models.XmlForms.RegisterPrroForm>(documentEntity.Xml);
					pdf = await _documentsGenerator.GetPrroForm(prroDocument.Body, documentEntity.FileName);
					break;
	            }
	            default:
		            // Any other subtype throws, which surfaces as an unhandled exception rather
		            // than a 400 response.
		            throw new ArgumentOutOfRangeException("Not found");
            }

            // A null result from the generator becomes a 400 with a plain string body.
            if (pdf == null) return BadRequest("Error create pdf file");

            // Only the PDF's Data is returned as the 200 body; the rest of PdfFileInfo is dropped.
            return Ok(pdf.Data);
        }
    }
}
