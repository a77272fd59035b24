// Stand-in for the tax service's fiscal server for software registers (PRRO), which can't be reached here.
// It speaks the plain protocol of AltaLia.Prro's ProgramRegistrar:
// - POST /fs/cmd: a command as signed JSON ({"command": "Objects"} or
//   {"command": "TransactionsRegistrarState", "numFiscal": n}), answered with JSON; {"Command": "ServerState"}
//   may come unsigned (the Web UI's online check) and is answered with the server's UTC time;
// - POST /fs/doc: a document (CHECK or ZREP XML) signed with the signing library (CMS, data attached),
//   answered with a signed TICKET (UID, ORDERNUM, ORDERTAXNUM, SHIFTID);
// - a refusal is HTTP 400 with {"code": the error's name, "message": its text}.
// Signatures are checked, and tickets signed, through the same signing library (the EUSignCP stand-in); the
// server's own key is made at start. The signer's EDRPOU (else DRFO) code names the taxpayer. Taxpayers, their
// business units and registers come from taxpayers.json (setting "Taxpayers"); registers' local numbers, shifts,
// shift totals and documents are kept in memory, and fiscal numbers and shift numbers are given in sequence.
// Refused as the tax service refuses: a bad signature, an unknown register or one of another taxpayer, a local
// number out of turn, a shift opened twice, a document with no open shift, a Z report whose totals differ from
// the shift's documents, and closing a shift before its Z report.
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
        return app;
    }

    private static async Task<byte[]> Read(HttpRequest request)
    {
        using var body = new MemoryStream();
        await request.Body.CopyToAsync(body);
        return body.ToArray();
    }
}

class Server
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly List<Taxpayer> _taxpayers;
    private readonly IEuSignCpLibrary _library = EuSignCpLibraryFactory.Create();
    private readonly Dictionary<long, RegistrarState> _registrars = new();
    private readonly List<Document> _documents = new();
    private long _lastFiscalNumber, _lastShiftId;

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
            byte[] data;
            string signer;
            try
            {
                var verified = _library.Verify(body);
                data = verified.Data;
                signer = string.IsNullOrEmpty(verified.SignInfo.SubjEDRPOUCode) ? verified.SignInfo.SubjDRFOCode : verified.SignInfo.SubjEDRPOUCode;
            }
            catch (Exception e)
            {
                return Refuse("CryptographyError", $"Помилка перевірки підпису: {e.Message}");
            }

            try
            {
                return handle(data, signer);
            }
            catch (Refusal refusal)
            {
                return Refuse(refusal.Code, refusal.Message);
            }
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
                return Results.Json(new { ShiftState = registrar.Shift == null ? 0 : 1, NextLocalNum = registrar.NextLocalNum });
            default:
                throw new Refusal("UnknownError", $"Невідома команда {command.Command}");
        }
    }

    public IResult Document(byte[] data, string signer)
    {
        var xml = XElement.Parse(Encoding.UTF8.GetString(data));
        var isZReport = xml.Name == "ZREP";
        var head = xml.Element(isZReport ? "ZREPHEAD" : "CHECKHEAD") ?? throw new Refusal("DocumentValidation", $"Невідомий документ {xml.Name}");
        var registrar = Access(signer, (long)head.Element("CASHREGISTERNUM"));
        var orderNumber = (long)head.Element("ORDERNUM");
        if (orderNumber != registrar.NextLocalNum)
            throw new Refusal("DocumentValidation", $"Локальний номер документа {orderNumber} не відповідає очікуваному {registrar.NextLocalNum}");

        var documentType = isZReport ? -1 : (int)head.Element("DOCTYPE");
        var shift = registrar.Shift;
        if (documentType == 100)
        {
            if (shift != null) throw new Refusal("ShiftAlreadyOpened", $"Зміну вже відкрито ({shift.Id})");
            shift = registrar.Shift = new Shift { Id = ++_lastShiftId };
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
        else
        {
            var subType = (int?)head.Element("DOCSUBTYPE") ?? 0;
            shift.Totals[subType] = (shift.Totals.GetValueOrDefault(subType).Sum + ((decimal?)xml.Element("CHECKTOTAL")?.Element("SUM") ?? 0),
                shift.Totals.GetValueOrDefault(subType).Count + 1);
        }

        var fiscalNumber = (++_lastFiscalNumber).ToString();
        _documents.Add(new Document(registrar.FiscalNumber, shift.Id, fiscalNumber, orderNumber, DateTime.Now, xml.ToString()));
        registrar.NextLocalNum++;
        var ticket = new XElement("TICKET",
            new XElement("UID", (string)head.Element("UID")),
            new XElement("ORDERNUM", orderNumber),
            new XElement("ORDERTAXNUM", fiscalNumber),
            new XElement("SHIFTID", shift.Id),
            new XElement("VER", 1));
        return Results.Bytes(_library.Sign(Encoding.UTF8.GetBytes(ticket.ToString())));
    }

    private RegistrarState Access(string signer, long fiscalNumber)
    {
        var owner = _taxpayers.FirstOrDefault(t => t.BusinessUnits.Any(b => b.Registrars.Any(r => r.FiscalNumber == fiscalNumber)))
                    ?? throw new Refusal("TransactionsRegistrarAbsent", $"ПРРО з фіскальним номером {fiscalNumber} не зареєстровано");
        if (owner.Edrpou != signer)
            throw new Refusal("OperatorAccessToTransactionsRegistrarNotGranted", $"Оператору не надано доступ до ПРРО {fiscalNumber}");
        if (!_registrars.TryGetValue(fiscalNumber, out var registrar))
            _registrars[fiscalNumber] = registrar = new RegistrarState { FiscalNumber = fiscalNumber };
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

record CommandRequest(string Command, long NumFiscal);
record Taxpayer(string Edrpou, List<BusinessUnit> BusinessUnits);
record BusinessUnit(long Entity, string Name, string OrgName, string Address, bool ChiefCashier, List<Registrar> Registrars);
record Registrar(long FiscalNumber, long LocalNumber, string Name);
record Document(long RegistrarFiscalNumber, long ShiftId, string FiscalNumber, long OrderNumber, DateTime ReceivedAt, string Xml);

class RegistrarState
{
    public long FiscalNumber { get; init; }
    public long NextLocalNum { get; set; } = 1;
    public Shift Shift { get; set; }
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
