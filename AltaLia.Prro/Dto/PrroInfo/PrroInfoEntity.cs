namespace AltaLia.Prro.Dto.PrroInfo;

/// <summary>
/// A register (PRRO) of a business unit and how it is set to work.
/// </summary>
public class PrroInfoEntity
{
    public long FiscalNumber { get; set; }
    public long BusinessUnitEntity { get; set; }
    public long LocalNumber { get; set; }
    public string Name { get; set; }
    public bool IsActive { get; set; }
    public bool IsTestingMode { get; set; }
    public bool IsManualOfflineMode { get; set; }
    public bool IsPrroWasDeletedWithOpenedShift { get; set; }
}
