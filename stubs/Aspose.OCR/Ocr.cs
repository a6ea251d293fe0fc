// Stand-in for Aspose.OCR (not served here): only the members the parts call. Real OCR is done by the
// Tesseract command line (Debian package tesseract-ocr, plus tesseract-ocr-XXX for languages other than
// English); PDF pages are rendered first with pdftoppm (poppler-utils). Each recognized page keeps
// Tesseract's searchable PDF page (image + invisible text layer); SaveMultipageDocument joins them with
// PDFsharp. Without these programs Recognize throws.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.OCR.Models.PreprocessingFilters;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.OCR.Models.PreprocessingFilters
{
    /// <summary>Image preprocessing before recognition (no filters are applied by this stand-in).</summary>
    public partial class PreprocessingFilter
    {
    }
}

namespace Aspose.OCR
{
    public enum InputType { SingleImage, PDF, TIFF, URL, Directory, Zip, Base64 }

    public enum DetectAreasMode { NONE, DOCUMENT, PHOTO, COMBINE, TABLE }

    public enum SaveFormat { Text, Docx, Pdf, Xlsx, Json, Html, Epub, Rtf, PdfNoImg, Xml, HOCR }

    public enum PdfOptimizationMode { None, Basic, Max }

    public sealed partial class OcrInput
    {
        internal readonly InputType Type;
        internal readonly List<(byte[] data, int start, int count)> Items = new List<(byte[], int, int)>();

        /// <summary>
        /// Filters are stored but Recognize never applies them, whereas Aspose.OCR runs the given
        /// preprocessing filters before recognition.
        /// </summary>
        public OcrInput(InputType type, PreprocessingFilter filters = null) { Type = type; Filters = filters; }

        public PreprocessingFilter Filters { get; }

        /// <summary>Adds a document; for PDF, startPage is 0-based and pagesNumber the number of pages to read.</summary>
        public void Add(Stream stream, int startPage = 0, int pagesNumber = 0)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (stream.CanSeek) stream.Position = 0;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            Items.Add((ms.ToArray(), startPage, pagesNumber));
        }

        public void Add(string fullPath, int startPage = 0, int pagesNumber = 0)
        {
            using (var fs = File.OpenRead(fullPath)) Add(fs, startPage, pagesNumber);
        }

        public int Count => Items.Count;
    }

    public sealed partial class RecognitionSettings
    {
        /// <summary>The language as any enum whose names are language names (English, German, French,
        /// Croatian, Slovenian, ...); null = English.</summary>
        public Enum Language { get; set; }
        public DetectAreasMode DetectAreasMode { get; set; } = DetectAreasMode.DOCUMENT;
    }

    public sealed partial class RecognitionResult
    {
        public string RecognitionText { get; internal set; }
        internal byte[] PagePdf;
    }

    public partial class AsposeOcr
    {
        private static readonly Dictionary<string, string> Languages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "English", "eng" }, { "German", "deu" }, { "French", "fra" }, { "Croatian", "hrv" }, { "Slovenian", "slv" },
            { "Spanish", "spa" }, { "Italian", "ita" }, { "Portuguese", "por" }, { "Dutch", "nld" }, { "Polish", "pol" },
            { "Czech", "ces" }, { "Slovak", "slk" }, { "Hungarian", "hun" }, { "Serbian", "srp" }, { "Russian", "rus" },
            { "Ukrainian", "ukr" }, { "Swedish", "swe" }, { "Danish", "dan" }, { "Norwegian", "nor" }, { "Finnish", "fin" }
        };

        /// <summary>One result per recognized page (for PDF input) or per image.</summary>
        public List<RecognitionResult> Recognize(OcrInput input, RecognitionSettings settings = null)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            settings = settings ?? new RecognitionSettings();
            // Only the twenty names in Languages are mapped; any other language silently falls
            // back to English, while Aspose.OCR recognizes text in the selected language.
            var lang = settings.Language == null ? "eng" : Languages.TryGetValue(settings.Language.ToString(), out var l) ? l : "eng";
            // DetectAreasMode only chooses a Tesseract page segmentation mode (6 for TABLE, 11 for
            // PHOTO, 3 otherwise, so NONE and COMBINE act like DOCUMENT) instead of Aspose.OCR's
            // own area detection.
            int psm = settings.DetectAreasMode == DetectAreasMode.TABLE ? 6 : settings.DetectAreasMode == DetectAreasMode.PHOTO ? 11 : 3;
            var results = new List<RecognitionResult>();
            var dir = Path.Combine(Path.GetTempPath(), "aspose-ocr-stub-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                int n = 0;
                foreach (var (data, start, count) in input.Items)
                {
                    var images = new List<string>();
                    if (input.Type == InputType.PDF)
                    {
                        var pdf = Path.Combine(dir, $"in{n}.pdf");
                        File.WriteAllBytes(pdf, data);
                        var prefix = Path.Combine(dir, $"p{n}");
                        var range = $"-f {Math.Max(0, start) + 1}" + (count > 0 ? $" -l {Math.Max(0, start) + count}" : "");
                        Run("pdftoppm", $"-r 300 -png {range} \"{pdf}\" \"{prefix}\"");
                        images.AddRange(Directory.GetFiles(dir, $"p{n}-*.png").OrderBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal));
                    }
                    else
                    {
                        // Every input type other than PDF is written out as one image file, so
                        // URL, Directory, Zip and Base64 items are not fetched, unpacked or
                        // decoded as Aspose.OCR does.
                        var img = Path.Combine(dir, $"img{n}");
                        File.WriteAllBytes(img, data);
                        images.Add(img);
                    }
                    foreach (var img in images)
                    {
                        var outBase = img + ".ocr";
                        Run("tesseract", $"\"{img}\" \"{outBase}\" -l {lang} --psm {psm} pdf txt");
                        results.Add(new RecognitionResult
                        {
                            RecognitionText = File.ReadAllText(outBase + ".txt", Encoding.UTF8),
                            PagePdf = File.ReadAllBytes(outBase + ".pdf")
                        });
                    }
                    n++;
                }
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
            return results;
        }

        /// <summary>Writes the results as one document: Pdf (searchable: page images with a text layer) or Text.</summary>
        public static void SaveMultipageDocument(Stream stream, SaveFormat saveFormat, List<RecognitionResult> results, string embeddedFontPath = null, PdfOptimizationMode optimizationMode = PdfOptimizationMode.None)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            results = results ?? new List<RecognitionResult>();
            // Only Text and Pdf are written and other formats throw, unlike Aspose.OCR;
            // embeddedFontPath is ignored, and Basic or Max only turn on content stream
            // compression.
            switch (saveFormat)
            {
                case SaveFormat.Text:
                    var bytes = Encoding.UTF8.GetBytes(string.Join("\f", results.Select(r => r.RecognitionText)));
                    stream.Write(bytes, 0, bytes.Length);
                    break;
                case SaveFormat.Pdf:
                    using (var doc = new PdfDocument())
                    {
                        foreach (var r in results.Where(r => r?.PagePdf != null))
                        {
                            var page = PdfReader.Open(new MemoryStream(r.PagePdf), PdfDocumentOpenMode.Import);
                            foreach (var p in page.Pages) doc.AddPage(p);
                        }
                        if (doc.PageCount == 0) throw new InvalidOperationException("No recognized pages to save.");
                        if (optimizationMode != PdfOptimizationMode.None) doc.Options.CompressContentStreams = true;
                        doc.Save(stream, false);
                    }
                    break;
                default:
                    throw new NotSupportedException($"Saving OCR results as {saveFormat} is not supported by this stand-in.");
            }
        }

        private static void Run(string exe, string args)
        {
            var psi = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            Process p;
            try
            {
                p = Process.Start(psi);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"'{exe}' could not be started (install tesseract-ocr and poppler-utils).", e);
            }
            using (p)
            {
                var err = p.StandardError.ReadToEndAsync();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException($"{exe} failed ({p.ExitCode}): {err.Result}");
            }
        }
    }
}
