using System.Xml.Serialization;

namespace AltaLia.Prro.Documents.Internal.Models.Receipt;

/// <summary>
/// A check document as read from its XML.
/// </summary>
[XmlRoot("CHECK")]
[XmlType("InternalReceiptBase")]
public class ReceiptBase : Documents.Models.Receipt.ReceiptBase
{
}
