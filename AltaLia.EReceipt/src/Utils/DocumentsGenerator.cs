/*
 * Renders PDF documents through an injected converter. A ticket passes caller-supplied HTML
 * straight to the converter. The cashier and PRRO registration forms read an HTML template from
 * DocumentsTemplates under the application base directory and fill a model of strings.
 * TemplateBuilder.Build then writes that model into the StringBuilder, and the resulting text is
 * converted. Checkbox fields hold "checked" or an empty string, picked by comparing an enum on the
 * request body, and each form's output name gets a fixed prefix.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using AltaLia.EReceipt.Models.DocumentsBuilder;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Internal.Models.XmlForms.Body;
using AltaLia.PDFHelper.Models;
using AltaLia.PDFHelper.PDFConverter;
using Cashier = AltaLia.EReceipt.Models.DocumentsBuilder.Cashier;
using AppDomain = System.AppDomain;
using File = System.IO.File;

namespace AltaLia.EReceipt.Utils;

public class DocumentsGenerator : IDocumentsGenerator
{
    private readonly IPdfConverter _pdfConverter;

    public DocumentsGenerator(IPdfConverter pdfConverter)
    {
        _pdfConverter = pdfConverter;
    }

    /// <summary>
    /// Appends "_1" to the name, so fileName "abc" is converted as "abc_1"; data is passed on
    /// as-is.
    /// </summary>
    public PdfFileInfo GetTicket(string data, string fileName)
    {
        var fileInfo = _pdfConverter.Convert(fileName + "_1", data);
        return fileInfo;
    }

    public async Task<PdfFileInfo> GetCashierForm(RegisterCashierBody data, string fileName)
    {
        // The template is read from disk on every call, with no caching; a missing file makes
        // File.ReadAllTextAsync throw and no PDF is produced.
        var templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DocumentsTemplates",
            "CashierTemplate.html");
        var template = await File.ReadAllTextAsync(templatePath);
        var stringBuilder = new StringBuilder(template);
        // Each cashier's text is HTML-encoded before TemplateBuilder.Generate wraps it in a
        // paragraph, so the tags survive while characters such as < or & in names are escaped. A
        // null Cashiers list yields an empty array. Dates and numbers use ToString with the
        // current culture.
        var templateModel = new Cashier
        {
            CreatedAt = data.CreatedDate.ToString(),
            TIN = data.TaxNumber,
            Name = data.CompanyName,
            Number = data.DocumentNumber.ToString(),
            Cashiers = TemplateBuilder.Generate("<p>{0}</p>", data.Cashiers?.Select(c => WebUtility.HtmlEncode(
                $"Касир: {c.ResponsiblePersonName}, податковий номер: {c.ResponsiblePersonTaxNumber}, " +
                $"ідентифікатор ключа: {c.ResponsiblePersonPrivateKeyIdentifier}, роль: {c.ResponsiblePersonRole}")) ?? Array.Empty<string>()),
            IsIndividual = IsIndividual(data),
            IsEntities = IsEntities(data),
            SigningDate = data.SigningDate.ToString(),
            SignerName = data.SignerName,
            SignerTaxNumber = data.TaxNumberFooter
        };
        // The filled text is read back from stringBuilder afterwards, so Build must run before
        // ToString.
        TemplateBuilder.Build(stringBuilder, templateModel);
        // With fileName "42" the converter receives "F1316802_42"; only the template read is
        // awaited, and the conversion itself runs synchronously.
        return _pdfConverter.Convert($"F1316802_{fileName}", stringBuilder.ToString());
    }

    public async Task<PdfFileInfo> GetPrroForm(RegisterPrroBody data, string fileName)
    {
        var templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DocumentsTemplates",
            "PrroTemplate.html");
        var template = await File.ReadAllTextAsync(templatePath);
        var stringBuilder = new StringBuilder(template);
        // PrroItems is one encoded paragraph built inline. Each checkbox property is "checked"
        // only when its enum member matches the body's value and empty otherwise, so the template
        // receives either the attribute text or nothing.
        var templateModel = new Models.DocumentsBuilder.Prro()
        {
            TIN = data.TaxNumber,
            Name = data.CompanyName,
            IsIndividual = IsIndividual(data),
            IsEntities = IsEntities(data),
            SigningDate = data.SigningDate.ToString(),
            SignerName = data.SignerName,
            SignerTaxNumber = data.TaxNumberFooter,
            BuId = data.TaxationObjectIdentifier.ToString(),
            BuAddress = data.UnitAddress.ToString(),
            BuName = data.UnitAddress,
            IPN = data.Ipn,
            KATOTTG = data.KATOTTG,
            PaymentSystemName = data.PaymentSystemName,
            PrroItems = "<p>" + WebUtility.HtmlEncode($"ПРРО: {data.CheckoutName}, локальний номер: {data.PrroLocalNumber}, " +
                $"фіскальний номер: {data.PrroFiscalNumber}") + "</p>",
            IsCancelRegistration = data.ActionType == CreatePrroFormActionType.CancelRegistrationWork
                ? "checked"
                : string.Empty,
            IsChanges = data.ActionType == CreatePrroFormActionType.Changes ? "checked" : string.Empty,
            IsInternetSales = data.PrroChoiceType == PrroType.IntherstSale ? "checked" : string.Empty,
            IsMovable = data.PrroChoiceType == PrroType.Movable ? "checked" : string.Empty,
            IsRegistration = data.ActionType == CreatePrroFormActionType.FirstRegistration ? "checked" : string.Empty,
            IsResumptionWork = data.ActionType == CreatePrroFormActionType.ResumptionWork ? "checked" : string.Empty,
            IsSelfCheckout = data.PrroChoiceType == PrroType.SelfCheckout ? "checked" : string.Empty,
            IsStationary = data.PrroChoiceType == PrroType.Station ? "checked" : string.Empty,
            IsReregistration =
                data.ActionType == CreatePrroFormActionType.ReRegistration ? "checked" : string.Empty,
            NotWorking = data.PrroOfflineModeWorkType == PrroOfflineModeWorkType.NotWorking ? "checked" : string.Empty,
            Working = data.PrroOfflineModeWorkType == PrroOfflineModeWorkType.Working ? "checked" : string.Empty,
            WorkingWithReservePrro =
                data.PrroOfflineModeWorkType == PrroOfflineModeWorkType.WorkingWithReservePrro ? "checked" : string.Empty
        };
        TemplateBuilder.Build(stringBuilder, templateModel);
        // Uses the same naming scheme as the cashier form with a different prefix, e.g.
        // "F1316604_42".
        return _pdfConverter.Convert($"F1316604_{fileName}", stringBuilder.ToString());
    }

    /// <summary>
    /// The overloads come in pairs because the cashier body's signer choice is a SubscriberType and
    /// the PRRO body's is a SignerType; overload resolution picks one by the body type.
    /// </summary>
    private string IsEntities(RegisterCashierBody body)
    {
        return body.SignerChoiceType is SubscriberType.Entities ? "checked" : string.Empty;
    }

    private string IsIndividual(RegisterCashierBody body)
    {
        return body.SignerChoiceType is SubscriberType.Individual ? "checked" : string.Empty;
    }

    private string IsEntities(RegisterPrroBody body)
    {
        return body.SignerChoiceType is SignerType.Entities ? "checked" : string.Empty;
    }

    private string IsIndividual(RegisterPrroBody body)
    {
        return body.SignerChoiceType is SignerType.Individual ? "checked" : string.Empty;
    }
}
