using AltaLia.Prro.Dto.Enums;

namespace AltaLia.Prro.Dto.Receipt;

/// <summary>
/// A stored fiscal document: its XML, the signed bytes sent to the server and its fiscal number.
/// A document made without an Id gets its own, so saving it adds it beside the others.
/// </summary>
public class ReceiptEntity
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid ShiftId { get; set; }
    public XmlEntityType Type { get; set; }
    public string FiscalNumber { get; set; }
    public long PrroFiscalNumber { get; set; }
    public long OrderNumber { get; set; }
    public string Xml { get; set; }
    public byte[] SignedXml { get; set; }
    public string Hash { get; set; }
    public decimal TotalSum { get; set; }
    public long? OfflineSessionId { get; set; }
    public string PrivateKeySerialNumber { get; set; }
    public bool Uploaded { get; set; }
    public bool Canceled { get; set; }
    public bool? Revoked { get; set; }
    public DateTime CreatedAt { get; set; }
}
