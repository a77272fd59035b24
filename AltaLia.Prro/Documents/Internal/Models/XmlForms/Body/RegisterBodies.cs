/*
 * Maps the bodies of the two registration forms to the DECLARBODY elements that XmlSerializer
 * writes and reads. Each date is held in a DateTime that the serializer ignores. It reaches the
 * XML only through a paired text property that converts with XmlConvertor.ToXmlDate and
 * FromXmlDate. Those text properties are hidden from System.Text.Json, so JSON carries the
 * DateTime instead. The enum fields have no XmlEnum attributes, so they are written as their
 * member names.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.XmlForms;
using AltaLia.Prro.Documents.Utils;

namespace AltaLia.Prro.Documents.Internal.Models.XmlForms.Body;

/// <summary>
/// DECLARBODY of the PRRO application: the filer, what is asked for, the PRRO, its business unit
/// and the signer.
/// </summary>
public class RegisterPrroBody
{
    [XmlElement("HTIN")]
    public string TaxNumber { get; set; }

    [XmlElement("HNAME")]
    public string CompanyName { get; set; }

    [XmlElement("HIPN")]
    public string Ipn { get; set; }

    [XmlElement("HDOCKIND")]
    public CreatePrroFormActionType ActionType { get; set; }

    [XmlElement("HFISCALNUM")]
    public long? PrroFiscalNumber { get; set; }

    /// <summary>
    /// XmlSerializer finds this method by its name and leaves HFISCALNUM out of the XML whenever
    /// PrroFiscalNumber has no value.
    /// </summary>
    public bool ShouldSerializePrroFiscalNumber() => PrroFiscalNumber.HasValue;

    [XmlElement("HPRROTYPE")]
    public PrroType PrroChoiceType { get; set; }

    [XmlElement("HOFFLINE")]
    public PrroOfflineModeWorkType PrroOfflineModeWorkType { get; set; }

    [XmlElement("HNAMEPRRO")]
    public string CheckoutName { get; set; }

    [XmlElement("HLOCALNUM")]
    public int PrroLocalNumber { get; set; }

    [XmlElement("HOBJ")]
    public long TaxationObjectIdentifier { get; set; }

    [XmlElement("HOBJADDR")]
    public string UnitAddress { get; set; }

    [XmlElement("HKATOTTG")]
    public string KATOTTG { get; set; }

    [XmlElement("HPAYSYS")]
    public string PaymentSystemName { get; set; }

    [XmlElement("HSIGNER")]
    public SignerType SignerChoiceType { get; set; }

    [XmlElement("HKBOS")]
    public string TaxNumberFooter { get; set; }

    [XmlElement("HBOS")]
    public string SignerName { get; set; }

    /// <summary>
    /// SigningDate is not written directly; SigningDateText below is its only route into and out of
    /// the XML.
    /// </summary>
    [XmlIgnore]
    public DateTime SigningDate { get; set; }

    /// <summary>
    /// The setter runs while HFILL is read, which fills SigningDate. The getter runs while the form
    /// is written and converts SigningDate as it stands, which is DateTime.MinValue if it was never
    /// set.
    /// </summary>
    [XmlElement("HFILL"), JsonIgnore]
    public string SigningDateText { get => XmlConvertor.ToXmlDate(SigningDate); set => SigningDate = XmlConvertor.FromXmlDate(value); }
}

/// <summary>
/// DECLARBODY of the cashier notice: the filer, the notice's number and date, the cashiers and
/// the signer.
/// </summary>
public class RegisterCashierBody
{
    [XmlElement("HTIN")]
    public string TaxNumber { get; set; }

    [XmlElement("HNAME")]
    public string CompanyName { get; set; }

    [XmlElement("HNUM")]
    public int DocumentNumber { get; set; }

    [XmlIgnore]
    public DateTime CreatedDate { get; set; }

    /// <summary>
    /// HDATE is paired with CreatedDate in the same way, so a form read from XML has CreatedDate
    /// filled from this text.
    /// </summary>
    [XmlElement("HDATE"), JsonIgnore]
    public string CreatedDateText { get => XmlConvertor.ToXmlDate(CreatedDate); set => CreatedDate = XmlConvertor.FromXmlDate(value); }

    /// <summary>
    /// Each cashier is written as a ROW element inside T1, in list order.
    /// </summary>
    [XmlArray("T1"), XmlArrayItem("ROW")]
    public List<CashierModel> Cashiers { get; set; }

    [XmlElement("HSIGNER")]
    public SubscriberType SignerChoiceType { get; set; }

    [XmlElement("HKBOS")]
    public string TaxNumberFooter { get; set; }

    [XmlElement("HBOS")]
    public string SignerName { get; set; }

    [XmlIgnore]
    public DateTime SigningDate { get; set; }

    [XmlElement("HFILL"), JsonIgnore]
    public string SigningDateText { get => XmlConvertor.ToXmlDate(SigningDate); set => SigningDate = XmlConvertor.FromXmlDate(value); }
}
