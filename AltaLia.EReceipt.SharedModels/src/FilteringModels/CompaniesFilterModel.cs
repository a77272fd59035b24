/*
 * Base filter plus a sort-by-date flag and an optional client id.
 */
namespace AltaLia.EReceipt.SharedModels.FilteringModels;

public class CompaniesFilterModel : BaseFilterModel
{
    public bool SortByDate { get; set; }
    public int? ClientId { get; set; }
}
