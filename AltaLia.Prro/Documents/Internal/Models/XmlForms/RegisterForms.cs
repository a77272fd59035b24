using System.Text.Json.Serialization;
using System.Xml.Serialization;
using AltaLia.Prro.Documents.Internal.Models.XmlForms.Body;
using AltaLia.Prro.Documents.Utils;

namespace AltaLia.Prro.Documents.Internal.Models.XmlForms;

/// <summary>
/// The cashier notice (J1316802) as the tax service's DECLAR document.
/// </summary>
[XmlRoot("DECLAR")]
public class RegisterCashierForm
{
    [XmlElement("DECLARHEAD")]
    public DeclarHead Head { get; set; }

    [XmlElement("DECLARBODY")]
    public RegisterCashierBody Body { get; set; }
}

/// <summary>
/// The PRRO application (J1316604) as the tax service's DECLAR document.
/// </summary>
[XmlRoot("DECLAR")]
public class RegisterPrroForm
{
    [XmlElement("DECLARHEAD")]
    public DeclarHead Head { get; set; }

    [XmlElement("DECLARBODY")]
    public RegisterPrroBody Body { get; set; }
}

/// <summary>
/// DECLARHEAD: the filer, the form code (C_DOC, C_DOC_SUB, C_DOC_VER), the tax office and the
/// reporting period.
/// </summary>
public class DeclarHead
{
    [XmlElement("TIN")]
    public string Tin { get; set; }

    [XmlElement("C_DOC")]
    public string DocumentCode { get; set; }

    [XmlElement("C_DOC_SUB")]
    public string DocumentSubCode { get; set; }

    [XmlElement("C_DOC_VER")]
    public int DocumentVersion { get; set; }

    [XmlElement("C_DOC_TYPE")]
    public int DocumentType { get; set; }

    [XmlElement("C_DOC_CNT")]
    public int DocumentCnt { get; set; }

    [XmlElement("C_REG")]
    public int RegionCode { get; set; }

    [XmlElement("C_RAJ")]
    public int DistrictCode { get; set; }

    [XmlElement("PERIOD_MONTH")]
    public int PeriodMonth { get; set; }

    [XmlElement("PERIOD_TYPE")]
    public int PeriodType { get; set; }

    [XmlElement("PERIOD_YEAR")]
    public int PeriodYear { get; set; }

    [XmlElement("C_STI_ORIG")]
    public int TaxOfficeCode { get; set; }

    [XmlElement("C_DOC_STAN")]
    public int DocumentStan { get; set; }

    [XmlIgnore]
    public DateTime FillDate { get; set; }

    [XmlElement("D_FILL"), JsonIgnore]
    public string FillDateText { get => XmlConvertor.ToXmlDate(FillDate); set => FillDate = XmlConvertor.FromXmlDate(value); }
}
