/*
 * Base filter with a date-sort flag and an optional client id.
 */
namespace AltaLia.EReceipt.SharedModels.FilteringModels;

public class DevicesFilterModel : BaseFilterModel
{
    public bool SortByDate { get; set; }
    public int? ClientId { get; set; }
}
