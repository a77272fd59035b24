namespace AltaLia.Prro.Documents.Interfaces;

/// <summary>
/// A fiscal document of the register: a check or a Z report.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(Utils.RegistrarEntryJsonConverter))]
[System.Text.Json.Serialization.JsonConverter(typeof(Utils.RegistrarEntrySystemJsonConverter))]
public interface IRegistrarEntry
{
    IRegistrarEntryHead Head { get; }
}

/// <summary>
/// The head fields that checks and Z reports share.
/// </summary>
public interface IRegistrarEntryHead
{
    bool IsZReport { get; }
    string FiscalNumber { get; }
    long FiscalrroNumber { get; }
    long OrderNumber { get; }
    DateTime Date { get; }
    DateTime Time { get; }
    string CashierName { get; }
    string OrganizationName { get; }
    string PointName { get; }
    string PointAddress { get; }
    string Tin { get; }
    string Ipn { get; }
    bool Offline { get; }
    bool? TestMode { get; }
}
