/*
 * Defines the XML shape of a Z report read and written by XmlSerializer. It has a ZREP root, a
 * head laid out like the check head but without a document type or refund fields, and separate
 * sales and refund blocks by payment form and tax. It also holds the service deposit and issue
 * sums. Empty lists are dropped through ShouldSerialize methods, and dates reach the XML as text
 * through XmlConvertor. ZReportPay derives the cash total and the VAT-free turnover from its rows.
 * PayFormEqualityComparer lets pay form rows be grouped by code and name.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Utils;

namespace AltaLia.Prro.Documents.Models.ZReport;

/// <summary>
/// A Z report (ZREP): the shift's sales and refunds by payment form and tax, and the service
/// deposits and issues. An X report has the same content for a shift still open.
/// </summary>
[XmlRoot("ZREP")]
public class ZReportContent : IRegistrarEntry
{
    [XmlElement("ZREPHEAD")]
    public ZReportHead Head { get; set; }

    [XmlElement("ZREPREALIZ")]
    public ZReportPay Sales { get; set; }

    /// <summary>
    /// Refunds use the same type as Sales, so each block carries its own pay forms, taxes and
    /// derived totals.
    /// </summary>
    [XmlElement("ZREPRETURN")]
    public ZReportPay Refunds { get; set; }

    [XmlElement("ZREPBODY")]
    public ZReportBody Body { get; set; }

    /// <summary>
    /// This is explicit, as in ReceiptBase, so IRegistrarEntry users get the head without a cast
    /// while the serializer sees only ZReportHead.
    /// </summary>
    IRegistrarEntryHead IRegistrarEntry.Head => Head;
}

public class ZReportHead : IRegistrarEntryHead
{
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

    [XmlIgnore]
    public DateTime Date { get; set; }

    [XmlElement("ORDERDATE"), JsonIgnore]
    public string OrderDate { get => XmlConvertor.ToXmlDate(Date); set => Date = XmlConvertor.FromXmlDate(value); }

    [XmlIgnore]
    public DateTime Time { get; set; }

    /// <summary>
    /// As in the check head, the time is rebuilt on Date, so ORDERDATE must be read before
    /// ORDERTIME.
    /// </summary>
    [XmlElement("ORDERTIME"), JsonIgnore]
    public string OrderTime { get => XmlConvertor.ToXmlTime(Time); set => Time = XmlConvertor.FromXmlTime(Date, value); }

    [XmlElement("ORDERNUM")]
    public long OrderNumber { get; set; }

    [XmlElement("CASHDESKNUM")]
    public long PrroLocalNumber { get; set; }

    [XmlElement("CASHREGISTERNUM")]
    public long FiscalrroNumber { get; set; }

    [XmlElement("CASHIER")]
    public string CashierName { get; set; }

    [XmlElement("VER")]
    public int Version { get; set; } = 1;

    [XmlElement("ORDERTAXNUM")]
    public string FiscalNumber { get; set; }

    [XmlElement("OFFLINE")]
    public bool Offline { get; set; }

    [XmlElement("PREVDOCHASH")]
    public string PreviousDocumentHash { get; set; }

    [XmlElement("TESTING")]
    public bool? TestMode { get; set; }

    public bool ShouldSerializeTestMode() => TestMode.HasValue;

    /// <summary>
    /// True here and false on ReceiptHead. The property is read-only, so it is not written to the
    /// XML.
    /// </summary>
    public bool IsZReport => true;
}

/// <summary>
/// Totals of the sales (ZREPREALIZ) or of the refunds (ZREPRETURN) of a shift.
/// </summary>
public class ZReportPay
{
    [XmlElement("SUM")]
    public decimal Sum { get; set; }

    [XmlElement("PWNSUMISSUED")]
    public decimal PawnshopSumIssued { get; set; }

    [XmlElement("PWNSUMRECEIVED")]
    public decimal PawnshopSumReceived { get; set; }

    [XmlElement("RNDSUM")]
    public decimal RoundSum { get; set; }

    [XmlElement("NORNDSUM")]
    public decimal NoRoundSum { get; set; }

    [XmlElement("ORDERSCNT")]
    public uint OrdersCount { get; set; }

    [XmlArray("PAYFORMS"), XmlArrayItem("ROW")]
    public List<ZReportPayForm> PayForms { get; set; }

    /// <summary>
    /// PAYFORMS is omitted when the list is null or empty; GetTotalCash then returns 0.
    /// </summary>
    public bool ShouldSerializePayForms() => PayForms?.Count > 0;

    [XmlArray("TAXES"), XmlArrayItem("ROW")]
    public List<ZReportTax> Taxes { get; set; }

    public bool ShouldSerializeTaxes() => Taxes?.Count > 0;

    /// <summary>
    /// Cash taken or given back: the pay forms with code 0.
    /// </summary>
    public decimal GetTotalCash() => PayForms?.Where(p => p.Code == decimal.Zero).Sum(p => p.Sum) ?? decimal.Zero;

    /// <summary>
    /// Turnover not subject to VAT: the total less the turnover of the VAT groups.
    /// </summary>
    public decimal GetSumWithoutTaxVat() => Sum - (Taxes?.Where(t => t.Type == (decimal)TaxType.Tax).Sum(t => t.SourceSum) ?? decimal.Zero);
}

public class ZReportPayForm
{
    [XmlAttribute("ROWNUM")]
    public int RowNumber { get; set; }

    /// <summary>
    /// GetTotalCash counts only rows whose Code is 0. With rows {0: 120.50, 1: 80.00} it returns
    /// 120.50, and with null PayForms it returns 0.
    /// </summary>
    [XmlElement("PAYFORMCD")]
    public decimal Code { get; set; }

    [XmlElement("PAYFORMNM")]
    public string Name { get; set; }

    [XmlElement("SUM")]
    public decimal Sum { get; set; }
}

public class ZReportTax
{
    [XmlAttribute("ROWNUM")]
    public int RowNumber { get; set; }

    /// <summary>
    /// GetSumWithoutTaxVat compares this value with TaxType.Tax cast to decimal, so only an exact
    /// match counts as a VAT row.
    /// </summary>
    [XmlElement("TYPE")]
    public decimal Type { get; set; }

    [XmlElement("NAME")]
    public string Name { get; set; }

    [XmlElement("LETTER")]
    public string Letter { get; set; }

    [XmlElement("PRC")]
    public decimal Percent { get; set; }

    [XmlElement("SIGN")]
    public bool Sign { get; set; }

    [XmlElement("TURNOVER")]
    public decimal Turnover { get; set; }

    [XmlElement("TURNOVERDISCOUNT")]
    public decimal TurnoverDiscount { get; set; }

    /// <summary>
    /// GetSumWithoutTaxVat subtracts the SourceSum of the VAT rows from the block's Sum. For
    /// example, Sum 300 with a VAT row of 200 and another row of 50 gives 100. Null Taxes leaves
    /// the whole 300.
    /// </summary>
    [XmlElement("SOURCESUM")]
    public decimal SourceSum { get; set; }

    [XmlElement("SUM")]
    public decimal Sum { get; set; }
}

public class ZReportBody
{
    [XmlElement("SERVICEINPUT")]
    public decimal ServiceInput { get; set; }

    [XmlElement("SERVICEOUTPUT")]
    public decimal ServiceOutput { get; set; }
}

/// <summary>
/// Two pay forms are the same when code and name match.
/// </summary>
public class PayFormEqualityComparer : IEqualityComparer<ZReportPayForm>
{
    /// <summary>
    /// ReferenceEquals covers both the same instance and two nulls. Otherwise both rows must be
    /// non-null, with equal Code and Name, and Name is compared by ordinal string ==.
    /// </summary>
    public bool Equals(ZReportPayForm x, ZReportPayForm y) =>
        ReferenceEquals(x, y) || x != null && y != null && x.Code == y.Code && x.Name == y.Name;

    /// <summary>
    /// This hashes the same two fields that Equals compares, so equal rows hash alike. Sum and
    /// RowNumber play no part, so rows that differ only in those fields count as the same pay form.
    /// </summary>
    public int GetHashCode(ZReportPayForm obj) => HashCode.Combine(obj.Code, obj.Name);
}
