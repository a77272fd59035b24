namespace AltaLia.Prro.Dto.Report;

/// <summary>
/// A tax form sent to the tax service (Documents table); Type is its XmlDocumentSubType.
/// </summary>
public class Report
{
    public Guid Id { get; set; }
    public string FileName { get; set; }
    public string Xml { get; set; }
    public DateTime CreatedAt { get; set; }
    public int Type { get; set; }
}

/// <summary>
/// A receipt (ticket) the tax service returned for a sent form (Tickets table).
/// </summary>
public class Ticket
{
    public Guid Id { get; set; }
    public Guid DocumentId { get; set; }
    public int Type { get; set; }
    public string Number { get; set; }
    public string Response { get; set; }
}
