// Stand-in for Unidecode.NET (transliteration of Unicode text to ASCII): the Unidecode() string
// extension the parts call. Letters are decomposed with .NET's Unicode normalization (FormD) and the
// combining marks dropped; letters that do not decompose (ß, æ, ø, ł, đ, ...) come from a small table.
// Other characters outside ASCII with no entry are dropped.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Unidecode.NET
{
    public static partial class Unidecoder
    {
        static readonly Dictionary<char, string> Table = new Dictionary<char, string>
        {
            ['ß'] = "ss", ['ẞ'] = "SS", ['æ'] = "ae", ['Æ'] = "AE", ['ø'] = "o", ['Ø'] = "O",
            ['œ'] = "oe", ['Œ'] = "OE", ['ł'] = "l", ['Ł'] = "L", ['đ'] = "d", ['Đ'] = "D",
            ['ð'] = "d", ['Ð'] = "D", ['þ'] = "th", ['Þ'] = "Th", ['ħ'] = "h", ['Ħ'] = "H",
            ['ı'] = "i", ['ĸ'] = "q", ['ŀ'] = "l", ['Ŀ'] = "L", ['ŉ'] = "'n", ['ŋ'] = "ng", ['Ŋ'] = "NG",
            ['ŧ'] = "t", ['Ŧ'] = "T", ['ƒ'] = "f", ['ſ'] = "s", ['ĳ'] = "ij", ['Ĳ'] = "IJ",
            ['‘'] = "'", ['’'] = "'", ['‚'] = ",", ['“'] = "\"", ['”'] = "\"", ['„'] = ",,",
            ['–'] = "-", ['—'] = "--", ['…'] = "...", ['«'] = "<<", ['»'] = ">>", ['€'] = "EUR",
            ['£'] = "PS", ['©'] = "(c)", ['®'] = "(r)", ['™'] = "TM", ['°'] = "deg", ['×'] = "x",
            ['÷'] = "/", ['\u00A0'] = " ", ['•'] = "*", ['·'] = "*",
            // Cyrillic (Russian, Ukrainian, Bulgarian, Serbian letters)
            ['А'] = "A", ['Б'] = "B", ['В'] = "V", ['Г'] = "G", ['Д'] = "D", ['Е'] = "E", ['Ж'] = "Zh",
            ['З'] = "Z", ['И'] = "I", ['Й'] = "I", ['К'] = "K", ['Л'] = "L", ['М'] = "M", ['Н'] = "N",
            ['О'] = "O", ['П'] = "P", ['Р'] = "R", ['С'] = "S", ['Т'] = "T", ['У'] = "U", ['Ф'] = "F",
            ['Х'] = "Kh", ['Ц'] = "Ts", ['Ч'] = "Ch", ['Ш'] = "Sh", ['Щ'] = "Shch", ['Ъ'] = "'",
            ['Ы'] = "Y", ['Ь'] = "'", ['Э'] = "E", ['Ю'] = "Iu", ['Я'] = "Ia", ['Ё'] = "E",
            ['а'] = "a", ['б'] = "b", ['в'] = "v", ['г'] = "g", ['д'] = "d", ['е'] = "e", ['ж'] = "zh",
            ['з'] = "z", ['и'] = "i", ['й'] = "i", ['к'] = "k", ['л'] = "l", ['м'] = "m", ['н'] = "n",
            ['о'] = "o", ['п'] = "p", ['р'] = "r", ['с'] = "s", ['т'] = "t", ['у'] = "u", ['ф'] = "f",
            ['х'] = "kh", ['ц'] = "ts", ['ч'] = "ch", ['ш'] = "sh", ['щ'] = "shch", ['ъ'] = "'",
            ['ы'] = "y", ['ь'] = "'", ['э'] = "e", ['ю'] = "iu", ['я'] = "ia", ['ё'] = "e",
            ['Є'] = "Ie", ['є'] = "ie", ['І'] = "I", ['і'] = "i", ['Ї'] = "I", ['ї'] = "i",
            ['Ґ'] = "G", ['ґ'] = "g", ['Ђ'] = "D", ['ђ'] = "d", ['Ј'] = "J", ['ј'] = "j",
            ['Љ'] = "L", ['љ'] = "l", ['Њ'] = "N", ['њ'] = "n", ['Ћ'] = "C", ['ћ'] = "c",
            ['Џ'] = "D", ['џ'] = "d",
            // Greek
            ['Α'] = "A", ['Β'] = "B", ['Γ'] = "G", ['Δ'] = "D", ['Ε'] = "E", ['Ζ'] = "Z", ['Η'] = "E",
            ['Θ'] = "Th", ['Ι'] = "I", ['Κ'] = "K", ['Λ'] = "L", ['Μ'] = "M", ['Ν'] = "N", ['Ξ'] = "Ks",
            ['Ο'] = "O", ['Π'] = "P", ['Ρ'] = "R", ['Σ'] = "S", ['Τ'] = "T", ['Υ'] = "U", ['Φ'] = "Ph",
            ['Χ'] = "Kh", ['Ψ'] = "Ps", ['Ω'] = "O",
            ['α'] = "a", ['β'] = "b", ['γ'] = "g", ['δ'] = "d", ['ε'] = "e", ['ζ'] = "z", ['η'] = "e",
            ['θ'] = "th", ['ι'] = "i", ['κ'] = "k", ['λ'] = "l", ['μ'] = "m", ['ν'] = "n", ['ξ'] = "ks",
            ['ο'] = "o", ['π'] = "p", ['ρ'] = "r", ['σ'] = "s", ['ς'] = "s", ['τ'] = "t", ['υ'] = "u",
            ['φ'] = "ph", ['χ'] = "kh", ['ψ'] = "ps", ['ω'] = "o",
        };

        /// <summary>Transliterates <paramref name="input"/> to ASCII.</summary>
        public static string Unidecode(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input ?? string.Empty;

            var decomposed = input.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(decomposed.Length);
            foreach (var c in decomposed)
            {
                if (c < 0x80)
                {
                    sb.Append(c);
                    continue;
                }
                var category = CharUnicodeInfo.GetUnicodeCategory(c);
                if (category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark
                    || category == UnicodeCategory.EnclosingMark)
                    continue;
                if (Table.TryGetValue(c, out var replacement))
                {
                    sb.Append(replacement);
                    continue;
                }
                // Compatibility forms (ligatures such as "ﬁ", full-width letters, superscripts).
                var compat = c.ToString().Normalize(NormalizationForm.FormKD);
                // Characters that do not decompose, are not in the table and have no ASCII
                // compatibility form are dropped here, so CJK ideographs, Hangul, Arabic, Hebrew
                // and most other scripts come out empty. Unidecode.NET instead carries
                // transliteration tables for those ranges and returns Latin letters for them, for
                // example pinyin syllables for Chinese.
                foreach (var k in compat)
                {
                    if (k < 0x80) sb.Append(k);
                    else if (Table.TryGetValue(k, out var r)) sb.Append(r);
                }
            }
            return sb.ToString();
        }
    }
}
