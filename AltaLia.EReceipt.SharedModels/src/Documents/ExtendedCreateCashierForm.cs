/*
 * Extends the cashier form with a serial number and a company id. Both constructors make sure the
 * created and signing dates are filled, whether the form starts empty or is copied from another.
 */
using AltaLia.Prro.Documents.Models.XmlForms;

namespace AltaLia.EReceipt.SharedModels.Documents;

public class ExtendedCreateCashierForm : CreateCashierForm
{
    /// <summary>
    /// Copies the source form field by field. A null CashierModels becomes an empty list, and a
    /// CreatedDate or SigningDate still at DateTime.MinValue, the value of an unset DateTime,
    /// becomes the local current time. ReportingDate is copied unchanged, even if it is MinValue.
    /// </summary>
    public ExtendedCreateCashierForm(CreateCashierForm form)
    {
        RegionCode = form.RegionCode;
        DocumentNumberInPeriod = form.DocumentNumberInPeriod;
        CashierModels = form.CashierModels ?? new List<CashierModel>();
        CompanyName = form.CompanyName;
        CreatedDate = form.CreatedDate == DateTime.MinValue ? DateTime.Now : form.CreatedDate;
        DistrictCode = form.DistrictCode;
        DocumentCNT = form.DocumentCNT;
        DocumentNumber = form.DocumentNumber;
        DocumentStan = form.DocumentStan;
        PeriodType = form.PeriodType;
        TaxNumber = form.TaxNumber;
        TaxNumberFooter = form.TaxNumberFooter;
        CompanyName = form.CompanyName;
        SenderEmail = form.SenderEmail;
        SignerName = form.SignerName;
        SigningDate = form.SigningDate == DateTime.MinValue ? DateTime.Now : form.SigningDate;
        SignerType = form.SignerType;
        ReportingDate = form.ReportingDate;
    }

    public ExtendedCreateCashierForm()
    {
        CreatedDate = DateTime.Now;
        SigningDate = DateTime.Now;
        ReportingDate = DateTime.Now;
    }

    public string? SerialNumber { get; set; }

    public Guid CompanyId { get; set; }
}
