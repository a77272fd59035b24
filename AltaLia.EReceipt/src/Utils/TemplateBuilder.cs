using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace AltaLia.EReceipt.Utils;

internal class TemplateBuilder
{
    /// <summary>
    /// Replace tags({MyProperty}) on values in template
    /// </summary>
    public static void Build(StringBuilder template, object parameters)
    {
        var type = parameters.GetType();
        var properties = type.GetProperties();
        // Each property is stringified once and replaces every occurrence of its tag; a null value
        // removes the tag, since Replace with null deletes the match.
        foreach (var propertyInfo in properties)
            template.Replace("{" + propertyInfo.Name + "}", propertyInfo.GetValue(parameters, null)?.ToString());
    }

    /// <summary>
    /// Generate template on array data.
    /// Example: Generate("{0} - {1}",new object[] {"text","text1"});
    /// </summary>
    public static string Generate(string template, IEnumerable<object> parameters)
    {
        var builder = new StringBuilder();
        // The whole template is appended once per item, each with that item as {0}; an empty
        // sequence yields "".
        foreach (var parameter in parameters)
            builder.AppendFormat(template, parameter?.ToString());
        return builder.ToString();
    }
}
