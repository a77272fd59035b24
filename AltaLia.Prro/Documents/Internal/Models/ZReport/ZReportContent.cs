using System.Xml.Serialization;

namespace AltaLia.Prro.Documents.Internal.Models.ZReport;

/// <summary>
/// A Z report as read from its XML.
/// </summary>
[XmlRoot("ZREP")]
[XmlType("InternalZReportContent")]
public class ZReportContent : Documents.Models.ZReport.ZReportContent
{
}
