/*
 * Maps OcrLanguage values to Tesseract language codes and finds the tessdata folder the OCR engine
 * loads from. ToTesseractLanguage joins several codes into one "+"-separated string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Ocr
{
    public static class OcrConstants
    {
        private static readonly Dictionary<OcrLanguage, string> LanguageCodes = new Dictionary<OcrLanguage, string>
        {
            { OcrLanguage.English, TesseractLanguage },
            { OcrLanguage.Croatian, "hrv" },
            { OcrLanguage.German, "deu" },
            { OcrLanguage.French, "fra" },
            { OcrLanguage.Slovenian, "slv" }
        };

        public const string TesseractLanguage = "eng";
        /// <summary>
        /// Recomputed on each read as &lt;assembly directory&gt;/Assets/tessdata, falling back to
        /// the current directory when the directory name is null.
        /// </summary>
        public static string TesseractDataPath => Path.Combine(Path.GetDirectoryName(typeof(OcrConstants).Assembly.Location) ?? ".", "Assets", "tessdata");

        public static string ToTesseractLanguage(IEnumerable<OcrLanguage> languages)
        {
            if (languages == null) throw new ArgumentNullException(nameof(languages));
            // A value with no entry in LanguageCodes makes the indexer throw KeyNotFoundException;
            // German then French gives "deu+fra".
            var defs = languages.Select(x => LanguageCodes[x]).ToList();
            if (!defs.Any()) throw new ArgumentException("At least one language must be specified.", nameof(languages));
            return string.Join("+", defs);
        }
    }
}
