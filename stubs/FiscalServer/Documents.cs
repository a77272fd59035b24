// Stand-in for the tax service's document-receiving role (tax forms filed by a taxpayer), beside its fiscal server:
// - GET /fs/cert: the tax service's certificate, the one forms are enveloped for;
// - POST /fs/report: a form as the signing library's ProtectTaxReport makes it (transport header, signed, enveloped
//   for that certificate, signed again); answered with a ticket: a transport header carrying the ticket's number
//   ("RECEIPT=<n>"), then a SIGNED block of <TICKET> (FILENAME of the form, RESULT 1 accepted or 0 refused, MESSAGE);
// - POST /fs/tickets: any data signed by the taxpayer; answered with all of the taxpayer's tickets (JSON array, base64).
// The form's tax number (HTIN) must be the signer's. An accepted J1316604 (PRRO application) changes the business unit
// HOBJ of the taxpayer: a first registration adds a register under the next fiscal number, a cancellation removes the
// register HFISCALNUM, any other kind gives it the form's name and local number. An accepted J1316802 (cashier notice)
// adds its cashiers (T1 rows) to the taxpayer's cashiers. Kept in memory like the rest of the server's data.
using System.Text;
using System.Xml.Linq;
using EUSignCP.ios;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

partial class Server
{
    private readonly Dictionary<string, List<Cashier>> _cashiers = new();
    private readonly List<(string Taxpayer, byte[] Ticket)> _tickets = new();

    public void MapDocuments(WebApplication app)
    {
        app.MapGet("/fs/cert", () => Results.Bytes(Certificate()));
        app.MapPost("/fs/report", async (HttpRequest request) => Report(await Body(request)));
        app.MapPost("/fs/tickets", async (HttpRequest request) => Answer(await Body(request), Tickets));
    }

    private static async Task<byte[]> Body(HttpRequest request)
    {
        using var body = new MemoryStream();
        await request.Body.CopyToAsync(body);
        return body.ToArray();
    }

    /// <summary>
    /// The server's own certificate, as its signatures carry it.
    /// </summary>
    private byte[] Certificate() => new CmsSignedData(_library.Sign(new byte[1])).GetCertificates("Collection").GetMatches(null)
        .Cast<X509Certificate>().First().GetEncoded();

    private IResult Report(byte[] body)
    {
        lock (_documents)
        {
            string taxpayer;
            XElement form;
            try
            {
                var report = _library.UnProtectTaxReceipt(body);
                var signer = report.SignInfo.First();
                taxpayer = string.IsNullOrEmpty(signer.SubjEDRPOUCode) ? signer.SubjDRFOCode : signer.SubjEDRPOUCode;
                form = XElement.Parse(Encoding.UTF8.GetString(report.Data));
            }
            catch (Exception e)
            {
                return Refuse("CryptographyError", $"Помилка перевірки документа: {e.Message}");
            }

            var (result, message) = (1, string.Empty);
            try
            {
                message = Register(form, taxpayer);
            }
            catch (Refusal refusal)
            {
                (result, message) = (0, refusal.Message);
            }
            var fileName = Encoding.UTF8.GetString(body).Split('\n').TakeWhile(line => line != string.Empty)
                .FirstOrDefault(line => line.StartsWith("FILENAME="))?["FILENAME=".Length..];
            var ticket = new XElement("TICKET", new XElement("FILENAME", fileName), new XElement("RESULT", result), new XElement("MESSAGE", message));
            IEUSignCP.AppendCryptoHeader("UA1", IEUSignCP.EU_HEADER_PART_TYPE.SIGNED, _library.Sign(Encoding.UTF8.GetBytes(ticket.ToString())), out var signed);
            var answer = Encoding.UTF8.GetBytes($"TRANSPORT UA1\nRECEIPT={_tickets.Count + 1}\n\n").Concat(signed).ToArray();
            _tickets.Add((taxpayer, answer));
            return Results.Bytes(answer);
        }
    }

    private IResult Tickets(byte[] data, string signer) =>
        Results.Json(_tickets.Where(t => t.Taxpayer == signer).Select(t => t.Ticket).ToList());

    /// <summary>
    /// Does what the form asks and tells what was done; a refusal tells why.
    /// </summary>
    private string Register(XElement form, string taxpayer)
    {
        var head = form.Element("DECLARHEAD");
        var body = form.Element("DECLARBODY");
        if ((string)body?.Element("HTIN") != taxpayer)
            throw new Refusal("DocumentValidation", $"Податковий номер {(string)body?.Element("HTIN")} не відповідає підписувачу {taxpayer}");

        var code = (string)head?.Element("C_DOC") + (string)head?.Element("C_DOC_SUB");
        if (code == "J13168")
        {
            var cashiers = body.Element("T1")?.Elements("ROW").Select(row => new Cashier((string)row.Element("ResponsiblePersonTaxNumber"),
                (string)row.Element("ResponsiblePersonName"), (string)row.Element("ResponsiblePersonPrivateKeyIdentifier"))).ToList() ?? new();
            if (!_cashiers.TryGetValue(taxpayer, out var known))
                _cashiers[taxpayer] = known = new List<Cashier>();
            known.AddRange(cashiers);
            return $"Повідомлення прийнято, касирів додано: {cashiers.Count}";
        }
        if (code != "J13166")
            throw new Refusal("DocumentValidation", $"Форму {code} не приймаємо");

        var unit = _taxpayers.FirstOrDefault(t => t.Edrpou == taxpayer)?.BusinessUnits.FirstOrDefault(b => b.Entity == (long?)body.Element("HOBJ"))
                   ?? throw new Refusal("DocumentValidation", $"Господарську одиницю {(string)body.Element("HOBJ")} платника {taxpayer} не знайдено");
        var localNumber = (long)body.Element("HLOCALNUM");
        var name = (string)body.Element("HNAMEPRRO");
        if ((string)body.Element("HDOCKIND") == "FirstRegistration")
        {
            if (unit.Registrars.Any(r => r.LocalNumber == localNumber))
                throw new Refusal("DocumentValidation", $"Локальний номер {localNumber} вже має ПРРО господарської одиниці");
            var fiscalNumber = _taxpayers.SelectMany(t => t.BusinessUnits).SelectMany(b => b.Registrars).Select(r => r.FiscalNumber).DefaultIfEmpty(4000000000).Max() + 1;
            unit.Registrars.Add(new Registrar(fiscalNumber, localNumber, name));
            return $"ПРРО зареєстровано, фіскальний номер {fiscalNumber}";
        }

        var registrar = unit.Registrars.FirstOrDefault(r => r.FiscalNumber == (long?)body.Element("HFISCALNUM"))
                        ?? throw new Refusal("TransactionsRegistrarAbsent", $"ПРРО {(string)body.Element("HFISCALNUM")} не знайдено");
        unit.Registrars.Remove(registrar);
        if ((string)body.Element("HDOCKIND") == "CancelRegistrationWork")
            return $"Реєстрацію ПРРО {registrar.FiscalNumber} скасовано";
        unit.Registrars.Add(registrar with { LocalNumber = localNumber, Name = name });
        return $"Дані ПРРО {registrar.FiscalNumber} змінено";
    }
}

record Cashier(string TaxNumber, string Name, string KeyId);
