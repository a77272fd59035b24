using AltaLia.Prro.Documents.Enums;

namespace AltaLia.Prro.Documents.Models.XmlForms;

/// <summary>
/// The head of a registration form sent to the tax service: the tax office (region and
/// district), the document's number and state, the filer and the signer.
/// </summary>
public abstract class CreateFormBase
{
    public int RegionCode { get; set; }
    public int DistrictCode { get; set; }
    public int DocumentNumberInPeriod { get; set; }
    public int DocumentCNT { get; set; }
    public DocumentStan DocumentStan { get; set; } = DocumentStan.Report;
    public PeriodType PeriodType { get; set; } = PeriodType.Month;
    public string TaxNumber { get; set; }
    public string CompanyName { get; set; }
    public string SenderEmail { get; set; }
    public DateTime CreatedDate { get; set; }
    public string SignerName { get; set; }
    public string TaxNumberFooter { get; set; }
    public DateTime SigningDate { get; set; }
    public SignerType SignerType { get; set; }
}

/// <summary>
/// Application to register, change or cancel a PRRO (form J1316604).
/// </summary>
public class CreatePrroForm : CreateFormBase
{
    public CreatePrroFormActionType Action { get; set; }
    public long? PrroFiscalNumber { get; set; }
    public PrroType PrroType { get; set; }
    public PrroOfflineModeWorkType PrroOfflineModeWorkType { get; set; }
    public string CheckoutName { get; set; }
    public int PrroLocalNumber { get; set; }
    /// <summary>
    /// Entity of the business unit the PRRO works in.
    /// </summary>
    public long BusinessUnit { get; set; }
    public string KATOTTG { get; set; }
}

/// <summary>
/// Notice of the cashiers who work with the taxpayer's PRRO (form J1316802).
/// </summary>
public class CreateCashierForm : CreateFormBase
{
    public int DocumentNumber { get; set; }
    public DateTime ReportingDate { get; set; }
    public List<CashierModel> CashierModels { get; set; }
}

public class CashierModel
{
    public string ResponsiblePersonTaxNumber { get; set; }
    public string ResponsiblePersonName { get; set; }
    public string ResponsiblePersonPrivateKeyIdentifier { get; set; }
    public string ResponsiblePersonRole { get; set; }
}
