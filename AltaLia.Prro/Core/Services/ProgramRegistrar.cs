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
/// the fiscal server at the setting "FiscalServer:Url": commands go as signed JSON to {Url}/cmd and
/// are answered with JSON; documents (CHECK, ZREP) go as signed XML to {Url}/doc and are answered
/// with a signed TICKET carrying the fiscal number. A refusal comes as HTTP 400 with
/// {"code": ErrorCode name, "message": text}. The register's state, shifts and documents are kept
/// in the company database.
/// </summary>
public class ProgramRegistrar : IProgramRegistrar
{
    private static readonly HttpClient Http = new();
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly IPrroStorage _storage;
    private readonly string _serverUrl;
    private readonly SemaphoreSlim _documentLock = new(1, 1);
    private IEuSignCpLibrary _library;
    private string _tin;
    private string _companyId;
    private List<TaxDefinition> _taxDefinitions = new();
    private PrroStateEntity _state;

    public ProgramRegistrar(IPrroStorage storage, IConfiguration configuration)
    {
        _storage = storage;
        _serverUrl = configuration["FiscalServer:Url"]?.TrimEnd('/');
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
    /// stored for this key in the company keeps the local settings (active, testing, offline).
    /// </summary>
    public async Task<List<BusinessUnitEntity>> GetBusinessUnits(string companyId)
    {
        _companyId = companyId;
        var stored = (await Storage.GetBusinessUnitByPrivateKeySerialNumber(PrivateKeySerialNumber) ?? Enumerable.Empty<BusinessUnitEntity>())
            .SelectMany(b => b.PrroInfos ?? new List<PrroInfoEntity>()).ToList();
        var businessUnits = (await GetBusinessUnitsFromServer())?.BusinessUnits?.Select(b => b.ToBusinessUnitEntity()).ToList()
                            ?? new List<BusinessUnitEntity>();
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
        var server = await SendCommand<PrroStateResponse>(new { Command = "TransactionsRegistrarState", NumFiscal = fiscalNumber });
        _state = await Storage.GetPrroStateByFiscalNumber(fiscalNumber) ?? new PrroStateEntity { Id = Guid.NewGuid(), PrroFiscalNumber = fiscalNumber };
        _state.CurrentShiftState = server.ShiftState;
        _state.NextLocalNumber = server.NextLocalNum;
        _state.OfflineSupported = server.OfflineSupported;
        _state.OfflineNextLocalNumber = server.OfflineNextLocalNum;
        _state.OfflineSeed = server.OfflineSeed;
        _state.OfflineSessionId = server.OfflineSessionId;
        _state.OfflineSessionDuration = server.OfflineSessionDuration;
        _state.OfflineSessionsMonthlyDuration = server.OfflineSessionsMonthlyDuration;
        await SaveState();
        CurrentShift = await Storage.GetLastShiftForPrro(fiscalNumber);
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
        var ticket = await Register(check, (number, fiscalNumber) => (check.Head.OrderNumber, check.Head.FiscalNumber) = (number, fiscalNumber),
            XmlEntityType.OpenShift, decimal.Zero, shift.Id);

        shift.ShiftId = (long)ticket.Element("SHIFTID");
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
        await Register(report, (number, fiscalNumber) => (report.Head.OrderNumber, report.Head.FiscalNumber) = (number, fiscalNumber),
            XmlEntityType.ZReport, report.Sales.Sum, CurrentShift.Id);
        await RegisterCheck(new ReceiptBase { Head = NewHead(DocumentType.CloseShift, CheckDocumentSubType.CheckGoods) }, XmlEntityType.CloseShift, decimal.Zero);

        CurrentShift.ClosedAt = DateTime.Now;
        CurrentShift.FinishBalance = CurrentShift.GetShiftTotalCash(report);
        await SaveShift(CurrentShift);
        _state.CurrentShiftState = ShiftState.Closed;
        await SaveState();
        return CurrentShift.ShiftId;
    }

    public Task<string> CreateReceipt(CreateReceiptModel receipt) => RegisterCheck(new ReceiptBase
    {
        Head = NewHead(DocumentType.SaleGoods, CheckDocumentSubType.CheckGoods),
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
    }, XmlEntityType.Receipt, receipt.TotalAmount);

    public Task<string> CashIn(decimal sum, string comment) => RegisterCheck(new ReceiptBase
    {
        Head = NewHead(DocumentType.SaleGoods, CheckDocumentSubType.ServiceDeposit),
        Total = new ReceiptTotal { TotalSum = sum }
    }, XmlEntityType.ServiceDeposit, sum);

    public Task<string> CashOut(decimal sum, string comment) => RegisterCheck(new ReceiptBase
    {
        Head = NewHead(DocumentType.SaleGoods, CheckDocumentSubType.ServiceIssue),
        Total = new ReceiptTotal { TotalSum = sum }
    }, XmlEntityType.ServiceIssue, sum);

    /// <summary>
    /// Cash in the till: the open shift's opening balance and cash movements, else what the last
    /// shift closed with.
    /// </summary>
    public async Task<decimal> GetCashCurrentValue() => _state?.CurrentShiftState == ShiftState.Opened
        ? CurrentShift.GetShiftTotalCash((ZReportContent)await XReport())
        : CurrentShift?.FinishBalance ?? decimal.Zero;

    /// <summary>
    /// Totals of the open shift, summed from its stored checks.
    /// </summary>
    public async Task<IRegistrarEntry> XReport()
    {
        if (_state?.CurrentShiftState != ShiftState.Opened || CurrentShift == null)
            throw new ShiftStateException("Зміну не відкрито");

        var checks = (await Storage.GetReceiptsByShift(CurrentShift.Id))
            .Where(r => r.Type is XmlEntityType.Receipt or XmlEntityType.RefundReceipt or XmlEntityType.ServiceDeposit or XmlEntityType.ServiceIssue)
            .Select(r => (ReceiptBase)r.ToRegistrarEntry()).ToList();
        var head = NewHead(DocumentType.SaleGoods, CheckDocumentSubType.CheckGoods);

        return new ZReportContent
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
            },
            Sales = GetTotals(checks.Where(c => c.Head.DocumentSubType == CheckDocumentSubType.CheckGoods).ToList()),
            Refunds = GetTotals(checks.Where(c => c.Head.DocumentSubType == CheckDocumentSubType.ReturnGoods).ToList()),
            Body = new ZReportBody
            {
                ServiceInput = checks.Where(c => c.Head.DocumentSubType == CheckDocumentSubType.ServiceDeposit).Sum(c => c.Total.TotalSum),
                ServiceOutput = checks.Where(c => c.Head.DocumentSubType == CheckDocumentSubType.ServiceIssue).Sum(c => c.Total.TotalSum)
            }
        };
    }

    public async Task<IRegistrarEntry> GetReceiptByFiscalNumber(long prroFiscalNumber, string fiscalNumber) =>
        (await Storage.GetReceiptByFiscalNumber(prroFiscalNumber, fiscalNumber))?.ToRegistrarEntry();

    #endregion

    #region Refunds, offline, reports and restore (AltaLia.Prro part 3)

    public Task SetManualOfflineMode(bool isOffline) => throw new NotImplementedException();
    public Task<string> RefundReceipt(RefundReceiptModel refund) => throw new NotImplementedException();
    public Task<string> CancelReceiptByFiscalNumber(string fiscalNumber) => throw new NotImplementedException();
    public Task<string> CashWithdrawal(CreateReceiptModel cashWithdrawal) => throw new NotImplementedException();
    public Task<PeriodicReport> GetPeriodicReport(FilterReceiptsModel filter) => throw new NotImplementedException();
    public Task RestoreAllReceiptsFromServer(bool onlyMissing) => throw new NotImplementedException();
    public Task RestoreReceiptByDateFromServer(DateTime from, DateTime to) => throw new NotImplementedException();

    #endregion

    public void Dispose() => Logout();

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

    private static ZReportPay GetTotals(List<ReceiptBase> checks) => new()
    {
        Sum = checks.Sum(c => c.Total.TotalSum),
        RoundSum = checks.Sum(c => c.Total.RoundSum),
        NoRoundSum = checks.Sum(c => c.Total.NoRoundSum),
        OrdersCount = (uint)checks.Count,
        PayForms = checks.SelectMany(c => c.Pay ?? new List<ReceiptPayItem>()).GroupBy(p => (p.Code, p.Name))
            .Select((g, i) => new ZReportPayForm { RowNumber = i + 1, Code = g.Key.Code, Name = g.Key.Name, Sum = g.Sum(p => p.Sum) }).ToList(),
        Taxes = checks.SelectMany(c => c.Tax ?? new List<ReceiptTaxItem>()).GroupBy(t => (t.Type, t.Name, t.Letter, t.Percent, t.Sign))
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

    private async Task<string> RegisterCheck(ReceiptBase check, XmlEntityType type, decimal totalSum)
    {
        await Register(check, (number, fiscalNumber) => (check.Head.OrderNumber, check.Head.FiscalNumber) = (number, fiscalNumber),
            type, totalSum, CurrentShift?.Id ?? Guid.Empty);
        return check.Head.FiscalNumber;
    }

    /// <summary>
    /// Gives the document the next local number, signs and sends it, and stores it with the fiscal
    /// number of the server's ticket; returns the ticket.
    /// </summary>
    private async Task<XElement> Register<T>(T document, Action<long, string> setNumbers, XmlEntityType type, decimal totalSum, Guid shiftId)
    {
        await _documentLock.WaitAsync();
        try
        {
            var orderNumber = _state.NextLocalNumber;
            setNumbers(orderNumber, null);
            var xml = Encoding.UTF8.GetBytes(XmlConvertor.Serialize(document));
            var signedXml = Sign(xml);
            var ticket = XElement.Parse(Encoding.UTF8.GetString(_library.Verify(await Post("doc", signedXml)).Data));
            var fiscalNumber = (string)ticket.Element("ORDERTAXNUM");
            setNumbers(orderNumber, fiscalNumber);

            var saved = await Storage.SaveReceipt(new ReceiptEntity
            {
                Id = Guid.NewGuid(),
                ShiftId = shiftId,
                Type = type,
                FiscalNumber = fiscalNumber,
                PrroFiscalNumber = CurrentRegistrarInfo.FiscalNumber,
                OrderNumber = orderNumber,
                Xml = XmlConvertor.Serialize(document),
                SignedXml = signedXml,
                Hash = Convert.ToHexString(SHA256.HashData(xml)).ToLowerInvariant(),
                TotalSum = totalSum,
                PrivateKeySerialNumber = PrivateKeySerialNumber,
                Uploaded = true,
                CreatedAt = DateTime.Now
            });
            if (!saved) throw new Exception($"Помилка збереження документа {fiscalNumber}");

            _state.NextLocalNumber = orderNumber + 1;
            await SaveState();
            return ticket;
        }
        finally
        {
            _documentLock.Release();
        }
    }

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
        using var response = await Http.PostAsync($"{_serverUrl}/{path}", new ByteArrayContent(signedData));
        var body = await response.Content.ReadAsByteArrayAsync();
        if (response.IsSuccessStatusCode) return body;

        var error = response.Content.Headers.ContentType?.MediaType == "application/json"
            ? JsonSerializer.Deserialize<ServerError>(body, Json)
            : new ServerError(null, Encoding.UTF8.GetString(body));
        throw new PrroServerException(Enum.TryParse(error?.Code, out ErrorCode code) ? code : ErrorCode.UnknownError, error?.Message);
    }

    private record ServerError(string Code, string Message);

    #endregion
}
