/*
 * Defines the XML shape of a check document read and written by XmlSerializer: the CHECK root with
 * its head, totals, payments, taxes, item lines and self-service terminal details. Each optional
 * list has a ShouldSerialize method, so a null or empty list produces no element at all. Dates and
 * times are held in DateTime properties that the serializer skips, and they reach the XML as text
 * converted by XmlConvertor. The head implements IRegistrarEntryHead, so checks and Z reports can
 * be handled alike through IRegistrarEntry.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Utils;

namespace AltaLia.Prro.Documents.Models.Receipt;

/// <summary>
/// A check document (CHECK): sale, refund, service deposit or issue, cash withdrawal, and the
/// shift and offline-session documents, which carry only a head.
/// </summary>
[XmlRoot("CHECK")]
public class ReceiptBase : IRegistrarEntry
{
    [XmlElement("CHECKHEAD")]
    public ReceiptHead Head { get; set; }

    /// <summary>
    /// Total may be null; GetFiscalCabinetUrl then puts 0.00 in the link's sm parameter.
    /// </summary>
    [XmlElement("CHECKTOTAL")]
    public ReceiptTotal Total { get; set; }

    [XmlArray("CHECKPAY"), XmlArrayItem("ROW")]
    public List<ReceiptPayItem> Pay { get; set; }

    /// <summary>
    /// XmlSerializer picks this up by its name. Pay?.Count &gt; 0 is false for both null and empty,
    /// so CHECKPAY appears only when there is at least one payment row.
    /// </summary>
    public bool ShouldSerializePay() => Pay?.Count > 0;

    [XmlArray("CHECKTAX"), XmlArrayItem("ROW")]
    public List<ReceiptTaxItem> Tax { get; set; }

    public bool ShouldSerializeTax() => Tax?.Count > 0;

    [XmlArray("CHECKBODY"), XmlArrayItem("ROW")]
    public List<ReceiptBodyItem> Body { get; set; }

    public bool ShouldSerializeBody() => Body?.Count > 0;

    [XmlElement("CHECKPTKS")]
    public ReceiptPtks Ptks { get; set; }

    /// <summary>
    /// This is an explicit implementation, so users of the interface get the head as
    /// IRegistrarEntryHead while the class keeps the concrete ReceiptHead. XmlSerializer only sees
    /// public members, so it does not write this property twice.
    /// </summary>
    IRegistrarEntryHead IRegistrarEntry.Head => Head;
}

public class ReceiptHead : IRegistrarEntryHead
{
    /// <summary>
    /// The value is written as its XmlEnum text, so SaleGoods goes out as 0 and OpenShift as 100.
    /// An XML value with no matching XmlEnum cannot be read into this enum.
    /// </summary>
    [XmlElement("DOCTYPE")]
    public DocumentType DocumentType { get; set; }

    [XmlElement("DOCSUBTYPE")]
    public CheckDocumentSubType DocumentSubType { get; set; }

    [XmlElement("UID")]
    public Guid Uid { get; set; }

    [XmlElement("TIN")]
    public string Tin { get; set; }

    [XmlElement("IPN")]
    public string Ipn { get; set; }

    [XmlElement("ORGNM")]
    public string OrganizationName { get; set; }

    [XmlElement("POINTNM")]
    public string PointName { get; set; }

    [XmlElement("POINTADDR")]
    public string PointAddress { get; set; }

    /// <summary>
    /// Date is not written directly; it reaches the XML only through OrderDate, and OrderTime's
    /// setter also reads it.
    /// </summary>
    [XmlIgnore]
    public DateTime Date { get; set; }

    /// <summary>
    /// The setter runs while ORDERDATE is read and fills Date; the getter formats Date when the
    /// head is written.
    /// </summary>
    [XmlElement("ORDERDATE"), JsonIgnore]
    public string OrderDate { get => XmlConvertor.ToXmlDate(Date); set => Date = XmlConvertor.FromXmlDate(value); }

    [XmlIgnore]
    public DateTime Time { get; set; }

    /// <summary>
    /// The setter combines the time text with whatever Date holds at that moment. ORDERDATE must
    /// therefore come before ORDERTIME in the XML, or the time is built on an unset Date. Writing
    /// keeps that order, because elements go out in declaration order.
    /// </summary>
    [XmlElement("ORDERTIME"), JsonIgnore]
    public string OrderTime { get => XmlConvertor.ToXmlTime(Time); set => Time = XmlConvertor.FromXmlTime(Date, value); }

    /// <summary>
    /// Local number of the document on the register.
    /// </summary>
    [XmlElement("ORDERNUM")]
    public long OrderNumber { get; set; }

    [XmlElement("CASHDESKNUM")]
    public long PrroLocalNumber { get; set; }

    /// <summary>
    /// GetFiscalCabinetUrl sends this number as the fn parameter, while FiscalNumber goes as id.
    /// </summary>
    [XmlElement("CASHREGISTERNUM")]
    public long FiscalrroNumber { get; set; }

    /// <summary>
    /// Fiscal number of the sale a refund returns.
    /// </summary>
    [XmlElement("ORDERRETNUM")]
    public string RefundNumber { get; set; }

    /// <summary>
    /// Fiscal number of the document a storno cancels.
    /// </summary>
    [XmlElement("ORDERSTORNUM")]
    public string StornoNumber { get; set; }

    [XmlElement("CASHIER")]
    public string CashierName { get; set; }

    /// <summary>
    /// Defaults to 1, so a head written without setting Version carries VER 1. Reading an XML that
    /// has no VER element also keeps 1.
    /// </summary>
    [XmlElement("VER")]
    public int Version { get; set; } = 1;

    /// <summary>
    /// Fiscal number of the document.
    /// </summary>
    [XmlElement("ORDERTAXNUM")]
    public string FiscalNumber { get; set; }

    [XmlElement("OFFLINE")]
    public bool Offline { get; set; }

    /// <summary>
    /// SHA-256 of the document before it in the offline session.
    /// </summary>
    [XmlElement("PREVDOCHASH")]
    public string PreviousDocumentHash { get; set; }

    [XmlElement("TESTING")]
    public bool? TestMode { get; set; }

    /// <summary>
    /// TESTING is omitted when TestMode is null. Only heads that set it explicitly, to true or
    /// false, carry the element.
    /// </summary>
    public bool ShouldSerializeTestMode() => TestMode.HasValue;

    /// <summary>
    /// Fixed at false here and true on ZReportHead, so code holding an IRegistrarEntryHead can tell
    /// the two kinds apart without a type check. It has no setter, so XmlSerializer does not write
    /// it.
    /// </summary>
    public bool IsZReport => false;
}

public class ReceiptTotal
{
    /// <summary>
    /// GetFiscalCabinetUrl formats this with two decimals and the invariant culture for the link's
    /// sm parameter; for example, 125.5 becomes 125.50.
    /// </summary>
    [XmlElement("SUM")]
    public decimal TotalSum { get; set; }

    [XmlElement("RNDSUM")]
    public decimal RoundSum { get; set; }

    [XmlElement("NORNDSUM")]
    public decimal NoRoundSum { get; set; }

    [XmlElement("COMMISSION")]
    public decimal Commission { get; set; }

    [XmlElement("DISCOUNTTYPE")]
    public int DiscountType { get; set; }

    [XmlElement("DISCOUNTPERCENT")]
    public decimal DiscountPercent { get; set; }

    [XmlElement("DISCOUNTSUM")]
    public decimal DiscountSum { get; set; }

    [XmlElement("NOTAXSUM")]
    public decimal NoTaxSum { get; set; }
}

public class ReceiptPayItem
{
    /// <summary>
    /// ROWNUM is an attribute of each ROW rather than a child element. Nothing here assigns it, so
    /// it is written as whatever the row holds, 0 by default.
    /// </summary>
    [XmlAttribute("ROWNUM")]
    public int RowNumber { get; set; }

    /// <summary>
    /// Payment form code: 0 cash, anything else cashless.
    /// </summary>
    [XmlElement("PAYFORMCD")]
    public uint Code { get; set; }

    /// <summary>
    /// The PaymentType constants name the usual codes for the Code field above.
    /// </summary>
    [XmlElement("PAYFORMNM")]
    public string Name { get; set; }

    [XmlElement("SUM")]
    public decimal Sum { get; set; }

    [XmlElement("PROVIDED")]
    public decimal Provided { get; set; }

    [XmlElement("REMAINS")]
    public decimal Remains { get; set; }

    [XmlArray("PAYSYS"), XmlArrayItem("ROW")]
    public List<PaySystemInfo> PayInfo { get; set; }

    /// <summary>
    /// PAYSYS appears only when the payment has at least one payment system row.
    /// </summary>
    public bool ShouldSerializePayInfo() => PayInfo?.Count > 0;
}

/// <summary>
/// The payment system details of a cashless payment.
/// </summary>
public class PaySystemInfo
{
    [XmlAttribute("ROWNUM")]
    public int RowNumber { get; set; }

    [XmlElement("TAXNUM")]
    public string TaxNumber { get; set; }

    [XmlElement("NAME")]
    public string Name { get; set; }

    [XmlElement("ACQUIREPN")]
    public string AcquirerNumber { get; set; }

    [XmlElement("ACQUIRENM")]
    public string AcquirerName { get; set; }

    [XmlElement("ACQUIRETRANSID")]
    public string AcquirerTransactionId { get; set; }

    /// <summary>
    /// This is kept as raw text, unlike the head's dates, so XmlConvertor never parses or formats
    /// it.
    /// </summary>
    [XmlElement("POSTRANSDATE")]
    public string PosTransactionDateTime { get; set; }

    [XmlElement("POSTRANSNUM")]
    public string PosTransactionNumber { get; set; }

    [XmlElement("DEVICEID")]
    public string DeviceId { get; set; }

    /// <summary>
    /// Details of the payment card.
    /// </summary>
    [XmlElement("EPZDETAILS")]
    public string Details { get; set; }

    [XmlElement("AUTHCD")]
    public string AuthorizationCode { get; set; }

    [XmlElement("SUM")]
    public decimal Sum { get; set; }

    [XmlElement("COMMISSION")]
    public decimal Commission { get; set; }
}

public class ReceiptTaxItem
{
    /// <summary>
    /// Like the other row types, ROWNUM is an attribute that this code does not number itself.
    /// </summary>
    [XmlAttribute("ROWNUM")]
    public int RowNumber { get; set; }

    [XmlElement("TYPE")]
    public decimal Type { get; set; }

    [XmlElement("NAME")]
    public string Name { get; set; }

    [XmlElement("LETTER")]
    public string Letter { get; set; }

    [XmlElement("PRC")]
    public decimal Percent { get; set; }

    /// <summary>
    /// True when the tax is not included in the price.
    /// </summary>
    [XmlElement("SIGN")]
    public bool Sign { get; set; }

    [XmlElement("TURNOVER")]
    public decimal Turnover { get; set; }

    [XmlElement("TURNOVERDISCOUNT")]
    public decimal TurnoverDiscount { get; set; }

    [XmlElement("SOURCESUM")]
    public decimal SourceSum { get; set; }

    [XmlElement("SUM")]
    public decimal Sum { get; set; }
}

public class ReceiptBodyItem
{
    [XmlAttribute("ROWNUM")]
    public int RowNumber { get; set; }

    [XmlElement("CODE")]
    public string Code { get; set; }

    [XmlElement("BARCODE")]
    public string Barcode { get; set; }

    [XmlElement("UKTZED")]
    public string Uktzed { get; set; }

    [XmlElement("DKPP")]
    public string Dkpp { get; set; }

    [XmlElement("NAME")]
    public string Name { get; set; }

    [XmlElement("DESCRIPTION")]
    public string Description { get; set; }

    [XmlElement("AMOUNT")]
    public decimal Amount { get; set; }

    [XmlElement("PRICE")]
    public decimal Price { get; set; }

    /// <summary>
    /// Letters of the tax groups the item falls under.
    /// </summary>
    [XmlElement("LETTERS")]
    public string Letters { get; set; }

    /// <summary>
    /// Sum of the line after the discount.
    /// </summary>
    [XmlElement("COST")]
    public decimal Cost { get; set; }

    [XmlElement("DISCOUNTTYPE")]
    public int DiscountType { get; set; }

    [XmlElement("DISCOUNTNUM")]
    public string DiscountNumber { get; set; }

    [XmlElement("DISCOUNTPERCENT")]
    public decimal DiscountPercent { get; set; }

    [XmlElement("DISCOUNTSUM")]
    public decimal DiscountSum { get; set; }

    /// <summary>
    /// Letters of the tax groups the discount falls under.
    /// </summary>
    [XmlElement("DISCOUNTTAX")]
    public string DiscountTax { get; set; }

    [XmlElement("COMMENT")]
    public string Comment { get; set; }

    /// <summary>
    /// Each excise label becomes its own ROW holding a single EXCISELABEL element.
    /// </summary>
    [XmlArray("EXCISELABELS"), XmlArrayItem("ROW")]
    public List<ReceiptBodyItemExciseLabel> ExciseLabels { get; set; }

    /// <summary>
    /// EXCISELABELS is written only for lines that have at least one label.
    /// </summary>
    public bool ShouldSerializeExciseLabels() => ExciseLabels?.Count > 0;
}

public class ReceiptBodyItemExciseLabel
{
    [XmlAttribute("ROWNUM")]
    public int RowNumber { get; set; }

    [XmlElement("EXCISELABEL")]
    public string ExciseLabel { get; set; }
}

/// <summary>
/// Details of a payment made through a self-service payment terminal.
/// </summary>
public class ReceiptPtks
{
    [XmlElement("NAME")]
    public string Name { get; set; }

    [XmlElement("DEVICEID")]
    public string DeviceId { get; set; }

    [XmlElement("PAYSYSTAXNUM")]
    public string PaySystemIpn { get; set; }

    [XmlElement("PAYSYSNM")]
    public string PaySystemName { get; set; }

    [XmlElement("ACQUIREPN")]
    public string AcquirerNumber { get; set; }

    [XmlElement("ACQUIRENM")]
    public string AcquirerName { get; set; }

    [XmlElement("ACQUIRETRANSID")]
    public string AcquirerTransactionId { get; set; }

    /// <summary>
    /// Kept as raw text, as in PaySystemInfo.
    /// </summary>
    [XmlElement("POSTRANSDATE")]
    public string PosTransactionDateTime { get; set; }

    [XmlElement("POSTRANSNUM")]
    public string PosTransactionNumber { get; set; }

    [XmlElement("TERMINALNUM")]
    public string TerminalNumber { get; set; }

    [XmlElement("TERMINALADDR")]
    public string TerminalAddress { get; set; }

    [XmlElement("OPERNUM")]
    public string OperationNumber { get; set; }

    [XmlElement("OPERSYSNUM")]
    public string OperationSystemNumber { get; set; }

    [XmlElement("OPERATORIPN")]
    public string OperatorIpn { get; set; }

    [XmlElement("AUTHCD")]
    public string AuthorizationCode { get; set; }

    [XmlElement("BANKCD")]
    public string BankCode { get; set; }

    [XmlElement("BANKNM")]
    public string BankName { get; set; }

    [XmlElement("DETAILS")]
    public string Details { get; set; }
}
