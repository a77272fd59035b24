using AltaLia.Prro.Dto.Enums;

namespace AltaLia.Prro.Core.Models.Receipt;

/// <summary>
/// Which stored documents to read: a period, registers, document kinds and part of a fiscal
/// number, a page at a time.
/// </summary>
public class FilterReceiptsModel : BaseFilterReceiptsModel
{
    public string CompanyId { get; set; }
    public List<long> RegistrarFiscalNumbers { get; set; }
    public List<XmlEntityType> DocumentTypes { get; set; }
    public string FiscalNumberPart { get; set; }
    public int Skip { get; set; }
    public int Take { get; set; }
}

public class BaseFilterReceiptsModel
{
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
}
