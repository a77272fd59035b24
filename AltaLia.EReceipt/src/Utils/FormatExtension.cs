/*
 * Formats and parses values with a cached copy of the invariant culture whose number group
 * separator is empty.
 */
using System;
using System.Globalization;

namespace AltaLia.EReceipt.Utils;

internal static class FormatExtension
{
    private static IFormatProvider? _createProvider;

    private static IFormatProvider InvariantProvider
    {
        get
        {
            if (_createProvider == null)
                _createProvider = CreateProvider();

            return _createProvider;
        }
    }

    /// <summary>
    /// Without a format it uses the plain invariant culture; with one it uses the custom provider,
    /// so 1234567 with "N0" yields "1234567".
    /// </summary>
    public static string ToStringInvariant<T>(this T obj, string? format = null)
    {
        return format == null
            ? FormattableString.Invariant($"{obj}")
            : string.Format(InvariantProvider, "{0:" + format + "}", obj);
    }

    /// <summary>
    /// With the default time-only format, the result's date part is the current date.
    /// </summary>
    public static DateTime ToDateTime(string str, string format = "HH:mm:ss")
    {
        if (format == null)
            throw new ArgumentNullException(nameof(format));
        return DateTime.ParseExact(str, format, InvariantProvider);
    }

    private static IFormatProvider CreateProvider()
    {
        var baseFormatter = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        baseFormatter.NumberFormat.NumberGroupSeparator = "";
        return baseFormatter;
    }
}
