// Stand-in for the NickBuhro.Translit package (not served): the one call 006 makes, Cyrillic to Latin
// transliteration of Ukrainian and Russian letters.
using System.Text;

namespace NickBuhro.Translit
{
    public enum Language
    {
        Unknown
    }

    public static class Transliteration
    {
        private static readonly Dictionary<char, string> Common = new()
        {
            ['а'] = "a", ['б'] = "b", ['в'] = "v", ['г'] = "g", ['ґ'] = "g", ['д'] = "d", ['е'] = "e", ['є'] = "ye",
            ['ё'] = "yo", ['ж'] = "zh", ['з'] = "z", ['и'] = "i", ['і'] = "i", ['ї'] = "yi", ['й'] = "y", ['к'] = "k",
            ['л'] = "l", ['м'] = "m", ['н'] = "n", ['о'] = "o", ['п'] = "p", ['р'] = "r", ['с'] = "s", ['т'] = "t",
            ['у'] = "u", ['ф'] = "f", ['х'] = "kh", ['ц'] = "ts", ['ч'] = "ch", ['ш'] = "sh", ['щ'] = "shch",
            ['ъ'] = "", ['ы'] = "y", ['ь'] = "", ['э'] = "e", ['ю'] = "yu", ['я'] = "ya", ['\''] = "", ['’'] = ""
        };

        /// <summary>
        /// The language argument is ignored here and one table serves every call, while the package
        /// chooses its letter rules by the language given.
        /// </summary>
        public static string CyrillicToLatin(string text, Language language = Language.Unknown)
        {
            var result = new StringBuilder(text.Length);
            foreach (var letter in text)
            {
                var lower = char.ToLowerInvariant(letter);
                if (Common.TryGetValue(lower, out var latin))
                    result.Append(char.IsUpper(letter) && latin.Length > 0 ? char.ToUpperInvariant(latin[0]) + latin[1..] : latin);
                else
                    result.Append(letter);
            }
            return result.ToString();
        }
    }
}
