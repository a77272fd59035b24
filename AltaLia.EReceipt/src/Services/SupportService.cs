using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using AltaLia.EReceipt.DataAccess.Identity;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.FilteringModels;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.Utils;
using AltaLia.EuSignCpWrapper;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Documents.Utils;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;

namespace AltaLia.EReceipt.Services
{
    /// <summary>
    /// Support staff's repairs of a register's documents that are not yet sent to the fiscal server
    /// (made offline): they are created, changed, renumbered, re-dated or deleted here. A changed
    /// document is signed again, and so is every unsent document after it, since each carries the
    /// hash of the one before it.
    /// </summary>
    public class SupportService
    {
        private readonly SupportSqLiteStorage _supportStorage;
        private readonly IPrroStorage _storage;
        private readonly PrivateKeysService _privateKeysService;
        private readonly UserManager<AppIdentityUser> _userManager;
        private readonly IProgramRegistrar _programRegistrar;

        public SupportService(SupportSqLiteStorage supportStorage, IPrroStorage storage, PrivateKeysService privateKeysService,
            UserManager<AppIdentityUser> userManager, IProgramRegistrar programRegistrar)
        {
            _supportStorage = supportStorage;
            _storage = storage;
            _privateKeysService = privateKeysService;
            _userManager = userManager;
            _programRegistrar = programRegistrar;
        }

        /// <summary>
        /// New fiscal numbers for the unsent documents of an offline session, in order from the
        /// offline local number given.
        /// </summary>
        public class ChangeUnuploadedReceiptFiscalNumber
        {
            public Guid CompanyId { get; set; }
            public long PrroFiscalNumber { get; set; }
            public long OfflineSessionId { get; set; }
            public long LocalNumber { get; set; }
            public long OfflineSeed { get; set; }
        }

        #region Receipts

        public async Task<List<SupportReceiptModel>> GetAllReceiptsByFilter(SupportFilterModel filter) =>
            ToSupportReceipts(await _supportStorage.GetReceiptsByFilter(filter));

        public Task<int> GetReceiptsCountByFilter(SupportFilterModel filter) => _supportStorage.GetReceiptsCountByFilter(filter);

        public async Task<List<SupportReceiptModel>> GetReceiptsBySearchText(string searchText, string companyId) =>
            ToSupportReceipts(await _supportStorage.GetReceiptsBySearchText(searchText, companyId));

        public async Task<IRegistrarEntry> GetReceipt(GetSupportReceipt model) =>
            (await Storage(model.CompanyId.ToString()).GetReceiptByFiscalNumber(model.FiscalPrroNumber, model.FiscalNumber))?.ToRegistrarEntry();

        public async Task<SupportReceiptModel> GetReceiptByFiscalNumber(GetSupportReceipt model)
        {
            var receipt = await Storage(model.CompanyId.ToString()).GetReceiptByFiscalNumber(model.FiscalPrroNumber, model.FiscalNumber);
            return receipt == null ? null : ToSupportReceipts(new[] { receipt }).Single();
        }

        /// <summary>
        /// Adds a document to the register's unsent ones, signed with the user's key: a Z report
        /// of the shift chosen, else a check of the type and subtype given, in the shift of the
        /// offline session's documents.
        /// </summary>
        public async Task<string> CreateDocument(CreateSupportReceiptModel model)
        {
            var companyId = model.CompanyId.ToString();
            var user = await _userManager.FindByIdAsync(model.UserId);
            var prroFiscalNumber = model.FiscalNumberPrro ?? user.ProgramRegistrarFiscalNumber ?? 0;
            dynamic head = model.RegistrarEntry.Head;
            head.FiscalrroNumber = prroFiscalNumber;
            head.Offline = true;
            if (model.RegistrarEntry is ReceiptBase check)
                (check.Head.DocumentType, check.Head.DocumentSubType, check.Head.RefundNumber) =
                    (model.DocumentType, model.CheckDocumentSubType, model.RefundNumber ?? check.Head.RefundNumber);

            var unsent = await _supportStorage.GetNotUploadedReceiptByPrroFiscalNumber(prroFiscalNumber, companyId);
            var shiftId = model.ShiftId ?? unsent.LastOrDefault(r => r.OfflineSessionId == model.OfflineSessionId)?.ShiftId
                ?? (await Storage(companyId).GetLastShiftForPrro(prroFiscalNumber))?.Id ?? Guid.Empty;
            var receipt = ProgramRegistrar.ToEntity(model.RegistrarEntry, shiftId, user.PrivateKeySerialNumber);
            receipt.OfflineSessionId = model.OfflineSessionId;
            if (!await Storage(companyId).SaveReceipt(receipt))
                throw new Exception($"Помилка збереження документа {receipt.FiscalNumber}");

            await Resign(companyId, prroFiscalNumber, receipt.FiscalNumber, _ => { });
            return receipt.FiscalNumber;
        }

        /// <summary>
        /// Replaces an unsent document with the one given (found by its fiscal number); false when
        /// there is no such unsent document.
        /// </summary>
        public async Task<bool> UpdateReceipt(IRegistrarEntry registrarEntry, string companyId)
        {
            var head = registrarEntry.Head;
            return await Resign(companyId, head.FiscalrroNumber, head.FiscalNumber, documents => documents[0].Entry = registrarEntry);
        }

        /// <summary>
        /// Deletes a document that is not sent yet; the one after it then takes the hash the deleted
        /// one carried. True when it was deleted.
        /// </summary>
        public async Task<bool> DeleteReceipt(GetSupportReceipt model)
        {
            var companyId = model.CompanyId.ToString();
            var unsent = await _supportStorage.GetNotUploadedReceiptByPrroFiscalNumber(model.FiscalPrroNumber, companyId);
            var index = unsent.FindIndex(r => r.FiscalNumber == model.FiscalNumber);
            if (index < 0 || !await _supportStorage.DeleteNotUploadedReceipt(model.FiscalNumber, model.FiscalPrroNumber, companyId))
                return false;

            if (index + 1 < unsent.Count)
                await Resign(companyId, model.FiscalPrroNumber, unsent[index + 1].FiscalNumber, _ => { },
                    (string)((dynamic)unsent[index].ToRegistrarEntry().Head).PreviousDocumentHash);
            return true;
        }

        public Task<bool> SetNotUploadedReceipt(GetSupportReceipt model) =>
            _supportStorage.SetReceiptUploadedToFalse(model.FiscalNumber, model.CompanyId.ToString());

        /// <summary>
        /// Sets the date and time of the register's unsent documents whose order numbers are in the
        /// range: the first gets the time given, each next one a step (Cycle hours, minutes or
        /// seconds) later.
        /// </summary>
        public async Task ChangeDocumentsTimestamp(ChangeDocumentsTimestampModel model)
        {
            var range = (await _supportStorage.GetNotUploadedDocumentsByFilter(model)).OrderBy(r => r.OrderNumber).ToList();
            if (range.Count == 0)
                throw new Exception("Невідправлених документів у вказаному діапазоні не знайдено");

            var step = model.CycleType switch
            {
                CycleType.Hours => TimeSpan.FromHours(model.Cycle),
                CycleType.Minutes => TimeSpan.FromMinutes(model.Cycle),
                CycleType.Seconds => TimeSpan.FromSeconds(model.Cycle),
                _ => TimeSpan.Zero
            };
            await Resign(model.CompanyId.ToString(), model.PrroFiscalNumber, range[0].FiscalNumber, documents =>
            {
                foreach (var document in documents.Where(d => range.Any(r => r.Id == d.Receipt.Id)))
                {
                    dynamic head = document.Entry.Head;
                    head.Date = head.Time = model.InitialTimestamp + step * range.FindIndex(r => r.Id == document.Receipt.Id);
                }
            });
        }

        /// <summary>
        /// Renumbers the unsent documents of the offline session: order numbers from OrderNumber,
        /// and when asked, offline fiscal numbers from LocalNumber with the session's seed; the first
        /// takes the previous document's hash given. All are signed again with the user's key and,
        /// when asked, sent.
        /// </summary>
        public async Task<bool> UpdateReceiptNumber(UpdateReceiptNumber model)
        {
            var user = await _userManager.FindByIdAsync(model.UserId);
            var companyId = user.CompanyId.ToString();
            var first = (await _supportStorage.GetNotUploadedReceiptByPrroFiscalNumber(model.FiscalNumberPrro, companyId))
                .FirstOrDefault(r => r.OfflineSessionId == model.OfflineSessionId);
            if (first == null) return false;

            await Resign(companyId, model.FiscalNumberPrro, first.FiscalNumber, documents =>
            {
                var session = documents.Where(d => d.Receipt.OfflineSessionId == model.OfflineSessionId).ToList();
                for (var i = 0; i < session.Count; i++)
                {
                    dynamic head = session[i].Entry.Head;
                    if (model.OrderNumber.HasValue) head.OrderNumber = model.OrderNumber.Value + i;
                    if (model.IsNeedChangeFiscalNumberBeforeResign && model.LocalNumber.HasValue)
                        head.FiscalNumber = OfflineFiscalNumber(model.OfflineSessionId, model.LocalNumber.Value + i, model.OfflineSeed ?? 0,
                            model.FiscalNumberPrro, (long)head.OrderNumber);
                }
            }, model.PreviousDocumentHash, user.PrivateKeySerialNumber);

            if (model.IsNeedToSendReceipts)
                await SendReceipts(new SendReceipt { FiscalNumberPrro = model.FiscalNumberPrro, UserId = model.UserId });
            return true;
        }

        public async Task UpdateUnuploadReceiptsFiscalNumbers(ChangeUnuploadedReceiptFiscalNumber model)
        {
            var companyId = model.CompanyId.ToString();
            var first = (await _supportStorage.GetNotUploadedReceiptByPrroFiscalNumber(model.PrroFiscalNumber, companyId))
                .FirstOrDefault(r => r.OfflineSessionId == model.OfflineSessionId);
            if (first == null) return;

            await Resign(companyId, model.PrroFiscalNumber, first.FiscalNumber, documents =>
            {
                var session = documents.Where(d => d.Receipt.OfflineSessionId == model.OfflineSessionId).ToList();
                for (var i = 0; i < session.Count; i++)
                {
                    dynamic head = session[i].Entry.Head;
                    head.FiscalNumber = OfflineFiscalNumber(model.OfflineSessionId, model.LocalNumber + i, model.OfflineSeed,
                        model.PrroFiscalNumber, (long)head.OrderNumber);
                }
            });
        }

        /// <summary>
        /// Sends the register's unsent documents to the fiscal server as its offline package,
        /// through the register signed in with the user's key.
        /// </summary>
        public async Task SendReceipts(SendReceipt model)
        {
            using var registrar = await Registrar(model.UserId, model.FiscalNumberPrro);
            await registrar.SetManualOfflineMode(false);
        }

        #endregion

        #region Z report

        /// <summary>
        /// Sums the shift's checks into its unsent Z report again; the report is changed (and
        /// signed again) when its totals differ, or always when forced. False when the shift has no
        /// unsent Z report or nothing changed.
        /// </summary>
        public async Task<bool> UpdateZReportIfNeeded(Guid shiftId, string companyId, bool isForce)
        {
            var receipts = (await Storage(companyId).GetReceiptsByShift(shiftId)).ToList();
            var zReport = receipts.FirstOrDefault(r => r.Type == XmlEntityType.ZReport && !r.Uploaded);
            if (zReport == null) return false;

            var report = (ZReportContent)zReport.ToRegistrarEntry();
            ProgramRegistrar.SetTotals(report, receipts);
            if (!isForce && XmlConvertor.Serialize(report) == zReport.Xml) return false;

            return await Resign(companyId, zReport.PrroFiscalNumber, zReport.FiscalNumber, documents => documents[0].Entry = report);
        }

        #endregion

        #region Offline, shifts, register state

        public async Task<List<OfflineSession>> GetAllOfflineSessions(GetOfflineSessionsModel model) =>
            (await _supportStorage.GetOfflineSessions(model)).Select(id => new OfflineSession { OfflineSessionId = id }).ToList();

        /// <summary>
        /// The user's manual offline flag, and the manual offline mode of the user's register: the live
        /// registrar given for it switches at once, else the register takes the stored mode at its start.
        /// User ids are kept in upper case.
        /// </summary>
        public async Task<bool> SetManualOffline(SetManualOffline model, Func<long?, IProgramRegistrar> liveRegistrar = null)
        {
            model.UserId = model.UserId?.ToUpperInvariant();
            var registrar = liveRegistrar?.Invoke((await _userManager.FindByIdAsync(model.UserId))?.ProgramRegistrarFiscalNumber);
            if (registrar != null) await registrar.SetManualOfflineMode(model.IsOffline);
            return await _supportStorage.SetManualOffline(model);
        }

        public async Task<List<ShiftEntity>> GetAllShifts(long fiscalNumber, string companyId) =>
            (await _supportStorage.GetAllShiftsByPrroFiscalNumber(fiscalNumber, companyId)).ToList();

        public async Task<PrroStateEntity> GetPRROStateFromStorage(GetPrroState model)
        {
            var companyId = model.CompanyId?.ToString() ?? (await _userManager.FindByIdAsync(model.UserId))?.CompanyId?.ToString();
            return await Storage(companyId).GetPrroStateByFiscalNumber(model.FiscalNumberPrro);
        }

        /// <summary>
        /// The register's state as the fiscal server tells it, asked whatever the register's mode.
        /// </summary>
        public async Task<PrroStateEntity> GetPRROStateFromTax(GetPrroState model)
        {
            using var registrar = await Registrar(model.UserId, model.FiscalNumberPrro);
            return await registrar.GetStateFromServer();
        }

        #endregion

        #region Signing

        /// <summary>
        /// Changes the register's unsent documents from the one with the fiscal number given to the
        /// last, then writes each of them again: it takes the hash of the document before it (the
        /// first keeps its own, unless one is given) and is signed with its own key, or the one
        /// given. False when the document is not among the unsent ones.
        /// </summary>
        private async Task<bool> Resign(string companyId, long prroFiscalNumber, string fiscalNumber, Action<List<SupportDocument>> change,
            string previousHash = null, string serialNumber = null)
        {
            var unsent = await _supportStorage.GetNotUploadedReceiptByPrroFiscalNumber(prroFiscalNumber, companyId);
            var documents = unsent.SkipWhile(r => r.FiscalNumber != fiscalNumber)
                .Select(r => new SupportDocument { Receipt = r, OldFiscalNumber = r.FiscalNumber, Entry = r.ToRegistrarEntry() }).ToList();
            if (documents.Count == 0) return false;

            change(documents);
            previousHash ??= ((dynamic)documents[0].Entry.Head).PreviousDocumentHash;
            foreach (var document in documents)
            {
                dynamic head = document.Entry.Head;
                head.PreviousDocumentHash = previousHash;
                var receipt = document.Receipt;
                receipt.Xml = XmlConvertor.Serialize(document.Entry);
                var xml = Encoding.UTF8.GetBytes(receipt.Xml);
                receipt.SignedXml = await Sign(companyId, serialNumber ?? receipt.PrivateKeySerialNumber, xml);
                receipt.Hash = Convert.ToHexString(SHA256.HashData(xml)).ToLowerInvariant();
                (receipt.FiscalNumber, receipt.OrderNumber, receipt.CreatedAt) =
                    (document.Entry.Head.FiscalNumber, document.Entry.Head.OrderNumber, document.Entry.Head.Date.Date + document.Entry.Head.Time.TimeOfDay);
                await _supportStorage.UpdateReceiptByOldFiscalNumber(receipt, document.OldFiscalNumber, companyId);
                previousHash = receipt.Hash;
            }

            return true;
        }

        private async Task<byte[]> Sign(string companyId, string serialNumber, byte[] data)
        {
            var key = await _privateKeysService.Get(serialNumber, companyId) ?? throw new Exception($"Ключ {serialNumber} не знайдено");
            var library = EuSignCpLibraryFactory.Create();
            try
            {
                if (library.ReadPrivateKey(key.Path, key.PasswordHash, CAInformation.Instance.Cas?.FirstOrDefault(c => c.Index == key.CertificateAuthorityId)) == null)
                    throw new Exception("Помилка зчитування ключа підпису");
                return library.Sign(data);
            }
            finally
            {
                library.UnloadPrivateKey();
            }
        }

        /// <summary>
        /// Fiscal number of an offline document: {session}.{offline local number}.{control}, the
        /// control part made from the session's seed as the register makes it.
        /// </summary>
        private static string OfflineFiscalNumber(long offlineSessionId, long localNumber, long offlineSeed, long prroFiscalNumber, long orderNumber) =>
            $"{offlineSessionId}.{localNumber}.{ProgramRegistrar.OfflineControlNumber(offlineSeed, prroFiscalNumber, orderNumber)}";

        /// <summary>
        /// The register signed in with the user's key and set to the fiscal number given (it reads
        /// the register's state from the fiscal server).
        /// </summary>
        private async Task<IProgramRegistrar> Registrar(string userId, long fiscalNumber)
        {
            var user = await _userManager.FindByIdAsync(userId) ?? throw new Exception("Користувача не знайдено");
            var companyId = user.CompanyId.ToString();
            var key = await _privateKeysService.Get(user.PrivateKeySerialNumber, companyId);
            if (key == null || !ProgramRegistrarUtils.ProgramRegistrarLogin(key, _programRegistrar))
                throw new Exception("Помилка зчитування ключа підпису");

            var (businessUnit, prroInfo) = (await _programRegistrar.GetBusinessUnits(companyId)).FindBusinessUnitAndRegistrar(fiscalNumber);
            if (prroInfo == null)
                throw new Exception($"Користувач не має доступу до ПРРО {fiscalNumber}");
            await _programRegistrar.Initialize(new ProgramRegistrarInitParameters
            {
                CompanyId = companyId,
                BusinessUnit = businessUnit,
                Information = prroInfo,
                TaxDefinitions = user.TaxDefinitions,
                UserId = userId
            });
            return _programRegistrar;
        }

        #endregion

        private IPrroStorage Storage(string companyId)
        {
            _storage.SetCompanyId(companyId);
            return _storage;
        }

        private static List<SupportReceiptModel> ToSupportReceipts(IEnumerable<ReceiptEntity> receipts) =>
            receipts.Select(r => new SupportReceiptModel { Document = r.ToRegistrarEntry(), Uploaded = r.Uploaded, ShiftId = r.ShiftId, CreatedAt = r.CreatedAt }).ToList();

        private class SupportDocument
        {
            public ReceiptEntity Receipt { get; set; }
            public string OldFiscalNumber { get; set; }
            public IRegistrarEntry Entry { get; set; }
        }
    }
}
