/*
 * Builds the two registration forms from the data of the loaded key, then files each one with the
 * tax service and records the outcome. Login must run first, because it sets the library and the
 * key owner that FromKey, RegisterPrro, Send and the ticket methods dereference. Initialize points
 * both stores at one company before anything is saved. Send serializes the form, protects it for
 * the tax certificate, posts it, stores the report and then passes the answer to SaveTicket, which
 * also handles tickets fetched in bulk. The classifier list is parsed once per process and shared
 * by every instance.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using AltaLia.EuSignCpWrapper;
using AltaLia.EuSignCpWrapper.Entities.Interfaces;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Exceptions;
using AltaLia.Prro.Documents.Internal.Models.XmlForms;
using AltaLia.Prro.Documents.Internal.Models.XmlForms.Body;
using AltaLia.Prro.Documents.Models.KATOTTG;
using AltaLia.Prro.Documents.Models.XmlForms;
using AltaLia.Prro.Documents.Utils;
using AltaLia.Prro.Dto.Report;
using Microsoft.Extensions.Configuration;

namespace AltaLia.Prro.Core.Services;

/// <summary>
/// Fills the registration forms from the key, and files them with the tax service at the setting
/// "FiscalServer:Url": a form goes as the tax DECLAR XML, signed and enveloped for the tax service's
/// certificate (GET {Url}/cert) by ProtectTaxReport, to {Url}/report; the tax service answers with a
/// signed ticket (TICKET: FILENAME of the form, RESULT 1 accepted or 0 refused, MESSAGE) whose receipt
/// number stands in the transport header. {Url}/tickets, asked with a signed request, gives every
/// ticket of the key owner's forms. Forms and tickets are kept in the company database. The KATOTTG
/// classifier comes from the KATOTTG.csv resource, laid out as the classifier is published: five
/// level columns, the category and the name; an entry's code is its last level, its parent the level
/// before.
/// </summary>
public class ServiceDocumentBuilder : IServiceDocumentBuilder
{
    /// <summary>
    /// One static client is shared by every instance and every request.
    /// </summary>
    private static readonly HttpClient Http = new();

    /// <summary>
    /// The resource is parsed on first use only. A data row must have at least seven columns and at
    /// least one non-empty level column. For example, levels "A;B;;;" give code B with parent A,
    /// while a row with only "A" gives parent null and becomes a top-level entry.
    /// </summary>
    private static readonly Lazy<List<(string Code, string ParentCode, string Name)>> Katottg = new(() =>
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("KATOTTG.csv");
        // If the resource is missing, the list is empty and every lookup returns no items.
        if (stream == null) return new();
        using var reader = new StreamReader(stream);
        // Skip(1) drops the header row. TrimEntries also strips the carriage return left at the
        // end of CRLF lines.
        return reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Skip(1)
            .Select(line => line.Split(';'))
            .Select(columns => (Levels: columns.Take(5).Where(c => c != string.Empty).ToList(), Name: columns[6]))
            .Select(e => (e.Levels[^1], e.Levels.Count > 1 ? e.Levels[^2] : null, e.Name)).ToList();
    });

    private readonly IPrroStorage _prroStorage;
    private readonly IDocumentStorage _documentStorage;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Both fields stay null until Login succeeds. Calling it again replaces both of them.
    /// </summary>
    private IEuSignCpLibrary _library;
    private CertificateOwner _owner;

    public ServiceDocumentBuilder(IPrroStorage prroStorage, IDocumentStorage documentStorage, IConfiguration configuration)
    {
        _prroStorage = prroStorage;
        _documentStorage = documentStorage;
        _configuration = configuration;
    }

    /// <summary>
    /// The certificate authority is the one whose Index equals the id. A null id, or no match,
    /// passes null to ReadPrivateKey. Any exception, including a wrong password, is reported as
    /// false rather than thrown.
    /// </summary>
    public bool Login(string privateKeyPath, string password, int? certificateAuthorityId)
    {
        try
        {
            _library = EuSignCpLibraryFactory.Create();
            _owner = _library.ReadPrivateKey(privateKeyPath, password,
                CAInformation.Instance.Cas?.FirstOrDefault(c => c.Index == certificateAuthorityId))?.Owner;
            return _owner != null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Both stores must be given the company before any report or ticket is saved or read.
    /// </summary>
    public void Initialize(string companyId)
    {
        _prroStorage.SetCompanyId(companyId);
        _documentStorage.SetCompanyId(companyId);
    }

    #region Forms

    public CreateCashierForm GetDefaultRegisterCashierBody() => FromKey(new CreateCashierForm
    {
        DocumentNumber = 1,
        ReportingDate = DateTime.Now,
        CashierModels = new List<CashierModel>()
    });

    public CreatePrroForm GetDefaultRegisterPrroBody() => FromKey(new CreatePrroForm
    {
        Action = CreatePrroFormActionType.FirstRegistration,
        PrroType = PrroType.Station,
        PrroOfflineModeWorkType = PrroOfflineModeWorkType.Working
    });

    /// <summary>
    /// Fallbacks run as follows. A key with an empty EDRPOU code takes its DRFO code as the tax
    /// number and is marked Individual. With an EDRPOU code present, that code is used and the
    /// signer type is Entities. The company name falls back to the signer name, and the signer name
    /// falls back to the common name.
    /// </summary>
    private T FromKey<T>(T form) where T : CreateFormBase
    {
        var signerName = string.IsNullOrWhiteSpace(_owner.SubjFullName) ? _owner.SubjCN : _owner.SubjFullName;
        form.TaxNumber = string.IsNullOrWhiteSpace(_owner.SubjEDRPOUCode) ? _owner.SubjDRFOCode : _owner.SubjEDRPOUCode;
        form.CompanyName = string.IsNullOrWhiteSpace(_owner.SubjOrg) ? signerName : _owner.SubjOrg;
        form.SenderEmail = _owner.SubjEMail;
        form.SignerName = signerName;
        form.TaxNumberFooter = _owner.SubjDRFOCode;
        form.SignerType = string.IsNullOrWhiteSpace(_owner.SubjEDRPOUCode) ? SignerType.Individual : SignerType.Entities;
        form.DocumentStan = DocumentStan.Report;
        form.PeriodType = PeriodType.Month;
        form.DocumentCNT = 1;
        form.DocumentNumberInPeriod = 1;
        form.CreatedDate = DateTime.Now;
        form.SigningDate = DateTime.Now;
        return form;
    }

    /// <summary>
    /// This returns Send's task directly. The cast to SubscriberType relies on the two enums
    /// sharing numeric values.
    /// </summary>
    public Task<bool> RegisterCashier(CreateCashierForm form)
    {
        var document = new RegisterCashierForm
        {
            Head = Head(form, "168", 2),
            Body = new RegisterCashierBody
            {
                TaxNumber = form.TaxNumber,
                CompanyName = form.CompanyName,
                DocumentNumber = form.DocumentNumber,
                CreatedDate = form.CreatedDate,
                Cashiers = form.CashierModels,
                SignerChoiceType = (SubscriberType)form.SignerType,
                TaxNumberFooter = form.TaxNumberFooter,
                SignerName = form.SignerName,
                SigningDate = form.SigningDate
            }
        };
        return Send(document, document.Head, form.SenderEmail, XmlDocumentSubType.RegisterCashierForm);
    }

    public async Task<bool> RegisterPrro(CreatePrroForm form)
    {
        // The unit is searched only among those stored for the current key's serial. With no
        // match, UnitAddress stays null.
        var businessUnit = (await _prroStorage.GetBusinessUnitByPrivateKeySerialNumber(_owner.Serial))?.FirstOrDefault(b => b.Entity == form.BusinessUnit);
        var document = new RegisterPrroForm
        {
            Head = Head(form, "166", 4),
            Body = new RegisterPrroBody
            {
                TaxNumber = form.TaxNumber,
                CompanyName = form.CompanyName,
                ActionType = form.Action,
                PrroFiscalNumber = form.PrroFiscalNumber,
                PrroChoiceType = form.PrroType,
                PrroOfflineModeWorkType = form.PrroOfflineModeWorkType,
                CheckoutName = form.CheckoutName,
                PrroLocalNumber = form.PrroLocalNumber,
                TaxationObjectIdentifier = form.BusinessUnit,
                UnitAddress = businessUnit?.Address,
                KATOTTG = form.KATOTTG,
                SignerChoiceType = form.SignerType,
                TaxNumberFooter = form.TaxNumberFooter,
                SignerName = form.SignerName,
                SigningDate = form.SigningDate
            }
        };
        return await Send(document, document.Head, form.SenderEmail, XmlDocumentSubType.RegisterPrroForm);
    }

    /// <summary>
    /// C_DOC_TYPE is the number of the same form in the period, C_DOC_CNT the number of the new
    /// (clarifying) report; the tax office code is the region's code and the district's.
    /// </summary>
    private static DeclarHead Head(CreateFormBase form, string subCode, int version) => new()
    {
        Tin = form.TaxNumber,
        DocumentCode = "J13",
        DocumentSubCode = subCode,
        DocumentVersion = version,
        DocumentType = form.DocumentNumberInPeriod,
        DocumentCnt = form.DocumentCNT,
        RegionCode = form.RegionCode,
        DistrictCode = form.DistrictCode,
        PeriodMonth = form.CreatedDate.Month,
        PeriodType = (int)form.PeriodType,
        PeriodYear = form.CreatedDate.Year,
        TaxOfficeCode = form.RegionCode * 100 + form.DistrictCode,
        DocumentStan = (int)form.DocumentStan,
        FillDate = form.CreatedDate
    };

    /// <summary>
    /// The tax service's file name of a form: region, district, tax number, form code, state, numbers,
    /// period and tax office.
    /// </summary>
    private static string FileName(DeclarHead head) => string.Create(CultureInfo.InvariantCulture,
        $"{head.RegionCode:00}{head.DistrictCode:00}{head.Tin?.PadLeft(10, '0')}{head.DocumentCode}{head.DocumentSubCode}{head.DocumentVersion:00}" +
        $"{head.DocumentStan}{head.DocumentType:00}{head.DocumentCnt:0000000}{head.PeriodType}{head.PeriodMonth:00}{head.PeriodYear}{head.TaxOfficeCode:0000}.XML");

    /// <summary>
    /// Files the form and keeps it with its ticket; true when the tax service accepted it.
    /// </summary>
    private async Task<bool> Send<T>(T document, DeclarHead head, string senderEmail, XmlDocumentSubType type)
    {
        // A new Id is drawn for every call, so filing the same form twice stores two reports.
        var report = new Report { Id = Guid.NewGuid(), FileName = FileName(head), Xml = XmlConvertor.Serialize(document), CreatedAt = DateTime.Now, Type = (int)type };
        // The tax service certificate is downloaded again on every send.
        var certificate = await Http.GetByteArrayAsync($"{Url}/cert");
        // Post throws on a non-success status. In that case nothing below runs, so neither the
        // report nor a ticket is stored.
        var answer = await Post("report", _library.ProtectTaxReport(senderEmail, certificate, report.FileName, Encoding.UTF8.GetBytes(report.Xml)));
        if (!await _documentStorage.SaveOrUpdateReport(report))
            throw new Exception($"Помилка збереження документа {report.FileName}");

        var ticket = await SaveTicket(answer);
        // A missing RESULT element casts to null, which counts as refused. Only the value 1 yields
        // true.
        return (int?)XElement.Parse(ticket.Response).Element("RESULT") == 1;
    }

    #endregion

    #region Tickets

    public async Task<List<Ticket>> GetTicketsFromTax()
    {
        // The request proves the key by signing its own serial. The answer is a JSON array whose
        // items System.Text.Json reads as base64 strings, one protected ticket each.
        var answer = await Post("tickets", _library.Sign(Encoding.UTF8.GetBytes(_owner.Serial)));
        var tickets = new List<Ticket>();
        foreach (var ticket in JsonSerializer.Deserialize<List<byte[]>>(answer))
            tickets.Add(await SaveTicket(ticket));
        return tickets;
    }

    /// <summary>
    /// Unwraps a ticket and keeps it, once, with the form it names.
    /// </summary>
    private async Task<Ticket> SaveTicket(byte[] protectedTicket)
    {
        // Deduplication is by receipt number alone. A ticket already stored is returned as it was
        // first saved, and the new data is ignored.
        var container = _library.UnProtectTaxReceipt(protectedTicket);
        var number = container.ReceiptNumber.ToString(CultureInfo.InvariantCulture);
        var stored = await _documentStorage.GetTicketByNumber(number);
        if (stored != null) return stored;

        var response = Encoding.UTF8.GetString(container.Data);
        // FILENAME links the ticket to the report saved by Send under the same name. A ticket for
        // an unknown file still gets stored, with DocumentId Guid.Empty and Type 0.
        var report = await _documentStorage.GetReportByFileName((string)XElement.Parse(response).Element("FILENAME"));
        var ticket = new Ticket { Id = Guid.NewGuid(), DocumentId = report?.Id ?? Guid.Empty, Type = report?.Type ?? 0, Number = number, Response = response };
        if (!await _documentStorage.SaveTicket(ticket))
            throw new Exception($"Помилка збереження квитанції {number}");
        return ticket;
    }

    #endregion

    #region KATOTTG

    /// <summary>
    /// Top-level entries are the rows with a single level, whose parent is null.
    /// </summary>
    public Task<List<KATOTTGItem>> GetTopLevelKATOTTG() => GetKATOTTGByParentCode(null);

    /// <summary>
    /// ChildrenCount is found by scanning the whole list once per returned entry. An unknown code
    /// yields an empty list.
    /// </summary>
    public Task<List<KATOTTGItem>> GetKATOTTGByParentCode(string code) => Task.FromResult(Katottg.Value
        .Where(e => e.ParentCode == code)
        .Select(e => new KATOTTGItem { Code = e.Code, Name = e.Name, ChildrenCount = Katottg.Value.Count(c => c.ParentCode == e.Code) })
        .ToList());

    #endregion

    /// <summary>
    /// The trailing slash is removed so that "{Url}/cert" has exactly one slash. A missing setting
    /// leaves Url null, and the requests then go to a relative path.
    /// </summary>
    private string Url => _configuration["FiscalServer:Url"]?.TrimEnd('/');

    /// <summary>
    /// The body is read before the status check, so it is available for the error. A JSON error is
    /// read with web defaults, which means case-insensitive camelCase names. Any other body becomes
    /// the message. A code that is missing or not a member of ErrorCode maps to UnknownError.
    /// </summary>
    private async Task<byte[]> Post(string path, byte[] data)
    {
        using var response = await Http.PostAsync($"{Url}/{path}", new ByteArrayContent(data));
        var body = await response.Content.ReadAsByteArrayAsync();
        if (response.IsSuccessStatusCode) return body;

        var error = response.Content.Headers.ContentType?.MediaType == "application/json"
            ? JsonSerializer.Deserialize<ServerError>(body, new JsonSerializerOptions(JsonSerializerDefaults.Web))
            : new ServerError(null, Encoding.UTF8.GetString(body));
        throw new PrroServerException(Enum.TryParse(error?.Code, out ErrorCode code) ? code : ErrorCode.UnknownError, error?.Message);
    }

    /// <summary>
    /// This is the shape of the tax service's JSON error body: a code name matched against
    /// ErrorCode, and a message.
    /// </summary>
    private record ServerError(string Code, string Message);
}
