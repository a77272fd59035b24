// Stand-in for the tax service's fiscal server for software registers (PRRO), which can't be reached here.
// It speaks the plain protocol of AltaLia.Prro's ProgramRegistrar:
// - POST /fs/cmd: a command as signed JSON, answered with JSON: {"command": "Objects"};
//   {"command": "TransactionsRegistrarState", "numFiscal": n} (shift, next local number, the offline session
//   prepared for the register: id, seed, next offline number, and the minutes spent offline in the last
//   session and this month); {"command": "OfflinePackage", "numFiscal": n, "documents": [signed documents,
//   base64]} (the documents made offline, registered in turn, answered with [{orderTaxNum, shiftId}]);
//   {"command": "Documents", "numFiscal": n, "from": t, "to": t} (the register's documents of the period:
//   [{fiscalNumber, shiftId, xml}]). {"Command": "ServerState"} may come unsigned (the Web UI's online check)
//   and is answered with the server's UTC time;
// - POST /fs/doc: a document (CHECK or ZREP XML) signed with the signing library (CMS, data attached),
//   answered with a signed TICKET (UID, ORDERNUM, ORDERTAXNUM, SHIFTID);
// - a refusal is HTTP 400 with {"code": the error's name, "message": its text}.
// The tax service's document-receiving role (tax forms and their tickets) is in Documents.cs.
// Signatures are checked, and tickets signed, through the same signing library (the EUSignCP stand-in); the
// server's own key is made at start. The signer's EDRPOU (else DRFO) code names the taxpayer. Taxpayers, their
// business units and registers come from taxpayers.json (setting "Taxpayers"); registers' local numbers, shifts,
// shift totals and documents are kept in memory, and fiscal numbers and shift numbers are given in sequence.
// An offline document (OFFLINE 1) keeps the fiscal number it was made with: {session}.{offline number}.{control},
// the control part made from the session's seed; each but the session's begin (DOCTYPE 102) carries the SHA-256
// of the document before it (PREVDOCHASH); the session's end (103) opens the next session.
// Refused as the tax service refuses: a bad signature, an unknown register or one of another taxpayer, a local
// number out of turn, a shift opened twice, a document with no open shift, a Z report whose totals differ from
// the shift's documents, closing a shift before its Z report, a refund naming no sale of the register, a storno
// (ORDERSTORNUM) of anything but the register's last check, and an offline document with a wrong fiscal number
// or previous hash. A cancelled check leaves the shift's totals; only checks of DOCTYPE 0 make them.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using AltaLia.EuSignCpWrapper;
using AltaLia.EuSignCpWrapper.Entities.Interfaces;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

FiscalServer.Build(args).Run();

public static class FiscalServer
{
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var server = new Server(Path.Combine(AppContext.BaseDirectory, app.Configuration["Taxpayers"] ?? "taxpayers.json"));
        app.MapPost("/fs/cmd", async (HttpRequest request) => server.Answer(await Read(request), server.Command));
        app.MapPost("/fs/doc", async (HttpRequest request) => server.Answer(await Read(request), server.Document));
        server.MapDocuments(app);
        return app;
    }

    private static async Task<byte[]> Read(HttpRequest request)
    {
        using var body = new MemoryStream();
        await request.Body.CopyToAsync(body);
        return body.ToArray();
    }
}

partial class Server
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly List<Taxpayer> _taxpayers;
    private readonly IEuSignCpLibrary _library = EuSignCpLibraryFactory.Create();
    private readonly Dictionary<long, RegistrarState> _registrars = new();
    private readonly List<Document> _documents = new();
    private long _lastFiscalNumber, _lastShiftId, _lastOfflineSessionId;

    public Server(string taxpayersFile)
    {
        _taxpayers = JsonSerializer.Deserialize<List<Taxpayer>>(File.ReadAllText(taxpayersFile), Json);
        const string password = "fiscal-server";
        _library.ReadPrivateKey(OwnKey(password), password, null);
    }

    public IResult Answer(byte[] body, Func<byte[], string, IResult> handle)
    {
        // The server's state is told to anyone: that command may come unsigned, as plain JSON.
        if (Unsigned(body)?.Command == "ServerState")
            return Results.Json(new { UtcTime = DateTime.UtcNow });

        lock (_documents)
        {
            try
            {
                var (data, signer) = Verify(body);
                return handle(data, signer);
            }
            catch (Refusal refusal)
            {
                return Refuse(refusal.Code, refusal.Message);
            }
        }
    }

    /// <summary>
    /// The signed data and its signer's EDRPOU (else DRFO) code.
    /// </summary>
    private (byte[] Data, string Signer) Verify(byte[] signed)
    {
        try
        {
            var verified = _library.Verify(signed);
            return (verified.Data, string.IsNullOrEmpty(verified.SignInfo.SubjEDRPOUCode) ? verified.SignInfo.SubjDRFOCode : verified.SignInfo.SubjEDRPOUCode);
        }
        catch (Exception e)
        {
            throw new Refusal("CryptographyError", $"Помилка перевірки підпису: {e.Message}");
        }
    }

    private static CommandRequest Unsigned(byte[] body)
    {
        try
        {
            return JsonSerializer.Deserialize<CommandRequest>(body, Json);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static IResult Refuse(string code, string message) =>
        Results.Json(new { Code = code, Message = message }, statusCode: StatusCodes.Status400BadRequest);

    public IResult Command(byte[] data, string signer)
    {
        var command = JsonSerializer.Deserialize<CommandRequest>(data, Json);
        switch (command.Command)
        {
            case "Objects":
                return Results.Json(new { BusinessUnits = _taxpayers.FirstOrDefault(t => t.Edrpou == signer)?.BusinessUnits ?? new List<BusinessUnit>() });
            case "TransactionsRegistrarState":
                var registrar = Access(signer, command.NumFiscal);
                var monthly = registrar.OfflineSessions.Where(o => o.Begin >= DateTime.Today.AddDays(1 - DateTime.Today.Day)).Sum(o => (long)(o.End - o.Begin).TotalMinutes);
                return Results.Json(new
                {
                    ShiftState = registrar.Shift == null ? 0 : 1,
                    ShiftId = registrar.Shift?.Id ?? 0,
                    registrar.NextLocalNum,
                    OfflineSupported = monthly < 168 * 60,
                    registrar.OfflineSessionId,
                    registrar.OfflineSeed,
                    registrar.OfflineNextLocalNum,
                    OfflineSessionDuration = registrar.OfflineSessions.Select(o => (long)(o.End - o.Begin).TotalMinutes).LastOrDefault(),
                    OfflineSessionsMonthlyDuration = monthly
                });
            case "OfflinePackage":
                return Results.Json(command.Documents.Select(Verify).Select(d => Register(d.Data, d.Signer))
                    .Select(t => new { OrderTaxNum = (string)t.Element("ORDERTAXNUM"), ShiftId = (long)t.Element("SHIFTID") }).ToList());
            case "Documents":
                Access(signer, command.NumFiscal);
                return Results.Json(_documents.Where(d => d.RegistrarFiscalNumber == command.NumFiscal && d.Time >= command.From && d.Time <= command.To)
                    .Select(d => new { d.FiscalNumber, d.ShiftId, d.Xml }).ToList());
            default:
                throw new Refusal("UnknownError", $"Невідома команда {command.Command}");
        }
    }

    public IResult Document(byte[] data, string signer) =>
        Results.Bytes(_library.Sign(Encoding.UTF8.GetBytes(Register(data, signer).ToString())));

    /// <summary>
    /// Registers a document and gives its ticket.
    /// </summary>
    private XElement Register(byte[] data, string signer)
    {
        var xml = XElement.Parse(Encoding.UTF8.GetString(data));
        var isZReport = xml.Name == "ZREP";
        var head = xml.Element(isZReport ? "ZREPHEAD" : "CHECKHEAD") ?? throw new Refusal("DocumentValidation", $"Невідомий документ {xml.Name}");
        var registrar = Access(signer, (long)head.Element("CASHREGISTERNUM"));
        var orderNumber = (long)head.Element("ORDERNUM");
        if (orderNumber != registrar.NextLocalNum)
            throw new Refusal("DocumentValidation", $"Локальний номер документа {orderNumber} не відповідає очікуваному {registrar.NextLocalNum}");

        var (documentType, subType) = Kind(xml);
        var time = DateTime.ParseExact((string)head.Element("ORDERDATE") + (string)head.Element("ORDERTIME"), "ddMMyyyyHHmmss", CultureInfo.InvariantCulture);
        var offline = (bool?)head.Element("OFFLINE") == true;
        if (offline)
            CheckOffline(registrar, head, documentType, orderNumber);

        var shift = registrar.Shift;
        if (documentType == 100)
        {
            if (shift != null) throw new Refusal("ShiftAlreadyOpened", $"Зміну вже відкрито ({shift.Id})");
            shift = registrar.Shift = new Shift { Id = ++_lastShiftId };
        }
        else if (documentType is 102 or 103)
        {
            // The offline session's begin and end come with or without an open shift.
        }
        else if (shift == null)
            throw new Refusal("ShiftNotOpened", "Зміну не відкрито");
        else if (isZReport)
            CheckTotals(xml, shift);
        else if (documentType == 101)
        {
            if (!shift.ZReportRegistered) throw new Refusal("DocumentValidation", "Зміну не можна закрити без Z-звіту");
            registrar.Shift = null;
        }
        else if (subType == 1 && !_documents.Any(d => d.RegistrarFiscalNumber == registrar.FiscalNumber
                                                       && d.FiscalNumber == (string)head.Element("ORDERRETNUM") && Kind(XElement.Parse(d.Xml)) == (0, 0)))
            throw new Refusal("DocumentValidation", $"Чек продажу {(string)head.Element("ORDERRETNUM")} для повернення не знайдено");
        else if (subType == 5)
        {
            var last = _documents.LastOrDefault(d => d.RegistrarFiscalNumber == registrar.FiscalNumber);
            var canceled = last == null ? default : Kind(XElement.Parse(last.Xml));
            if (last?.FiscalNumber != (string)head.Element("ORDERSTORNUM") || canceled.Type is not (0 or 3) || canceled.SubType == 5)
                throw new Refusal("DocumentValidation", "Сторнувати можна лише останній чек ПРРО");
            AddTotals(shift, XElement.Parse(last.Xml), -1);
        }
        if (subType != 5)
            AddTotals(shift, xml, 1);

        if (documentType == 102)
            registrar.OfflineBegan = time;
        else if (documentType == 103)
        {
            registrar.OfflineSessions.Add((registrar.OfflineBegan, time));
            NewOfflineSession(registrar);
        }

        var fiscalNumber = offline ? (string)head.Element("ORDERTAXNUM") : (++_lastFiscalNumber).ToString();
        head.SetElementValue("ORDERTAXNUM", fiscalNumber);
        _documents.Add(new Document(registrar.FiscalNumber, shift?.Id ?? 0, fiscalNumber, orderNumber, time, xml.ToString()));
        registrar.NextLocalNum++;
        registrar.LastHash = Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();
        return new XElement("TICKET",
            new XElement("UID", (string)head.Element("UID")),
            new XElement("ORDERNUM", orderNumber),
            new XElement("ORDERTAXNUM", fiscalNumber),
            new XElement("SHIFTID", shift?.Id ?? 0),
            new XElement("VER", 1));
    }

    /// <summary>
    /// DOCTYPE and DOCSUBTYPE of a check; -1 for a Z report.
    /// </summary>
    private static (int Type, int SubType) Kind(XElement document) => document.Name == "ZREP"
        ? (-1, 0)
        : ((int)document.Element("CHECKHEAD")!.Element("DOCTYPE"), (int?)document.Element("CHECKHEAD")!.Element("DOCSUBTYPE") ?? 0);

    /// <summary>
    /// Adds a check of DOCTYPE 0 to the shift's totals by its DOCSUBTYPE, or takes it away (sign -1).
    /// </summary>
    private static void AddTotals(Shift shift, XElement check, int sign)
    {
        var (type, subType) = Kind(check);
        if (type != 0) return;
        var (sum, count) = shift.Totals.GetValueOrDefault(subType);
        shift.Totals[subType] = (sum + sign * ((decimal?)check.Element("CHECKTOTAL")?.Element("SUM") ?? 0), count + sign);
    }

    /// <summary>
    /// An offline document must have the next fiscal number of the register's offline session, whose
    /// control part is made from the session's seed, and, but for the session's begin, the hash of the
    /// document before it.
    /// </summary>
    private static void CheckOffline(RegistrarState registrar, XElement head, int documentType, long orderNumber)
    {
        var control = BitConverter.ToUInt32(SHA256.HashData(Encoding.UTF8.GetBytes($"{registrar.OfflineSeed},{registrar.FiscalNumber},{orderNumber}"))) % 1000;
        var expected = $"{registrar.OfflineSessionId}.{registrar.OfflineNextLocalNum}.{control}";
        if ((string)head.Element("ORDERTAXNUM") != expected)
            throw new Refusal("DocumentValidation", $"Офлайн фіскальний номер {(string)head.Element("ORDERTAXNUM")} не відповідає очікуваному {expected}");
        if (documentType != 102 && (string)head.Element("PREVDOCHASH") != registrar.LastHash)
            throw new Refusal("DocumentValidation", $"Хеш попереднього документа не відповідає (офлайн документ {orderNumber})");
        registrar.OfflineNextLocalNum++;
    }

    private void NewOfflineSession(RegistrarState registrar)
    {
        registrar.OfflineSessionId = ++_lastOfflineSessionId;
        registrar.OfflineSeed = Random.Shared.NextInt64(1, long.MaxValue);
        registrar.OfflineNextLocalNum = 1;
    }

    private RegistrarState Access(string signer, long fiscalNumber)
    {
        var owner = _taxpayers.FirstOrDefault(t => t.BusinessUnits.Any(b => b.Registrars.Any(r => r.FiscalNumber == fiscalNumber)))
                    ?? throw new Refusal("TransactionsRegistrarAbsent", $"ПРРО з фіскальним номером {fiscalNumber} не зареєстровано");
        if (owner.Edrpou != signer)
            throw new Refusal("OperatorAccessToTransactionsRegistrarNotGranted", $"Оператору не надано доступ до ПРРО {fiscalNumber}");
        if (!_registrars.TryGetValue(fiscalNumber, out var registrar))
        {
            _registrars[fiscalNumber] = registrar = new RegistrarState { FiscalNumber = fiscalNumber };
            NewOfflineSession(registrar);
        }
        return registrar;
    }

    /// <summary>
    /// Sales (DOCSUBTYPE 0) and refunds (1) by sum and count, service deposits (2) and issues (4) by sum.
    /// </summary>
    private static void CheckTotals(XElement report, Shift shift)
    {
        decimal Value(string part, string name) => (decimal?)report.Element(part)?.Element(name) ?? 0;
        var expected = new[] { shift.Totals.GetValueOrDefault(0).Sum, shift.Totals.GetValueOrDefault(0).Count, shift.Totals.GetValueOrDefault(1).Sum,
            shift.Totals.GetValueOrDefault(1).Count, shift.Totals.GetValueOrDefault(2).Sum, shift.Totals.GetValueOrDefault(4).Sum };
        var reported = new[] { Value("ZREPREALIZ", "SUM"), Value("ZREPREALIZ", "ORDERSCNT"), Value("ZREPRETURN", "SUM"),
            Value("ZREPRETURN", "ORDERSCNT"), Value("ZREPBODY", "SERVICEINPUT"), Value("ZREPBODY", "SERVICEOUTPUT") };
        if (!expected.SequenceEqual(reported))
            throw new Refusal("DocumentValidation", $"Підсумки Z-звіту ({string.Join("; ", reported)}) не відповідають документам зміни ({string.Join("; ", expected)})");
        shift.ZReportRegistered = true;
    }

    /// <summary>
    /// The server's own signing key: EC P-256 with a self-signed certificate, as PKCS#12.
    /// </summary>
    private static byte[] OwnKey(string password)
    {
        var generator = new ECKeyPairGenerator();
        generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
        var keys = generator.GenerateKeyPair();
        var name = new X509Name("C=UA,CN=Фіскальний сервер");
        var certificateGenerator = new X509V3CertificateGenerator();
        certificateGenerator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
        certificateGenerator.SetIssuerDN(name);
        certificateGenerator.SetSubjectDN(name);
        certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        certificateGenerator.SetNotAfter(DateTime.UtcNow.AddYears(1));
        certificateGenerator.SetPublicKey(keys.Public);
        var certificate = certificateGenerator.Generate(new Asn1SignatureFactory("SHA256withECDSA", keys.Private));
        var store = new Pkcs12StoreBuilder().Build();
        store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
        using var stream = new MemoryStream();
        store.Save(stream, password.ToCharArray(), new SecureRandom());
        return stream.ToArray();
    }
}

record CommandRequest(string Command, long NumFiscal, List<byte[]> Documents, DateTime From, DateTime To);
record Taxpayer(string Edrpou, List<BusinessUnit> BusinessUnits);
record BusinessUnit(long Entity, string Name, string OrgName, string Address, bool ChiefCashier, List<Registrar> Registrars);
record Registrar(long FiscalNumber, long LocalNumber, string Name);
record Document(long RegistrarFiscalNumber, long ShiftId, string FiscalNumber, long OrderNumber, DateTime Time, string Xml);

class RegistrarState
{
    public long FiscalNumber { get; init; }
    public long NextLocalNum { get; set; } = 1;
    public Shift Shift { get; set; }
    public string LastHash { get; set; }
    public long OfflineSessionId { get; set; }
    public long OfflineSeed { get; set; }
    public long OfflineNextLocalNum { get; set; }
    public DateTime OfflineBegan { get; set; }
    public List<(DateTime Begin, DateTime End)> OfflineSessions { get; } = new();
}

class Shift
{
    public long Id { get; init; }
    public Dictionary<int, (decimal Sum, int Count)> Totals { get; } = new();
    public bool ZReportRegistered { get; set; }
}

class Refusal(string code, string message) : Exception(message)
{
    public string Code { get; } = code;
}
