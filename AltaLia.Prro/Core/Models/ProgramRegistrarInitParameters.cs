using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrroInfo;

namespace AltaLia.Prro.Core.Models;

/// <summary>
/// What a signed-in registrar needs to work for one PRRO of one business unit.
/// </summary>
public class ProgramRegistrarInitParameters
{
    public string CompanyId { get; set; }
    public BusinessUnitEntity BusinessUnit { get; set; }
    public PrroInfoEntity Information { get; set; }
    public List<TaxDefinition> TaxDefinitions { get; set; }
    public string UserId { get; set; }
}
