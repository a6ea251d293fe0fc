using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi.TextExtractor;

// Members the e-mail extractors and the Foundry models call: the page-counting form of TryExtract
// and the two helpers that turn an e-mail into plain text.
public abstract partial class TextExtractor
{
    /// <summary>
    /// Page-counting form. Extractors that report pages override it; for the others it calls the
    /// plain form and counts the requested pages, or one page for a whole file. Each extractor
    /// overrides one of the two forms.
    /// </summary>
    public virtual bool TryExtract(byte[] fileContent, out string extractedText, out int pagesExtracted, string pages = "", IEnumerable<OcrLanguage>? ocrLanguages = null)
    {
        var extracted = TryExtract(fileContent, out extractedText, pages, ocrLanguages);
        var requested = ParsePageSpecification(pages).Count;
        pagesExtracted = extracted ? (requested > 0 ? requested : 1) : 0;
        return extracted;
    }

    /// <summary>
    /// Null for a null or empty input, so callers can chain fallbacks with ??. Tags become spaces
    /// and runs of blanks shrink to one; common entities are decoded.
    /// </summary>
    protected static string StripHtml(string html)
    {
        if (string.IsNullOrEmpty(html))
            return null;

        var withoutBlocks = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        var withBreaks = Regex.Replace(withoutBlocks, @"<\s*(br|/p|/div|/tr|/li)[^>]*>", "\n", RegexOptions.IgnoreCase);
        var text = System.Net.WebUtility.HtmlDecode(Regex.Replace(withBreaks, "<[^>]*>", " "));
        return Regex.Replace(text, @"[ \t]+", " ").Trim();
    }

    /// <summary>
    /// Header lines for the parts that are present, a blank line, then the body.
    /// </summary>
    protected static string BuildEmailText(string subject, string from, string to, string cc, string body)
    {
        var sb = new StringBuilder();
        if (!string.IsNullOrWhiteSpace(subject)) sb.AppendLine("Subject: " + subject);
        if (!string.IsNullOrWhiteSpace(from)) sb.AppendLine("From: " + from);
        if (!string.IsNullOrWhiteSpace(to)) sb.AppendLine("To: " + to);
        if (!string.IsNullOrWhiteSpace(cc)) sb.AppendLine("Cc: " + cc);
        if (!string.IsNullOrWhiteSpace(body))
        {
            if (sb.Length > 0) sb.AppendLine();
            sb.Append(body.Trim());
        }
        return sb.ToString();
    }
}
