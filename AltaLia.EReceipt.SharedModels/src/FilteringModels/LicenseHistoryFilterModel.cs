/*
 * Base filter narrowed by an optional license id.
 */
namespace AltaLia.EReceipt.SharedModels.FilteringModels;

public class LicenseHistoryFilterModel : BaseFilterModel
{
    public int? LicenseId { get; set; }
}
