using System.Reflection;

namespace AltaLia.Prro.Documents.Utils;

/// <summary>
/// Checks goods codes against the UKTZED classifier. The known codes are read from the
/// UktzedCodes.txt resource, one code a line.
/// </summary>
public static class UktzedValidator
{
    private static readonly Lazy<List<string>> Codes = new(() =>
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("UktzedCodes.txt");
        if (stream == null) return new List<string>();
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    });

    public static IEnumerable<string> UktzedCodes => Codes.Value;

    /// <summary>
    /// A code is 2 to 10 digits, a whole level of the classifier (2, 4, 6, 8 or 10 digits), and
    /// lies within a known code, or a known code lies within it.
    /// </summary>
    public static bool IsValid(string code) =>
        !string.IsNullOrEmpty(code) && code.Length is >= 2 and <= 10 && code.Length % 2 == 0 && code.All(char.IsAsciiDigit)
        && Codes.Value.Any(known => code.StartsWith(known) || known.StartsWith(code));
}
