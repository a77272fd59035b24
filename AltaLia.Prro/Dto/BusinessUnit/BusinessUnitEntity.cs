using AltaLia.Prro.Dto.PrroInfo;

namespace AltaLia.Prro.Dto.BusinessUnit;

/// <summary>
/// A business unit (point of sale) of the taxpayer, with its registers. Entity is the unit's
/// number on the fiscal server.
/// </summary>
public class BusinessUnitEntity
{
    public long Entity { get; set; }
    public string Name { get; set; }
    public string OrgName { get; set; }
    public string Address { get; set; }
    public bool ChiefCashier { get; set; }
    public List<PrroInfoEntity> PrroInfos { get; set; }
}
