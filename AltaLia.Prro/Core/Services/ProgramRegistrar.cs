using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using AltaLia.EuSignCpWrapper;
using AltaLia.EuSignCpWrapper.Entities.Interfaces;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Exceptions;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.PeriodicReport;
using AltaLia.Prro.Core.Models.Receipt;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Exceptions;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ServerResponse.AvailableBusinessUnits;
using AltaLia.Prro.Documents.Models.ServerResponse.PrroState;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Documents.Utils;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.PrroInfo;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;
using Microsoft.Extensions.Configuration;

namespace AltaLia.Prro.Core.Services;

/// <summary>
/// The software register. It signs with a key file read through the signing library and talks to
/// the fiscal server at the setting "FiscalServer:Url" (read at each call): commands go as signed
/// JSON to {Url}/cmd and are answered with JSON; documents (CHECK, ZREP) go as signed XML to
/// {Url}/doc and are answered with a signed TICKET carrying the fiscal number. A refusal comes as
/// HTTP 400 with {"code": ErrorCode name, "message": text}. While the server can't be reached, or
/// offline mode is chosen, documents are registered offline and later sent as one offline package
/// (the "OfflinePackage" command). The register's state, shifts and documents are kept in the
/// company database.
/// </summary>
public class ProgramRegistrar : IProgramRegistrar
{
    private static readonly HttpClient Http = new();
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly IPrroStorage _storage;
    private readonly IConfiguration _configuration;
    private readonly IOfflineModeScheduler _offlineModeScheduler;
    private readonly SemaphoreSlim _documentLock = new(1, 1);
    private IEuSignCpLibrary _library;
    private string _tin;
    private string _companyId;
    private List<TaxDefinition> _taxDefinitions = new();
    private PrroStateEntity _state;

    public ProgramRegistrar(IPrroStorage storage, IConfiguration configuration, IOfflineModeScheduler offlineModeScheduler = null)
    {
        _storage = storage;
        _configuration = configuration;
        _offlineModeScheduler = offlineModeScheduler;
    }

    public string PrivateKeySerialNumber { get; private set; }
    public string UserId { get; private set; }
    public string CashierName { get; private set; }
    public BusinessUnitEntity CurrentBusinessUnit { get; private set; }
    public PrroInfoEntity CurrentRegistrarInfo { get; private set; }
    public ShiftEntity CurrentShift { get; private set; }
    public WorkMode CurrentWorkMode { get; private set; } = WorkMode.Online;
    public bool IsTestingMode => CurrentRegistrarInfo?.IsTestingMode == true;

    public event Action<ProgressStatusModel> RestoreReceiptStatus;

    /// <summary>
    /// The storage is shared, so it is pointed at this register's company before each use.
    /// </summary>
    private IPrroStorage Storage
    {
        get
        {
            _storage.SetCompanyId(_companyId);
            return _storage;
        }
    }

    #region Key and registers

    public bool Login(string privateKeyPath, string password, int? certificateAuthorityId)
    {
        Logout();
        try
        {
            _library = EuSignCpLibraryFactory.Create();
            var owner = _library.ReadPrivateKey(privateKeyPath, password,
                CAInformation.Instance.Cas?.FirstOrDefault(c => c.Index == certificateAuthorityId))?.Owner;
            if (owner == null) return false;

            PrivateKeySerialNumber = owner.Serial;
            CashierName = string.IsNullOrWhiteSpace(owner.SubjFullName) ? owner.SubjCN : owner.SubjFullName;
            _tin = string.IsNullOrWhiteSpace(owner.SubjEDRPOUCode) ? owner.SubjDRFOCode : owner.SubjEDRPOUCode;
            return true;
        }
        catch (Exception)
        {
            Logout();
            return false;
        }
    }

    public void Logout()
    {
        _library?.UnloadPrivateKey();
        _library = null;
        PrivateKeySerialNumber = null;
        CashierName = null;
        _tin = null;
    }

    public Task<AvailableBusinessUnitsResponse> GetBusinessUnitsFromServer() =>
        SendCommand<AvailableBusinessUnitsResponse>(new { Command = "Objects" });

    /// <summary>
    /// The business units and registers the server lets the key's owner work in; a register already
    /// stored for this key in the company keeps the local settings (active, testing, offline). While
    /// the server can't be reached, the stored ones.
    /// </summary>
    public async Task<List<BusinessUnitEntity>> GetBusinessUnits(string companyId)
    {
        _companyId = companyId;
        var storedUnits = (await Storage.GetBusinessUnitByPrivateKeySerialNumber(PrivateKeySerialNumber))?.ToList() ?? new List<BusinessUnitEntity>();
        var stored = storedUnits.SelectMany(b => b.PrroInfos ?? new List<PrroInfoEntity>()).ToList();
        AvailableBusinessUnitsResponse response;
        try
        {
            response = await GetBusinessUnitsFromServer();
        }
        catch (Exception e) when (IsUnreachable(e))
        {
            return storedUnits;
        }

        var businessUnits = response?.BusinessUnits?.Select(b => b.ToBusinessUnitEntity()).ToList() ?? new List<BusinessUnitEntity>();
        businessUnits.ForEach(b => b.PrroInfos = b.PrroInfos.Select(p => stored.FirstOrDefault(s => s.FiscalNumber == p.FiscalNumber) ?? p).ToList());
        return businessUnits;
    }

    public async Task Initialize(ProgramRegistrarInitParameters parameters)
    {
        _companyId = parameters.CompanyId;
        CurrentBusinessUnit = parameters.BusinessUnit;
        CurrentRegistrarInfo = parameters.Information;
        _taxDefinitions = parameters.TaxDefinitions ?? new List<TaxDefinition>();
        UserId = parameters.UserId;

        var fiscalNumber = CurrentRegistrarInfo.FiscalNumber;
        _state = await Storage.GetPrroStateByFiscalNumber(fiscalNumber) ?? new PrroStateEntity { Id = Guid.NewGuid(), PrroFiscalNumber = fiscalNumber };
        CurrentShift = await Storage.GetLastShiftForPrro(fiscalNumber);
        CurrentWorkMode = CurrentRegistrarInfo.IsManualOfflineMode ? WorkMode.ManualOffline : WorkMode.Offline;
        if (CurrentWorkMode == WorkMode.Offline)
            await GoOnline();
        await SaveState();

        if (_offlineModeScheduler == null) return;
        _offlineModeScheduler.OnBlock += BlockOfflineMode;
        _offlineModeScheduler.OnUnblock += UnblockOfflineMode;
        await _offlineModeScheduler.ScheduleUnlockOfflineModePerMonth();
    }

    public PrroStateEntity GetCurrentState() => _state;

    public bool SetTestingMode(bool isTestingMode)
    {
        if (_state?.CurrentShiftState == ShiftState.Opened) return false;
        CurrentRegistrarInfo.IsTestingMode = isTestingMode;
        return true;
    }

    #endregion

    #region Shift, checks, cash

    public async Task<long> OpenShift()
    {
        var shift = new ShiftEntity
        {
            Id = Guid.NewGuid(),
            PrroStateId = _state.Id,
            PrroFiscalNumber = _state.PrroFiscalNumber,
            InitialBalance = CurrentShift?.FinishBalance ?? decimal.Zero,
            IsTestingMode = IsTestingMode
        };
        var check = new ReceiptBase { Head = NewHead(DocumentType.OpenShift, CheckDocumentSubType.CheckGoods) };
        var ticket = await Register(check, shift.Id);

        // A shift opened offline gets its number when the offline package is sent.
        shift.ShiftId = (long?)ticket?.Element("SHIFTID") ?? 0;
        shift.OpenedAt = check.Head.Time;
        await SaveShift(shift);
        CurrentShift = shift;
        _state.CurrentShiftState = ShiftState.Opened;
        await SaveState();
        return shift.ShiftId;
    }

    /// <summary>
    /// Registers the Z report of the open shift, then closes the shift.
    /// </summary>
    public async Task<long> CloseShift()
    {
        var report = await XReport() as ZReportContent;
        await Register(report, CurrentShift.Id);
        await RegisterCheck(new ReceiptBase { Head = NewHead(DocumentType.CloseShift, CheckDocumentSubType.CheckGoods) });

        CurrentShift.ClosedAt = DateTime.Now;
        CurrentShift.FinishBalance = CurrentShift.GetShiftTotalCash(report);
        await SaveShift(CurrentShift);
        _state.CurrentShiftState = ShiftState.Closed;
        await SaveState();
        return CurrentShift.ShiftId;
    }

    public Task<string> CreateReceipt(CreateReceiptModel receipt) =>
        RegisterCheck(NewCheck(receipt, DocumentType.SaleGoods, CheckDocumentSubType.CheckGoods));

    /// <summary>
    /// A refund of the sale with the given fiscal number.
    /// </summary>
    public Task<string> RefundReceipt(RefundReceiptModel refund)
    {
        var check = NewCheck(refund, DocumentType.SaleGoods, CheckDocumentSubType.ReturnGoods);
        check.Head.RefundNumber = refund.FiscalNumber;
        return RegisterCheck(check);
    }

    /// <summary>
    /// Storno of the register's last document: a check that cancels it. The document stays stored,
    /// marked cancelled, and is left out of the shift's totals.
    /// </summary>
    public async Task<string> CancelReceiptByFiscalNumber(string fiscalNumber)
    {
        var receipt = await Storage.GetReceiptByFiscalNumber(CurrentRegistrarInfo.FiscalNumber, fiscalNumber)
                      ?? throw new Exception($"Чек з фіскальним номером {fiscalNumber} не знайдено");
        var storno = new ReceiptBase { Head = NewHead(DocumentType.SaleGoods, CheckDocumentSubType.CheckStorno) };
        storno.Head.StornoNumber = fiscalNumber;
        var stornoFiscalNumber = await RegisterCheck(storno);

        receipt.Canceled = true;
        await Storage.SaveReceipt(receipt);
        return stornoFiscalNumber;
    }

    /// <summary>
    /// Cash given out to a buyer who pays for it by card (DOCTYPE 3); it is not a sale, so the shift's
    /// totals leave it out.
    /// </summary>
    public Task<string> CashWithdrawal(CreateReceiptModel cashWithdrawal) =>
        RegisterCheck(NewCheck(cashWithdrawal, DocumentType.CashWithdrawal, CheckDocumentSubType.CheckGoods));

    private ReceiptBase NewCheck(CreateReceiptModel receipt, DocumentType type, CheckDocumentSubType subType) => new()
    {
        Head = NewHead(type, subType),
        Total = new ReceiptTotal
        {
            TotalSum = receipt.TotalAmount,
            RoundSum = receipt.RoundAmount ?? decimal.Zero,
            NoRoundSum = receipt.NoRoundAmount ?? receipt.TotalAmount,
            DiscountSum = receipt.TotalDiscount,
            Commission = receipt.TotalCommission ?? decimal.Zero
        },
        Body = receipt.Products?.Select((p, i) => new ReceiptBodyItem
        {
            RowNumber = i + 1,
            Code = p.Code,
            Barcode = p.Barcode,
            Uktzed = p.UKTZED,
            Name = p.Name,
            Comment = p.Comment,
            Amount = p.Quantity,
            Price = p.Price,
            Letters = p.TaxLetters,
            Cost = p.TotalPrice,
            DiscountSum = p.Discount,
            ExciseLabels = p.ExciseLabels?.Select((l, j) => new ReceiptBodyItemExciseLabel { RowNumber = j + 1, ExciseLabel = l }).ToList()
        }).ToList(),
        Pay = receipt.PaymentInfos?.Select((p, i) => new ReceiptPayItem
        {
            RowNumber = i + 1,
            Code = (uint)p.Type,
            Name = p.Name ?? (p.Type == PaymentType.Cash ? "Готівка" : "Безготівкова"),
            Sum = p.Paid - (p.PayOut ?? decimal.Zero),
            Provided = p.Paid,
            Remains = p.PayOut ?? decimal.Zero
        }).ToList(),
        Tax = GetTaxes(receipt.Products ?? new List<FiscalProduct>())
    };

    public Task<string> CashIn(decimal sum, string comment) => RegisterCheck(new ReceiptBase
    {
        Head = NewHead(DocumentType.SaleGoods, CheckDocumentSubType.ServiceDeposit),
        Total = new ReceiptTotal { TotalSum = sum }
    });

    public Task<string> CashOut(decimal sum, string comment) => RegisterCheck(new ReceiptBase
    {
        Head = NewHead(DocumentType.SaleGoods, CheckDocumentSubType.ServiceIssue),
        Total = new ReceiptTotal { TotalSum = sum }
    });

    /// <summary>
    /// Cash in the till: the open shift's opening balance and cash movements, else what the last
    /// shift closed with.
    /// </summary>
    public async Task<decimal> GetCashCurrentValue() => _state?.CurrentShiftState == ShiftState.Opened
        ? CurrentShift.GetShiftTotalCash((ZReportContent)await XReport())
        : CurrentShift?.FinishBalance ?? decimal.Zero;

    /// <summary>
    /// Totals of the open shift, summed from its stored checks that are not cancelled.
    /// </summary>
    public async Task<IRegistrarEntry> XReport()
    {
        if (_state?.CurrentShiftState != ShiftState.Opened || CurrentShift == null)
            throw new ShiftStateException("Зміну не відкрито");

        var head = NewHead(DocumentType.SaleGoods, CheckDocumentSubType.CheckGoods);
        var report = new ZReportContent
        {
            Head = new ZReportHead
            {
                Uid = head.Uid,
                Tin = head.Tin,
                OrganizationName = head.OrganizationName,
                PointName = head.PointName,
                PointAddress = head.PointAddress,
                Date = head.Date,
                Time = head.Time,
                PrroLocalNumber = head.PrroLocalNumber,
                FiscalrroNumber = head.FiscalrroNumber,
                CashierName = head.CashierName,
                TestMode = head.TestMode
            }
        };
        SetTotals(report, (await Storage.GetReceiptsByShift(CurrentShift.Id)).Where(r => !r.Canceled));
        return report;
    }

    /// <summary>
    /// Puts the totals of the shift's checks into its Z report: sales, refunds, service deposits
    /// and issues.
    /// </summary>
    public static void SetTotals(ZReportContent report, IEnumerable<ReceiptEntity> receipts)
    {
        var checks = receipts
            .Where(r => r.Type is XmlEntityType.Receipt or XmlEntityType.RefundReceipt or XmlEntityType.ServiceDeposit or XmlEntityType.ServiceIssue)
            .Select(r => (ReceiptBase)r.ToRegistrarEntry()).ToList();
        report.Sales = GetTotals(checks.Where(c => c.Head.DocumentSubType == CheckDocumentSubType.CheckGoods));
        report.Refunds = GetTotals(checks.Where(c => c.Head.DocumentSubType == CheckDocumentSubType.ReturnGoods));
        report.Body ??= new ZReportBody();
        report.Body.ServiceInput = checks.Where(c => c.Head.DocumentSubType == CheckDocumentSubType.ServiceDeposit).Sum(c => c.Total?.TotalSum ?? decimal.Zero);
        report.Body.ServiceOutput = checks.Where(c => c.Head.DocumentSubType == CheckDocumentSubType.ServiceIssue).Sum(c => c.Total?.TotalSum ?? decimal.Zero);
    }

    public async Task<IRegistrarEntry> GetReceiptByFiscalNumber(long prroFiscalNumber, string fiscalNumber) =>
        (await Storage.GetReceiptByFiscalNumber(prroFiscalNumber, fiscalNumber))?.ToRegistrarEntry();

    #endregion

    #region Offline mode, periodic report, restore

    /// <summary>
    /// Offline mode chosen by the cashier: documents are registered offline until it is turned off,
    /// and then sent as the offline package.
    /// </summary>
    public async Task SetManualOfflineMode(bool isOffline)
    {
        CurrentRegistrarInfo.IsManualOfflineMode = isOffline;
        if (!await Storage.SaveOrUpdatePrroInfo(CurrentRegistrarInfo))
            throw new Exception("Помилка оновлення інформації про стан ПРРО");

        await _documentLock.WaitAsync();
        try
        {
            CurrentWorkMode = isOffline ? WorkMode.ManualOffline : WorkMode.Offline;
            if (!isOffline) await GoOnline();
        }
        finally
        {
            _documentLock.Release();
        }
    }

    /// <summary>
    /// Back online when the server answers: the documents made offline are closed with the end of
    /// the offline session and sent as one offline package, then the server's state, with the next
    /// offline session, is read. While the server can't be reached the register stays offline.
    /// </summary>
    private async Task GoOnline()
    {
        try
        {
            var package = await Storage.GetNotUploadedReceipts(_state.PrroFiscalNumber);
            if (package.Count > 0)
            {
                await SendCommand<PrroStateResponse>(StateCommand);
                var last = package[^1];
                package.Add((await Send(new ReceiptBase { Head = NewHead(DocumentType.OfflineEnd, CheckDocumentSubType.CheckGoods) }, last.ShiftId, true, last.Hash)).Receipt);

                var tickets = await SendCommand<List<PackageTicket>>(new { Command = "OfflinePackage", NumFiscal = _state.PrroFiscalNumber, Documents = package.Select(r => r.SignedXml) });
                foreach (var (receipt, ticket) in package.Zip(tickets))
                {
                    if (receipt.Type == XmlEntityType.OpenShift)
                    {
                        var shift = await Storage.GetShiftByReceiptFiscalNumber(receipt.FiscalNumber);
                        shift.ShiftId = ticket.ShiftId;
                        await SaveShift(shift);
                    }

                    receipt.Uploaded = true;
                    await Storage.SaveReceipt(receipt);
                }

                CurrentShift = await Storage.GetLastShiftForPrro(_state.PrroFiscalNumber);
            }

            await ReadServerState();
            CurrentWorkMode = WorkMode.Online;
        }
        catch (Exception e) when (IsUnreachable(e))
        {
            CurrentWorkMode = WorkMode.Offline;
        }
    }

    /// <summary>
    /// Takes the server's state of the register: shift, next local number and the offline session
    /// prepared for it. A shift the server has open and this database lacks is added (its opening
    /// time is set when its documents are restored). Not to be stored, it is read into a copy and the
    /// register's own state stays.
    /// </summary>
    private async Task<PrroStateEntity> ReadServerState(bool store = true)
    {
        var server = await SendCommand<PrroStateResponse>(StateCommand);
        var state = store ? _state : new PrroStateEntity { Id = _state.Id, PrroFiscalNumber = _state.PrroFiscalNumber };
        state.CurrentShiftState = server.ShiftState;
        state.NextLocalNumber = server.NextLocalNum;
        state.OfflineSupported = server.OfflineSupported;
        state.OfflineNextLocalNumber = server.OfflineNextLocalNum;
        state.OfflineSeed = server.OfflineSeed;
        state.OfflineSessionId = server.OfflineSessionId;
        state.OfflineSessionDuration = server.OfflineSessionDuration;
        state.OfflineSessionsMonthlyDuration = server.OfflineSessionsMonthlyDuration;
        if (!store) return state;
        await SaveState();

        if (server.ShiftState != ShiftState.Opened || CurrentShift?.ShiftId == server.ShiftId) return state;
        CurrentShift = new ShiftEntity
        {
            Id = Guid.NewGuid(),
            ShiftId = server.ShiftId,
            PrroStateId = _state.Id,
            PrroFiscalNumber = _state.PrroFiscalNumber,
            OpenedAt = DateTime.Now,
            IsTestingMode = IsTestingMode
        };
        await SaveShift(CurrentShift);
        return state;
    }

    /// <summary>
    /// The register's state as the fiscal server tells it, whatever the work mode: nothing is sent
    /// (no offline package) nor stored.
    /// </summary>
    public Task<PrroStateEntity> GetStateFromServer() => ReadServerState(false);

    private object StateCommand => new { Command = "TransactionsRegistrarState", NumFiscal = CurrentRegistrarInfo.FiscalNumber };

    /// <summary>
    /// The offline time allowed has run out (raised by the offline mode's scheduler): no more
    /// documents offline until the block is lifted.
    /// </summary>
    private void BlockOfflineMode()
    {
        if (CurrentWorkMode == WorkMode.Online) return;
        _state.OfflineSupported = false;
        SaveState().Wait();
    }

    /// <summary>
    /// A new month: the month's offline time starts again.
    /// </summary>
    private void UnblockOfflineMode()
    {
        _state.OfflineSupported = true;
        _state.OfflineSessionsMonthlyDuration = 0;
        SaveState().Wait();
    }

    /// <summary>
    /// The stored Z reports of the registers over the period, summed.
    /// </summary>
    public async Task<PeriodicReport> GetPeriodicReport(FilterReceiptsModel filter)
    {
        var reports = (await Storage.GetReceiptsByFilter(new FilterReceiptsModel
            {
                CompanyId = filter.CompanyId ?? _companyId,
                From = filter.From,
                To = filter.To,
                RegistrarFiscalNumbers = filter.RegistrarFiscalNumbers,
                DocumentTypes = new List<XmlEntityType> { XmlEntityType.ZReport },
                Take = int.MaxValue
            }))
            .Select(r => (ZReportContent)r.ToRegistrarEntry()).ToList();
        if (reports.Count == 0)
            throw new PeriodicReportException("Data for creating periodic report was not found");

        return new PeriodicReport
        {
            From = filter.From.GetValueOrDefault(),
            To = filter.To ?? DateTime.Now,
            RegistrarFiscalNumbers = filter.RegistrarFiscalNumbers,
            ShiftsCount = reports.Count,
            Sales = Sum(reports.Select(r => r.Sales)),
            Refunds = Sum(reports.Select(r => r.Refunds)),
            Body = new ZReportBody
            {
                ServiceInput = reports.Sum(r => r.Body?.ServiceInput ?? decimal.Zero),
                ServiceOutput = reports.Sum(r => r.Body?.ServiceOutput ?? decimal.Zero)
            }
        };
    }

    public Task RestoreReceiptByDateFromServer(DateTime from, DateTime to) => Restore(from, to, true);

    public Task RestoreAllReceiptsFromServer(bool onlyMissing) => Restore(DateTime.MinValue, DateTime.Now, onlyMissing);

    /// <summary>
    /// Brings the register's documents of the period back from the server (the "Documents"
    /// command): each one this database lacks, or every one when not only the missing, is stored in
    /// the shift of its server shift number, which is added when missing. Progress is told through
    /// RestoreReceiptStatus.
    /// </summary>
    private async Task Restore(DateTime from, DateTime to, bool onlyMissing)
    {
        try
        {
            var documents = await SendCommand<List<ServerDocument>>(new { Command = "Documents", NumFiscal = _state.PrroFiscalNumber, From = from, To = to });
            for (var i = 0; i < documents.Count; i++)
            {
                var stored = await Storage.GetReceiptByFiscalNumber(_state.PrroFiscalNumber, documents[i].FiscalNumber);
                if (stored == null || !onlyMissing)
                    await RestoreDocument(documents[i], stored);
                ReportRestore(RestoreStatusType.InProgress, (i + 1) * 100 / documents.Count, $"Відновлено документів: {i + 1} з {documents.Count}");
            }

            CurrentShift = await Storage.GetLastShiftForPrro(_state.PrroFiscalNumber);
            ReportRestore(RestoreStatusType.Done, 100, "Відновлення чеків завершено");
        }
        catch (Exception e)
        {
            ReportRestore(RestoreStatusType.Error, 0, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Stores a document from the server, in place of the stored one (whose signed copy it keeps);
    /// its shift takes the opening and closing times and the cash of its Z report from it, and a
    /// storno marks the document it cancels.
    /// </summary>
    private async Task RestoreDocument(ServerDocument document, ReceiptEntity stored)
    {
        IRegistrarEntry entry = XElement.Parse(document.Xml).Name == "ZREP"
            ? XmlConvertor.Deserialize<ZReportContent>(document.Xml)
            : XmlConvertor.Deserialize<ReceiptBase>(document.Xml);
        var shift = document.ShiftId == 0 ? null : await Storage.GetShiftByShiftServerId((int)document.ShiftId, _state.PrroFiscalNumber) ?? new ShiftEntity
        {
            Id = Guid.NewGuid(),
            ShiftId = document.ShiftId,
            PrroStateId = _state.Id,
            PrroFiscalNumber = _state.PrroFiscalNumber,
            OpenedAt = entry.Head.Time,
            IsTestingMode = entry.Head.TestMode == true
        };
        var receipt = ToEntity(entry, shift?.Id ?? Guid.Empty, PrivateKeySerialNumber);
        receipt.Uploaded = true;
        if (stored != null)
            (receipt.Id, receipt.SignedXml, receipt.Hash, receipt.Canceled) = (stored.Id, stored.SignedXml, stored.Hash, stored.Canceled);

        switch (receipt.Type)
        {
            case XmlEntityType.OpenShift:
                shift.OpenedAt = entry.Head.Time;
                break;
            case XmlEntityType.CloseShift:
                shift.ClosedAt = entry.Head.Time;
                break;
            case XmlEntityType.ZReport:
                shift.FinishBalance = shift.GetShiftTotalCash((ZReportContent)entry);
                break;
        }
        if (shift != null) await SaveShift(shift);

        if (entry.Head is ReceiptHead { DocumentSubType: CheckDocumentSubType.CheckStorno } storno
            && await Storage.GetReceiptByFiscalNumber(_state.PrroFiscalNumber, storno.StornoNumber) is { } canceled)
        {
            canceled.Canceled = true;
            await Storage.SaveReceipt(canceled);
        }
        if (!await Storage.SaveReceipt(receipt))
            throw new Exception($"Помилка збереження документа {receipt.FiscalNumber}");
    }

    private void ReportRestore(RestoreStatusType type, int progress, string message) =>
        RestoreReceiptStatus?.Invoke(new ProgressStatusModel { StatusType = type, StatusProgress = progress, StatusMessage = message });

    #endregion

    public void Dispose()
    {
        if (_offlineModeScheduler != null)
        {
            _offlineModeScheduler.OnBlock -= BlockOfflineMode;
            _offlineModeScheduler.OnUnblock -= UnblockOfflineMode;
        }
        Logout();
    }

    #region Documents

    private ReceiptHead NewHead(DocumentType type, CheckDocumentSubType subType)
    {
        var now = DateTime.Now;
        return new ReceiptHead
        {
            DocumentType = type,
            DocumentSubType = subType,
            Uid = Guid.NewGuid(),
            Tin = _tin,
            OrganizationName = CurrentBusinessUnit.OrgName,
            PointName = CurrentBusinessUnit.Name,
            PointAddress = CurrentBusinessUnit.Address,
            Date = now,
            Time = now,
            PrroLocalNumber = CurrentRegistrarInfo.LocalNumber,
            FiscalrroNumber = CurrentRegistrarInfo.FiscalNumber,
            CashierName = CashierName,
            TestMode = IsTestingMode ? true : null
        };
    }

    /// <summary>
    /// Tax of each group over the lines that fall under it, included in the price; a composite
    /// group counts for the groups its LettersReference names.
    /// </summary>
    private List<ReceiptTaxItem> GetTaxes(List<FiscalProduct> products)
    {
        string Letters(FiscalProduct product) => string.Concat((product.TaxLetters ?? string.Empty).Select(letter =>
            _taxDefinitions.FirstOrDefault(d => d.Letter == letter) is { Type: TaxType.Composite } composite ? composite.LettersReference : letter.ToString()));

        return _taxDefinitions.Where(d => d.Type != TaxType.Composite)
            .Select(d => (Definition: d, Turnover: products.Where(p => Letters(p).Contains(d.Letter)).Sum(p => p.TotalPrice)))
            .Where(t => t.Turnover != decimal.Zero)
            .Select((t, i) => new ReceiptTaxItem
            {
                RowNumber = i + 1,
                Type = (int)t.Definition.Type,
                Name = t.Definition.Name,
                Letter = t.Definition.Letter.ToString(),
                Percent = t.Definition.Percent,
                Turnover = t.Turnover,
                SourceSum = t.Turnover,
                Sum = Math.Round(t.Turnover * t.Definition.Percent / (100 + t.Definition.Percent), 2, MidpointRounding.AwayFromZero)
            }).ToList();
    }

    private static ZReportPay GetTotals(IEnumerable<ReceiptBase> checks) => Sum(checks.Select(c => new ZReportPay
    {
        Sum = c.Total?.TotalSum ?? decimal.Zero,
        RoundSum = c.Total?.RoundSum ?? decimal.Zero,
        NoRoundSum = c.Total?.NoRoundSum ?? decimal.Zero,
        OrdersCount = 1,
        PayForms = c.Pay?.Select(p => new ZReportPayForm { Code = p.Code, Name = p.Name, Sum = p.Sum }).ToList(),
        Taxes = c.Tax?.Select(t => new ZReportTax
        {
            Type = t.Type,
            Name = t.Name,
            Letter = t.Letter,
            Percent = t.Percent,
            Sign = t.Sign,
            Turnover = t.Turnover,
            TurnoverDiscount = t.TurnoverDiscount,
            SourceSum = t.SourceSum,
            Sum = t.Sum
        }).ToList()
    }));

    /// <summary>
    /// Totals summed, pay forms and taxes grouped.
    /// </summary>
    private static ZReportPay Sum(IEnumerable<ZReportPay> totals)
    {
        var pays = totals.Where(p => p != null).ToList();
        return new ZReportPay
        {
            Sum = pays.Sum(p => p.Sum),
            RoundSum = pays.Sum(p => p.RoundSum),
            NoRoundSum = pays.Sum(p => p.NoRoundSum),
            OrdersCount = (uint)pays.Sum(p => p.OrdersCount),
            PayForms = pays.SelectMany(p => p.PayForms ?? new List<ZReportPayForm>()).GroupBy(p => (p.Code, p.Name))
                .Select((g, i) => new ZReportPayForm { RowNumber = i + 1, Code = g.Key.Code, Name = g.Key.Name, Sum = g.Sum(p => p.Sum) }).ToList(),
            Taxes = pays.SelectMany(p => p.Taxes ?? new List<ZReportTax>()).GroupBy(t => (t.Type, t.Name, t.Letter, t.Percent, t.Sign))
                .Select((g, i) => new ZReportTax
                {
                    RowNumber = i + 1,
                    Type = g.Key.Type,
                    Name = g.Key.Name,
                    Letter = g.Key.Letter,
                    Percent = g.Key.Percent,
                    Sign = g.Key.Sign,
                    Turnover = g.Sum(t => t.Turnover),
                    TurnoverDiscount = g.Sum(t => t.TurnoverDiscount),
                    SourceSum = g.Sum(t => t.SourceSum),
                    Sum = g.Sum(t => t.Sum)
                }).ToList()
        };
    }

    private async Task<string> RegisterCheck(ReceiptBase check)
    {
        await Register(check, CurrentShift?.Id ?? Guid.Empty);
        return check.Head.FiscalNumber;
    }

    /// <summary>
    /// Registers the document. Online it is sent to the server. When the server can't be reached, or
    /// offline mode is chosen, it is registered offline, the first document of an offline session
    /// being its begin; it then waits for the offline package. Returns the server's ticket, none
    /// offline.
    /// </summary>
    private async Task<XElement> Register(IRegistrarEntry document, Guid shiftId)
    {
        await _documentLock.WaitAsync();
        try
        {
            if (CurrentWorkMode == WorkMode.Offline)
                await GoOnline();
            if (CurrentWorkMode == WorkMode.Online)
            {
                try
                {
                    return (await Send(document, shiftId, false, null)).Ticket;
                }
                catch (Exception e) when (IsUnreachable(e))
                {
                    CurrentWorkMode = WorkMode.Offline;
                }
            }

            if (!_state.OfflineSupported)
                throw new Exception("Роботу в офлайн режимі заблоковано");
            var previousHash = (await Storage.GetNotUploadedReceipts(_state.PrroFiscalNumber)).LastOrDefault()?.Hash;
            if (previousHash == null)
            {
                previousHash = (await Send(new ReceiptBase { Head = NewHead(DocumentType.OfflineBegin, CheckDocumentSubType.CheckGoods) }, shiftId, true, null)).Receipt.Hash;
                if (_offlineModeScheduler != null)
                    await _offlineModeScheduler.ScheduleBlockOfflineMode(DateTime.Now, _state.OfflineSessionsMonthlyDuration ?? 0);
            }
            await Send(document, shiftId, true, previousHash);
            return null;
        }
        finally
        {
            _documentLock.Release();
        }
    }

    /// <summary>
    /// Gives the document the next local number, signs and stores it. Online it is sent and takes
    /// the fiscal number of the server's ticket; offline it takes a fiscal number of the offline
    /// session ({session}.{offline number}.{control}) and the hash of the document before it.
    /// </summary>
    private async Task<(ReceiptEntity Receipt, XElement Ticket)> Send(IRegistrarEntry document, Guid shiftId, bool offline, string previousHash)
    {
        var orderNumber = _state.NextLocalNumber;
        SetHead(document.Head, orderNumber, offline ? $"{_state.OfflineSessionId}.{_state.OfflineNextLocalNumber}.{OfflineControlNumber(_state.OfflineSeed, _state.PrroFiscalNumber, orderNumber)}" : null,
            offline, previousHash);
        var xml = Encoding.UTF8.GetBytes(XmlConvertor.Serialize(document));
        var signedXml = Sign(xml);
        XElement ticket = null;
        if (!offline)
        {
            ticket = XElement.Parse(Encoding.UTF8.GetString(_library.Verify(await Post("doc", signedXml)).Data));
            SetHead(document.Head, orderNumber, (string)ticket.Element("ORDERTAXNUM"), false, null);
        }

        var receipt = ToEntity(document, shiftId, PrivateKeySerialNumber);
        receipt.SignedXml = signedXml;
        receipt.Hash = Convert.ToHexString(SHA256.HashData(xml)).ToLowerInvariant();
        receipt.OfflineSessionId = offline ? _state.OfflineSessionId : null;
        receipt.Uploaded = !offline;
        receipt.CreatedAt = DateTime.Now;
        if (!await Storage.SaveReceipt(receipt))
            throw new Exception($"Помилка збереження документа {receipt.FiscalNumber}");

        _state.NextLocalNumber = orderNumber + 1;
        if (offline) _state.OfflineNextLocalNumber++;
        await SaveState();
        return (receipt, ticket);
    }

    private static void SetHead(IRegistrarEntryHead head, long orderNumber, string fiscalNumber, bool offline, string previousHash)
    {
        switch (head)
        {
            case ReceiptHead check:
                (check.OrderNumber, check.FiscalNumber, check.Offline, check.PreviousDocumentHash) = (orderNumber, fiscalNumber, offline, previousHash);
                break;
            case ZReportHead report:
                (report.OrderNumber, report.FiscalNumber, report.Offline, report.PreviousDocumentHash) = (orderNumber, fiscalNumber, offline, previousHash);
                break;
        }
    }

    /// <summary>
    /// Control part of an offline fiscal number, made with the offline session's seed the server gave.
    /// </summary>
    public static long OfflineControlNumber(long offlineSeed, long prroFiscalNumber, long orderNumber) =>
        BitConverter.ToUInt32(SHA256.HashData(Encoding.UTF8.GetBytes($"{offlineSeed},{prroFiscalNumber},{orderNumber}"))) % 1000;

    /// <summary>
    /// The stored form of a document, in the shift given, not yet signed nor sent.
    /// </summary>
    public static ReceiptEntity ToEntity(IRegistrarEntry document, Guid shiftId, string privateKeySerialNumber) => new()
    {
        Id = Guid.NewGuid(),
        ShiftId = shiftId,
        Type = TypeOf(document),
        FiscalNumber = document.Head.FiscalNumber,
        PrroFiscalNumber = document.Head.FiscalrroNumber,
        OrderNumber = document.Head.OrderNumber,
        Xml = XmlConvertor.Serialize(document),
        TotalSum = document is ReceiptBase { Total: { } total } ? total.TotalSum : (document as ZReportContent)?.Sales?.Sum ?? decimal.Zero,
        PrivateKeySerialNumber = privateKeySerialNumber,
        CreatedAt = document.Head.Date.Date + document.Head.Time.TimeOfDay
    };

    /// <summary>
    /// Kind of a stored document; a storno is kept as a check.
    /// </summary>
    public static XmlEntityType TypeOf(IRegistrarEntry document) => document is not ReceiptBase { Head: var head }
        ? XmlEntityType.ZReport
        : head.DocumentType switch
        {
            DocumentType.CashWithdrawal => XmlEntityType.CashWithdrawal,
            DocumentType.OpenShift => XmlEntityType.OpenShift,
            DocumentType.CloseShift => XmlEntityType.CloseShift,
            DocumentType.OfflineBegin => XmlEntityType.OfflineBegin,
            DocumentType.OfflineEnd => XmlEntityType.OfflineEnd,
            _ => head.DocumentSubType switch
            {
                CheckDocumentSubType.ReturnGoods => XmlEntityType.RefundReceipt,
                CheckDocumentSubType.ServiceDeposit => XmlEntityType.ServiceDeposit,
                CheckDocumentSubType.ServiceIssue => XmlEntityType.ServiceIssue,
                _ => XmlEntityType.Receipt
            }
        };

    private async Task SaveState()
    {
        if (!await Storage.SaveOrUpdatePrroState(_state))
            throw new Exception("Помилка оновлення інформації про стан ПРРО");
    }

    private async Task SaveShift(ShiftEntity shift)
    {
        if (!await Storage.SaveOrUpdateShift(shift))
            throw new Exception("Помилка збереження зміни");
    }

    #endregion

    #region Fiscal server

    private byte[] Sign(byte[] data) => (_library ?? throw new InvalidOperationException("Ключ не зчитано")).Sign(data);

    private async Task<T> SendCommand<T>(object command) =>
        JsonSerializer.Deserialize<T>(await Post("cmd", Sign(JsonSerializer.SerializeToUtf8Bytes(command, Json))), Json);

    private async Task<byte[]> Post(string path, byte[] signedData)
    {
        using var response = await Http.PostAsync($"{_configuration["FiscalServer:Url"]?.TrimEnd('/')}/{path}", new ByteArrayContent(signedData));
        var body = await response.Content.ReadAsByteArrayAsync();
        if (response.IsSuccessStatusCode) return body;

        var error = response.Content.Headers.ContentType?.MediaType == "application/json"
            ? JsonSerializer.Deserialize<ServerError>(body, Json)
            : new ServerError(null, Encoding.UTF8.GetString(body));
        throw new PrroServerException(Enum.TryParse(error?.Code, out ErrorCode code) ? code : ErrorCode.UnknownError, error?.Message);
    }

    private static bool IsUnreachable(Exception e) => e is HttpRequestException or TaskCanceledException;

    private record ServerError(string Code, string Message);
    private record PackageTicket(long ShiftId);
    private record ServerDocument(string FiscalNumber, long ShiftId, string Xml);

    #endregion
}
