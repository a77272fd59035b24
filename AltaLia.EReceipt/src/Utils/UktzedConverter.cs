/*
 * Turns a numeric Uktzed value back into its code string. The static constructor collects, once,
 * the validator codes starting with "0", stripped of leading zeros. A number matching one of these
 * gets a single "0" prefixed: 101 becomes "0101" when "0101" is listed.
 */
using AltaLia.Prro.Documents.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AltaLia.EReceipt.Utils
{
    public static class UktzedConverter
    {
        static List<string> _trimedUktzedCode;

        static UktzedConverter()
        {
            _trimedUktzedCode = UktzedValidator.UktzedCodes?
                .Where(c => c.StartsWith("0"))
                .Select(c => c.TrimStart('0'))?
                .ToList() ?? new();
        }

        public static string? TryConvertToValidCode(ulong? uktzed)
        {
            if (!uktzed.HasValue)
                return null;

            if (_trimedUktzedCode == null || !_trimedUktzedCode.Any())
                return uktzed.ToString();

            return _trimedUktzedCode.Contains(uktzed.Value.ToString()) ?
                $"0{uktzed}" : uktzed.Value.ToString();
        }
    }
}
