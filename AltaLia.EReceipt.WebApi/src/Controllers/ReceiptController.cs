/*
 * Exposes HTTP endpoints that issue, refund, cancel and fetch fiscal receipts through the
 * registrar supplied by the base controller, and render stored documents as JSON, text or JPEG.
 * Issue and refund requests in both the current and the legacy shape end up in CreateReceipt or
 * RefundReceipt. These validate the request, hand it to the registrar, optionally email the result
 * and store the recipient address. Every lookup first scopes the shared storage to a company with
 * SetCompanyId and then queries by fiscal numbers. Bulk export takes three calls: GetJpgByFilter
 * starts a background job that writes JPEG files into a folder named by ticks, GetProgress reports
 * the static progress, and DownloadFile zips that folder and deletes it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Models;
using AltaLia.EReceipt.Models.BackwardCompatibility;
using AltaLia.EReceipt.Services;
using AltaLia.EReceipt.Services.Interfaces;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.Receipt.Filters;
using AltaLia.EReceipt.Utils;
using AltaLia.EReceipt.WebApi.Actions;
using AltaLia.EReceipt.WebApi.Classes;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Dto.Shift;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.Receipt;

namespace AltaLia.EReceipt.WebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ReceiptController : BaseController
    {
        private readonly StoreSettingsStorage _storeSettingsService;
        private readonly ReceiptExtensionsStorage _receiptExtensionsService;
        private readonly ReceiptExtraService _receiptExtraService;
        private readonly UserManager<AppIdentityUser> _userManager;
        private readonly ILogger<ReceiptController> _logger;
        private readonly IMessageSenderService _messageSenderService;
        private readonly IPrroStorage _prroStorage;
        private readonly ShiftExtraService _shiftExtraService;
        /// <summary>
        /// Static, so the export status outlives the per-request controller instance and
        /// GetProgress can read what the background task writes. It is null until the first export
        /// has been started since the process began.
        /// </summary>
        private static ProgressStatusModel Progress { get; set; }
        /// <summary>
        /// Static flag that the background export raises while it runs. GetJpgByFilter and
        /// DownloadFile check it to refuse a new export or a premature download, and the flag is
        /// process-wide rather than per company or per user.
        /// </summary>
        private static bool InProgress { get; set; }

        public ReceiptController(IMessageSenderService messageSenderService,
            JwtTokenService jwtTokenService,
            FiscalServiceFactory fiscalServiceFactory,
            StoreSettingsStorage storeSettingsService,
            ReceiptExtensionsStorage receiptExtensionsService,
            ReceiptExtraService receiptExtraService,
            UserManager<AppIdentityUser> userManager,
            ILogger<ReceiptController> logger,
            IPrroStorage prroStorage,
            ShiftExtraService shiftExtraService) : base(jwtTokenService, fiscalServiceFactory)
        {
            // The token service and the fiscal service factory go to the base controller, which
            // supplies Registrar, CompanyId and GetUserId; the remaining services are kept for the
            // handlers below.
            _storeSettingsService = storeSettingsService;
            _receiptExtensionsService = receiptExtensionsService;
            _receiptExtraService = receiptExtraService;
            _userManager = userManager;
            _logger = logger;
            _messageSenderService = messageSenderService;
            _prroStorage = prroStorage;
            _shiftExtraService = shiftExtraService;
        }

        [HttpPost("Create/v2")]
        [CashierAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken,
            TokenAuthorizationFilter.Action.HasInstance)]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(500)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> CreateV2(CreateReceiptExtended createReceiptModel)
        {
            // Serializes the whole request with indentation only to write it to the debug log, so
            // the cost is paid on every call whatever the log level.
            _logger.LogDebug("Request: " + Newtonsoft.Json.JsonConvert.SerializeObject(createReceiptModel, Newtonsoft.Json.Formatting.Indented));
            // Runs before anything reaches the registrar, so a closed shift stops the request
            // before validation or fiscalization.
            ProgramRegistrarUtils.ValidateShiftOpened(Registrar);

            var fiscalNumber = await CreateReceipt(createReceiptModel);
            return Ok(fiscalNumber);
        }

        [HttpPost("Refund/v2")]
        [CashierAuthorize]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(500)]
        [ProducesResponseType(401)]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken,
            TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> RefundV2(RefundReceiptExtended refundReceiptExtended)
        {
            // Same open-shift precondition as CreateV2; a refund is never attempted on a closed
            // shift.
            ProgramRegistrarUtils.ValidateShiftOpened(Registrar);

            var fiscalNumber = await RefundReceipt(refundReceiptExtended);
            return Ok(fiscalNumber);
        }

        [HttpPost("Create")]
        [CashierAuthorize]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken,
            TokenAuthorizationFilter.Action.HasInstance)]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(500)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> Create(OldCreateReceiptModel receipt)
        {
            ProgramRegistrarUtils.ValidateShiftOpened(Registrar);

            // Legacy requests are converted to the current model so they can share CreateReceipt,
            // and the payment names are normalized in place before validation sees them.
            var newReceiptModel = receipt.ToModernCreateReceipt();
            _receiptExtraService.ToValidPaymentName(newReceiptModel.PaymentInfos);
            var fiscalNumber = await CreateReceipt(newReceiptModel);
            return Ok(fiscalNumber);
        }

        [HttpPost("Refund")]
        [CashierAuthorize]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(500)]
        [ProducesResponseType(401)]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken,
            TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> Refund(OldRefundModel oldRefund)
        {
            ProgramRegistrarUtils.ValidateShiftOpened(Registrar);

            // Same legacy conversion as Create, but for refunds, followed by the same in-place
            // payment-name normalization.
            var newReceiptModel = oldRefund.ToModernCreateRefund();
            _receiptExtraService.ToValidPaymentName(newReceiptModel.PaymentInfos);
            var fiscalNumber = await RefundReceipt(newReceiptModel);
            return Ok(fiscalNumber);
        }

        [HttpPost("Get")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> Get([FromBody] GetReceiptModel requestData)
        {
            // A blank company id in the body falls back to the company from the token.
            // SetCompanyId has to come before the query, because the storage looks receipts up
            // within the company set on it.
            var companyId = string.IsNullOrWhiteSpace(requestData.CompanyId.ToString()) ? CompanyId : requestData.CompanyId.ToString();
            _prroStorage.SetCompanyId(companyId);
            var receipt = await _prroStorage.GetReceiptByFiscalNumber(requestData.PrroFiscalNumber, requestData.ReceiptFiscalNumber);
            if (receipt == null)
            {
                ModelState.AddModelError("ReceiptNotFound", "Чек не знайдено");
                return BadRequest(ModelState);
            }
            // Z reports live in the same store as receipts and can match the fiscal numbers, so
            // they are turned away here rather than converted.
            if (receipt.Type == XmlEntityType.ZReport)
            {
                ModelState.AddModelError("DocumentIsNotReceipt", "Неможливо отримати документ " + requestData.ReceiptFiscalNumber + ". Тип документа звіт");
                return BadRequest(ModelState);
            }
            var registrarEntry = receipt.ToRegistrarEntry();

            // Legacy clients get the old response shape, which also needs the shift the receipt
            // belongs to. In that case the extension record and the user are never loaded.
            if (requestData.IsNeedToUseConvertors)
            {
                var shift = await _shiftExtraService.GetShiftById(receipt.ShiftId, companyId);
                return Ok(BackwardCompatibilityConvertor.ToOldGetReceipt(receipt, shift, registrarEntry));
            }

            // The extension record may be missing, so the email address falls back to null.
            // TinName comes from the user whose id is in the token, not from the receipt.
            var extensions = await _receiptExtensionsService.GetReceiptExtensions(requestData.ReceiptFiscalNumber, companyId);
            var user = await _userManager.FindByIdAsync(GetUserId(Request));

            var receiptExtended = new ReceiptExtended
            {
                Receipt = registrarEntry,
                RecipientEmailAddress = extensions?.RecipientEmailAddress,
                TinName = user.TinName
            };
            return Ok(receiptExtended);
        }

        [HttpPost("Get/v2")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetV2([FromBody] GetReceiptModel requestData)
        {
            // Same company scoping and Z report rejection as Get, but the registrar entry is
            // returned without any extensions or user data.
            var companyId = string.IsNullOrWhiteSpace(requestData.CompanyId.ToString()) ? CompanyId : requestData.CompanyId.ToString();
            _prroStorage.SetCompanyId(companyId);
            var receipt = await _prroStorage.GetReceiptByFiscalNumber(requestData.PrroFiscalNumber, requestData.ReceiptFiscalNumber);
            if (receipt == null)
            {
                ModelState.AddModelError("ReceiptNotFound", "Чек не знайдено");
                return BadRequest(ModelState);
            }
            if (receipt.Type == XmlEntityType.ZReport)
            {
                ModelState.AddModelError("DocumentIsNotReceipt", "Неможливо отримати документ " + requestData.ReceiptFiscalNumber + ". Тип документа звіт");
                return BadRequest(ModelState);
            }
            var registrarEntry = receipt.ToRegistrarEntry();
            return Ok(registrarEntry);
        }

        [HttpPost("GetTxt")]
        [Produces("application/json")] // the UI reads it as a JSON string; with no Accept header a bare string would go as text/plain
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetTxt([FromBody] GetVisualReceiptModel requestData)
        {
            var companyId = string.IsNullOrWhiteSpace(requestData.CompanyId.ToString()) ? CompanyId : requestData.CompanyId.ToString();
            _prroStorage.SetCompanyId(companyId);
            var receipt = await _prroStorage.GetReceiptByFiscalNumber(requestData.PRROFiscalNumber, requestData.ReceiptFiscalNumber);
            if (receipt == null)
            {
                ModelState.AddModelError("ReceiptNotFound", "Чек не знайдено");
                return BadRequest(ModelState);
            }
            if (receipt.Type == XmlEntityType.ZReport)
            {
                ModelState.AddModelError("DocumentIsNotReceipt", "Неможливо отримати документ " + requestData.ReceiptFiscalNumber + ". Тип документа звіт");
                return BadRequest(ModelState);
            }
            var registrarEntry = receipt.ToRegistrarEntry();

            var builder = new ReceiptTxtBuilder();
            var extensions = await _receiptExtensionsService.GetReceiptExtensions(requestData.ReceiptFiscalNumber, requestData.CompanyId?.ToString() ?? CompanyId);
            var user = await _userManager.FindByIdAsync(GetUserId(Request));

            var extended = new ReceiptExtended
            {
                Receipt = registrarEntry,
                RecipientEmailAddress = extensions?.RecipientEmailAddress,
                TinName = user.TinName
            };
            var settings = await _storeSettingsService.Get(requestData.CompanyId?.ToString() ?? CompanyId);

            // The text layout depends on the store settings and on the requested paper width.
            var txt = builder.GetTxtReceipt(extended, settings, requestData.PaperWidth);

            return Ok(txt);
        }

        [HttpPost("GetJpg")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetJpg([FromBody] GetVisualReceiptModel requestData)
        {
            var companyId = string.IsNullOrWhiteSpace(requestData.CompanyId.ToString()) ? CompanyId : requestData.CompanyId.ToString();
            _prroStorage.SetCompanyId(companyId);
            var receipt = await _prroStorage.GetReceiptByFiscalNumber(requestData.PRROFiscalNumber, requestData.ReceiptFiscalNumber);
            if (receipt == null)
            {
                ModelState.AddModelError("ReceiptNotFound", "Чек не знайдено");
                return BadRequest(ModelState);
            }
            if (receipt.Type == XmlEntityType.ZReport)
            {
                ModelState.AddModelError("DocumentIsNotReceipt", "Неможливо отримати документ " + requestData.ReceiptFiscalNumber + ". Тип документа звіт");
                return BadRequest(ModelState);
            }
            var registrarEntry = receipt.ToRegistrarEntry();

            // Here TinName is passed to the builder directly instead of being set on
            // ReceiptExtended as in GetTxt.
            var builder = new ReceiptJpgBuilder();
            var extensions = await _receiptExtensionsService.GetReceiptExtensions(requestData.ReceiptFiscalNumber, requestData.CompanyId?.ToString() ?? CompanyId);
            var extended = new ReceiptExtended
            {
                Receipt = registrarEntry,
                RecipientEmailAddress = extensions?.RecipientEmailAddress
            };
            var settings = await _storeSettingsService.Get(requestData.CompanyId?.ToString() ?? CompanyId);
            var user = await _userManager.FindByIdAsync(GetUserId(Request));

            // The receipt is first built as HTML and then rasterized to JPEG at the same paper
            // width, so the layout and the image width match.
            var html = builder.BuildReceipt(extended, settings, requestData.PaperWidth, user.TinName);
            byte[] image = WkhtmltoxWrapper.CreateImage(requestData.PaperWidth, html, _logger);
            return File(image, "image/jpg");
        }

        [HttpPost("GetByFilter")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetByFilter(FilterReceiptsModel filter)
        {
            // The request is refused only when neither the filter nor the token carries a company.
            // A blank filter value is then replaced with the token's company before the service
            // call.
            if (filter.CompanyId == null && CompanyId == null)
            {
                ModelState.AddModelError("InvalidCompanyId", "Некоректний ідентифікатор компанії");
                return BadRequest(ModelState);
            }
            if (string.IsNullOrWhiteSpace(filter.CompanyId))
                filter.CompanyId = CompanyId;
            var resultModel = await _receiptExtraService.GetByFilter(filter);

            return Ok(resultModel);
        }

        [HttpPost("GetByFilter/v2")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetInternalReceiptsByFilter(FilterReceiptsModel filter)
        {
            // Same company checks and fallback as GetByFilter; only the service method used to
            // query differs.
            if (filter.CompanyId == null && CompanyId == null)
            {
                ModelState.AddModelError("InvalidCompanyId", "Некоректний ідентифікатор компанії");
                return BadRequest(ModelState);
            }
            if (string.IsNullOrWhiteSpace(filter.CompanyId))
                filter.CompanyId = CompanyId;
            var resultModel = await _receiptExtraService.GetInternalReceiptsByFilter(filter);

            return Ok(resultModel);
        }

        [HttpPost("GetJpgByFilter")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetJpgByFilter(FilterReceiptsModel filter)
        {
            // Refuses to start while a previous background export still holds the flag. The flag
            // is raised inside the background task rather than here.
            if (InProgress)
            {
                ModelState.AddModelError("FilesAlreadyCreating", "Вивантаження даних вже проводиться");
                return BadRequest(ModelState);
            }
            if (filter.CompanyId == null && CompanyId == null)
            {
                ModelState.AddModelError("InvalidCompanyId", "Некоректний ідентифікатор компанії");
                return BadRequest(ModelState);
            }
            if (string.IsNullOrWhiteSpace(filter.CompanyId))
                filter.CompanyId = CompanyId;

            var user = await _userManager.FindByIdAsync(GetUserId(Request));

            // The folder name is the current tick count, so it is all digits.
            // ResolveExportDirectory requires exactly that when the name comes back in
            // DownloadFile.
            var tempDirectoryName = DateTime.Now.Ticks.ToString();
            var destination = Path.Combine(Directory.GetCurrentDirectory(), tempDirectoryName);

            // Progress is reset before the task starts, so GetProgress reports 0 percent from the
            // moment this call returns.
            Progress = new ProgressStatusModel
            {
                StatusProgress = 0,
                StatusMessage = "Створення чеків"
            };

            // The export is started without awaiting it, and the folder name returned here is the
            // only handle for DownloadFile. Failures show up only as an Error status in Progress.
            Task.Run(() => LoadReceiptsByFilterToFolder(filter, destination, user));

            return Ok(tempDirectoryName);
        }

        [HttpGet("DownloadFile")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> DownloadFile(string path)
        {
            if (InProgress)
            {
                ModelState.AddModelError("FilesCreating", "Вивантаження даних ще проводиться");
                return BadRequest(ModelState);
            }
            // Quotes are stripped so a folder name copied from a JSON string response, such as
            // "\"638400000000000000\"", still resolves. Any other name resolves to null and is
            // rejected.
            path = ResolveExportDirectory(path.Replace("\"", string.Empty));
            if (path == null || !Directory.Exists(path))
            {
                ModelState.AddModelError("FileNotFound", "Вивантаження даних вже проводиться");
                return BadRequest(ModelState);
            }
            var directoryInfo = new DirectoryInfo(path);
            var files = directoryInfo.GetFiles();
            await using var ms = new MemoryStream();
            // leaveOpen is true so the memory stream survives when the archive is disposed.
            // Disposing the archive at the end of this block finishes it before ToArray reads the
            // bytes.
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    zip.CreateEntryFromFile(file.FullName, file.Name);
                }
            }
            // The folder is deleted once it has been zipped, so each export can be downloaded only
            // once, and a second request fails the existence check. The download name is the bare
            // folder name.
            Directory.Delete(path, true);
            return File(ms.ToArray(), "application/zip", directoryInfo.Name);
        }

        /// <summary>
        /// Returns the full path only when it points at a folder directly under the current
        /// directory whose name parses as a long; otherwise it returns null. For example, with base
        /// /app, "123" gives /app/123, "../123" gives /123 whose parent is not /app, "sub/123" has
        /// parent /app/sub, and "abc" does not parse, so the last three all give null.
        /// </summary>
        private static string ResolveExportDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;
            // Trailing separators are trimmed from both paths so "123/" resolves like "123" and
            // the parent comparison is made on equal terms. The comparison is ordinal and so
            // case-sensitive.
            var baseDirectory = Path.GetFullPath(Directory.GetCurrentDirectory())
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(Path.Combine(baseDirectory, path))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var parent = Path.GetDirectoryName(fullPath);
            if (parent == null || !string.Equals(parent, baseDirectory, StringComparison.Ordinal))
                return null;
            return long.TryParse(Path.GetFileName(fullPath), out _) ? fullPath : null;
        }

        [HttpGet("GetProgress")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        public async Task<IActionResult> GetProgress()
        {
            return Ok(Progress);
        }

        private async Task LoadReceiptsByFilterToFolder(FilterReceiptsModel filter, string destination, AppIdentityUser user)
        {
            try
            {
                // A second check inside the task stops it from running next to an export that is
                // already in progress; in that case it returns without touching the folder.
                if (InProgress)
                    return;

                InProgress = true;

                if (!Directory.Exists(destination))
                    Directory.CreateDirectory(destination);

                // Paging is overridden so that every matching document is exported, not just one
                // page.
                filter.Skip = 0;
                filter.Take = Int32.MaxValue;

                var settings = await _storeSettingsService.Get(filter.CompanyId);
                var resultModel = (await _prroStorage.GetReceiptsByFilter(filter)).ToList();
                _prroStorage.SetCompanyId(filter.CompanyId);

                var builder = new ReceiptJpgBuilder();
                var reportBuilder = new ReportBuilder();
                var html = string.Empty;

                for (int i = 0; i < resultModel.Count; i++)
                {
                    // Percent is computed before the item is processed, so it runs from 0 up to
                    // just under 100; with 8 documents and i = 3 it is 37.5, truncated to 37. An
                    // empty result skips the loop, and no division takes place.
                    Progress.StatusProgress = (int)((decimal)i / resultModel.Count * 100);
                    var receipt = resultModel[i];
                    var registrarEntry = receipt.ToRegistrarEntry();
                    // A Z report is rendered as a shift report. Its receipts are taken only from
                    // this filtered result set, matched by shift id, so a receipt that fell
                    // outside the filter does not appear in the report.
                    if (registrarEntry.Head.IsZReport)
                    {
                        // The cast requires the injected storage to be a PrroSqLiteStorage. If it
                        // is not, the cast throws and the catch below marks the export as Error.
                        var shift = await ((PrroSqLiteStorage)_prroStorage).GetShiftByReceiptFiscalNumber(registrarEntry.Head.FiscalNumber);
                        var receiptsByShift = resultModel.Where(x => x.ShiftId == shift.Id && x.Type != XmlEntityType.ZReport).Select(r => r.ToRegistrarEntry())
                            .Cast<Prro.Documents.Models.Receipt.ReceiptBase>().ToList();
                        html = reportBuilder.BuildReport(registrarEntry, shift, receiptsByShift, settings, PaperWidth.Width80, true, user.TinName);
                    }
                    else
                        html = builder.BuildReceipt(new ReceiptExtended { Receipt = registrarEntry }, settings, PaperWidth.Width80, user.TinName);
                    // The file name is the fiscal number, a hyphen, then the creation time as
                    // day.month.year.hour.minute. Two documents with the same fiscal number and
                    // minute would write to the same file.
                    var filePath = Path.Combine(destination, $"{receipt.FiscalNumber}-{receipt.CreatedAt:dd.MM.yyyy.HH.mm}.jpg");
                    byte[] image = WkhtmltoxWrapper.CreateImage(PaperWidth.Width80, html, _logger);
                    await System.IO.File.WriteAllBytesAsync(filePath, image);
                }

                // Done is set only after every file has been written. Any exception stops the loop
                // and reports Error, leaving the files already written in the folder.
                Progress.StatusType = RestoreStatusType.Done;
            }
            catch (Exception)
            {
                Progress.StatusType = RestoreStatusType.Error;
            }
            finally
            {
                // The flag is cleared on both success and failure, so DownloadFile and new exports
                // are unblocked either way.
                InProgress = false;
            }
        }

        [HttpPost("Search")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken)]
        [Microsoft.AspNetCore.Mvc.ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> Search(SearchReceiptModel search)
        {
            // The search text is used as a fragment of the fiscal number, with paging opened up to
            // return every match, and only the receipt list is sent back.
            var resultModel =
                await _receiptExtraService.GetInternalReceiptsByFilter(new FilterReceiptsModel
                { FiscalNumberPart = search.OrderTaxNum, Skip = 0, Take = int.MaxValue, CompanyId = search.CompanyId.ToString() });
            return Ok(resultModel.Receipts);
        }

        [HttpPost("Storno")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken,
            TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> StornoReceipt([FromHeader]string fiscalNumber)
        {
            _logger.LogDebug("Request: " + fiscalNumber);
            // The last receipt is looked up on the current registrar's own fiscal number, so only
            // the most recent document on this registrar can be cancelled, and it must match the
            // number given in the header.
            _prroStorage.SetCompanyId(CompanyId);
            var currentState = Registrar.GetCurrentState();
            var receiptForStorno = await ((PrroSqLiteStorage)_prroStorage).GetLastReceiptByPrroFiscalNumber(currentState.PrroFiscalNumber);
            if (receiptForStorno == null)
                throw new Exception("Чек з фіскальним номером " + fiscalNumber + " не знайдено");
            if (!receiptForStorno.FiscalNumber.Equals(fiscalNumber))
                throw new Exception("Чек з фіскальним номером " + fiscalNumber + " не є останнім чеком за зміну");
            if (receiptForStorno.Canceled)
                throw new Exception("Чек з фіскальним номером " + fiscalNumber + " вже сторновно");
            // Only sales, refunds, service deposits, service issues and cash withdrawals can be
            // reversed; any other document type is refused.
            if (receiptForStorno.Type != XmlEntityType.Receipt && 
                receiptForStorno.Type != XmlEntityType.RefundReceipt &&
                receiptForStorno.Type != XmlEntityType.ServiceDeposit && 
                receiptForStorno.Type != XmlEntityType.ServiceIssue && 
                receiptForStorno.Type != XmlEntityType.CashWithdrawal)
                throw new Exception($"Неможливо сторнувати чек з типом {receiptForStorno.Type}");
            // The shift check runs after the receipt checks, so a closed shift is reported as a
            // bad request only when the receipt itself qualifies.
            if (Registrar.GetCurrentState().CurrentShiftState == ShiftState.Closed)
            {
                ModelState.AddModelError("Shift", "Зміна повинна бути відкритою");
                return BadRequest(ModelState);
            }

            var res = await Registrar.CancelReceiptByFiscalNumber(fiscalNumber);
            return Ok(res);
        }

        [HttpPost("CashWithdrawal")]
        [Authorize(AuthenticationSchemes = "Bearer")]
        [TokenAuthorizationFilter(TokenAuthorizationFilter.Action.ValidateToken,
            TokenAuthorizationFilter.Action.HasInstance)]
        public async Task<IActionResult> CashWithdrawal([FromBody] CreateReceiptModel cashWithdrawal)
        {
            // The withdrawal model goes to the registrar unchanged, with no shift check or
            // validation in this controller.
            var res = await Registrar.CashWithdrawal(cashWithdrawal);
            return Ok(res);
        }

        private async Task<string> CreateReceipt(CreateReceiptExtended createReceiptExtended)
        {
            // Validation runs before the registrar call, so an invalid request never produces a
            // fiscal number.
            _receiptExtraService.ValidateReceipt(createReceiptExtended);

            var receiptFiscalNumber = await Registrar.CreateReceipt(createReceiptExtended);

            if (createReceiptExtended.IsNeedToSendReceiptFile)
            {
                // The saved receipt is reloaded by the registrar's fiscal number and the new
                // receipt number, so the mail contains the fiscalized document rather than the
                // request. The mail is rendered at 53 mm width.
                var mailMessage = await _messageSenderService.GenerateMailAsync(new ReceiptExtended
                {
                    RecipientEmailAddress = createReceiptExtended.RecipientEmailAddress,
                    Receipt = await Registrar.GetReceiptByFiscalNumber(Registrar.CurrentRegistrarInfo.FiscalNumber,
                        receiptFiscalNumber)
                }, PaperWidth.Width53, CompanyId);
                await _messageSenderService.SendEmail(mailMessage, CompanyId);
            }

            // The recipient address is stored even when no mail was sent, and possibly as null. It
            // is written only after the mail step has completed, so a failed send leaves the
            // receipt with no extension record.
            await _receiptExtensionsService.SaveReceiptExtensions(receiptFiscalNumber,
                new ReceiptExtendedInfo
                {
                    RecipientEmailAddress = createReceiptExtended.RecipientEmailAddress
                }, CompanyId);

            return receiptFiscalNumber;
        }

        private async Task<string> RefundReceipt(RefundReceiptExtended refundReceiptExtended)
        {
            // The current cash value is read before validation and passed to it together with the
            // registrar's fiscal number and the company.
            var cashCurrentValue = await Registrar.GetCashCurrentValue();
            await _receiptExtraService.ValidateRefundReceipt(refundReceiptExtended,
                Registrar.CurrentRegistrarInfo.FiscalNumber, cashCurrentValue, CompanyId);

            var receiptFiscalNumber = await Registrar.RefundReceipt(refundReceiptExtended);
            // Same mail and extension steps as CreateReceipt, applied to the refund's new fiscal
            // number.
            if (refundReceiptExtended.IsNeedToSendReceiptFile)
            {
                var mailMessage = await _messageSenderService.GenerateMailAsync(new ReceiptExtended
                {
                    RecipientEmailAddress = refundReceiptExtended.RecipientEmailAddress,
                    Receipt = await Registrar.GetReceiptByFiscalNumber(Registrar.CurrentRegistrarInfo.FiscalNumber,
                        receiptFiscalNumber)
                }, PaperWidth.Width53, CompanyId);
                await _messageSenderService.SendEmail(mailMessage, CompanyId);
            }

            await _receiptExtensionsService.SaveReceiptExtensions(receiptFiscalNumber,
                new ReceiptExtendedInfo
                {
                    RecipientEmailAddress = refundReceiptExtended.RecipientEmailAddress
                }, CompanyId);

            return receiptFiscalNumber;
        }
    }
}
