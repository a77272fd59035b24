/*
 * Base filter plus the id of the company whose documents are listed.
 */
using AltaLia.EReceipt.SharedModels.FilteringModels;

namespace AltaLia.EReceipt.SharedModels.Documents;

public class DocumentsFilterModel : BaseFilterModel
{
    public Guid CompanyId { get; set; }
}
