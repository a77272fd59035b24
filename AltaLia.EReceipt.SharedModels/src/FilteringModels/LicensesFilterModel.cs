namespace AltaLia.EReceipt.SharedModels.FilteringModels;

/// <summary>
/// Filter for licenses belonging to one company.
/// </summary>
public class LicensesFilterModel : BaseFilterModel
{
    /// <summary>
    /// Not nullable, so an unset value arrives as 0.
    /// </summary>
    public int CompanyId { get; set; }

    /// <summary>
    /// Статус (3 - дні закінчились, 0 - не сконфігурована, 1 - OK, 2 - неправильний хардвер Id)
    /// </summary>
    public int Status { get; set; }
}
