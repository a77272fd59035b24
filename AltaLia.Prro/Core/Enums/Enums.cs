namespace AltaLia.Prro.Core.Enums;

public enum WorkMode
{
    Online,
    Offline,
    ManualOffline
}

/// <summary>
/// Kind of a tax group; the number is the tax type code of the fiscal documents.
/// </summary>
public enum TaxType
{
    Tax,
    Excise,
    PfTax,
    Composite
}

public enum RestoreStatusType
{
    InProgress,
    Done,
    Error
}
