namespace AltaLia.Prro.Documents.Models.KATOTTG;

/// <summary>
/// An entry of the classifier of administrative-territorial units (KATOTTG).
/// </summary>
public class KATOTTGItem
{
    public string Code { get; set; }
    public string Name { get; set; }
    public int ChildrenCount { get; set; }
}
