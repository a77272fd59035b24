using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AltaLia.Prro.Documents.Utils;

/// <summary>
/// Reads a fiscal document sent as JSON into its own type: a Z report when its head says so, a
/// check otherwise. Writing is left to the serializer, which writes the document's own type.
/// </summary>
public class RegistrarEntryJsonConverter : JsonConverter
{
    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType) => typeof(IRegistrarEntry).IsAssignableFrom(objectType);

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var json = JObject.Load(reader);
        if (objectType.IsInterface)
        {
            var head = json.GetValue("Head", StringComparison.OrdinalIgnoreCase) as JObject;
            var isZReport = head?.GetValue("IsZReport", StringComparison.OrdinalIgnoreCase)?.Value<bool>() == true;
            objectType = isZReport ? typeof(ZReportContent) : typeof(ReceiptBase);
        }

        var entry = Activator.CreateInstance(objectType)!;
        serializer.Populate(json.CreateReader(), entry);
        return entry;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) =>
        throw new NotSupportedException();
}
