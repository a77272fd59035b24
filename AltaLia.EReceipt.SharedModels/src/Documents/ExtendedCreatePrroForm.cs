/*
 * Extends CreatePrroForm with a serial number and a company id. Its constructors fill default
 * dates both when a form starts empty and when one is copied from an existing form.
 */
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Models.XmlForms;

namespace AltaLia.EReceipt.SharedModels.Documents;

public class ExtendedCreatePrroForm : CreatePrroForm
{
    /// <summary>
    /// Stamps only the created and signing dates with local time; no reporting date is set here.
    /// </summary>
    public ExtendedCreatePrroForm() : base()
    {
        CreatedDate = DateTime.Now;
        SigningDate = DateTime.Now;
    }
    /// <summary>
    /// Copies the listed fields from form. CheckoutName is always set to a fixed literal rather
    /// than the source value, and a CreatedDate or SigningDate equal to DateTime.MinValue becomes
    /// the local current time.
    /// </summary>
    public ExtendedCreatePrroForm(CreatePrroForm form)
    {
        RegionCode = form.RegionCode;
        DocumentNumberInPeriod = form.DocumentNumberInPeriod;
        PrroType = form.PrroType;
        Action = form.Action;
        CheckoutName = "HiPOS";
        PrroLocalNumber = form.PrroLocalNumber;
        PrroOfflineModeWorkType = form.PrroOfflineModeWorkType;
        CompanyName = form.CompanyName;
        CreatedDate = form.CreatedDate == DateTime.MinValue ? DateTime.Now : form.CreatedDate;
        DistrictCode = form.DistrictCode;
        DocumentCNT = form.DocumentCNT;
        DocumentStan = form.DocumentStan;
        PeriodType = form.PeriodType;
        TaxNumber = form.TaxNumber;
        TaxNumberFooter = form.TaxNumberFooter;
        CompanyName = form.CompanyName;
        SignerName = form.SignerName;
        SigningDate = form.SigningDate == DateTime.MinValue ? DateTime.Now : form.SigningDate;
        SignerType = form.SignerType;
        SenderEmail = form.SenderEmail;
    }
    public string? SerialNumber { get; set; }
    public Guid CompanyId { get; set; }
}
