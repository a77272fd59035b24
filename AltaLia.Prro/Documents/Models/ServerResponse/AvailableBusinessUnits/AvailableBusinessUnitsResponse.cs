using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrroInfo;

namespace AltaLia.Prro.Documents.Models.ServerResponse.AvailableBusinessUnits;

/// <summary>
/// The fiscal server's answer listing the business units the key owner may work in.
/// </summary>
public class AvailableBusinessUnitsResponse
{
    public List<AvailableBusinessUnit> BusinessUnits { get; set; }
}

public class AvailableBusinessUnit
{
    public long Entity { get; set; }
    public string Name { get; set; }
    public string OrgName { get; set; }
    public string Address { get; set; }
    public bool ChiefCashier { get; set; }
    public List<PrroInfo> Registrars { get; set; }

    public BusinessUnitEntity ToBusinessUnitEntity() => new()
    {
        Entity = Entity,
        Name = Name,
        OrgName = OrgName,
        Address = Address,
        ChiefCashier = ChiefCashier,
        PrroInfos = Registrars?.Select(r => new PrroInfoEntity { FiscalNumber = r.FiscalNumber, BusinessUnitEntity = Entity, LocalNumber = r.LocalNumber, Name = r.Name }).ToList() ?? new()
    };
}

/// <summary>
/// A register of a business unit as the fiscal server lists it.
/// </summary>
public class PrroInfo
{
    public long FiscalNumber { get; set; }
    public long LocalNumber { get; set; }
    public string Name { get; set; }
}
