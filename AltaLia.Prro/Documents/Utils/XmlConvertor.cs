using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace AltaLia.Prro.Documents.Utils;

/// <summary>
/// Writes and reads the fiscal documents in the tax service's XML layout (element names of the
/// format, no namespace, dates as ddMMyyyy and times as HHmmss).
/// </summary>
public static class XmlConvertor
{
    public static string Serialize<T>(T document)
    {
        var namespaces = new XmlSerializerNamespaces();
        namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
        using var stream = new MemoryStream();
        using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            new XmlSerializer(document?.GetType() ?? typeof(T)).Serialize(writer, document, namespaces);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    public static T Deserialize<T>(string xml)
    {
        using var reader = new StringReader(xml);
        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
    }

    internal static string ToXmlDate(DateTime date) => date.ToString("ddMMyyyy", CultureInfo.InvariantCulture);

    internal static string ToXmlTime(DateTime time) => time.ToString("HHmmss", CultureInfo.InvariantCulture);

    internal static DateTime FromXmlDate(string date) => DateTime.ParseExact(date, "ddMMyyyy", CultureInfo.InvariantCulture);

    /// <summary>
    /// A time of day is read onto the document's date, so Date and Time agree.
    /// </summary>
    internal static DateTime FromXmlTime(DateTime date, string time) =>
        date.Date + DateTime.ParseExact(time, "HHmmss", CultureInfo.InvariantCulture).TimeOfDay;
}
