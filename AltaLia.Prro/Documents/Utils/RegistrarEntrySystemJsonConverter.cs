using System.Text.Json;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;

namespace AltaLia.Prro.Documents.Utils;

/// <summary>
/// RegistrarEntryJsonConverter's counterpart for System.Text.Json: a document is written as its own
/// type (else a member typed IRegistrarEntry would carry only the head's shared fields) and read as a
/// Z report when its head says so, a check otherwise.
/// </summary>
public class RegistrarEntrySystemJsonConverter : System.Text.Json.Serialization.JsonConverter<IRegistrarEntry>
{
    public override IRegistrarEntry Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        var head = document.RootElement.EnumerateObject().FirstOrDefault(p => p.NameEquals("head") || p.NameEquals("Head")).Value;
        var isZReport = head.ValueKind == JsonValueKind.Object &&
                        head.EnumerateObject().Any(p => (p.NameEquals("isZReport") || p.NameEquals("IsZReport")) && p.Value.ValueKind == JsonValueKind.True);
        return (IRegistrarEntry)document.RootElement.Deserialize(isZReport ? typeof(ZReportContent) : typeof(ReceiptBase), options);
    }

    public override void Write(Utf8JsonWriter writer, IRegistrarEntry value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
}
