using AltaLia.Prro.Core.Enums;

namespace AltaLia.Prro.Core.Models;

/// <summary>
/// A tax group of the register: its letter, name, rate and kind. A composite group names in
/// LettersReference the letters of the groups it joins.
/// </summary>
public class TaxDefinition
{
    public char Letter { get; set; }
    public string Name { get; set; }
    public int Percent { get; set; }
    public TaxType Type { get; set; }
    public string LettersReference { get; set; }
}
