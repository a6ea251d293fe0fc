/*
 * Base for format-specific extractors, holding a shared logger, extension matching and
 * page-specification parsing. Subclasses declare their extensions and override extraction.
 */
using NLog;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi.TextExtractor;

public abstract partial class TextExtractor
{
    protected static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Accepts comma-separated page numbers or ranges with no spaces, e.g. "1-3,5"; "1, 2" fails.
    /// </summary>
    public static readonly string PagesRegexPattern = @"^(\d+(-\d+)?)(,(\d+(-\d+)?))*$";
    public abstract string[] SupportedFileExtensions { get; }

    /// <summary>
    /// Forwards to the overload that has an extra out value and discards that value.
    /// </summary>
    public virtual bool TryExtract(byte[] fileContent, out string extractedText, string pages = "", IEnumerable<OcrLanguage>? ocrLanguages = null) => TryExtract(fileContent, out extractedText, out _, pages, ocrLanguages);

    public bool CanHandle(string fileExtension)
    {
        if (string.IsNullOrEmpty(fileExtension))
            return false;
        var normalized = fileExtension.TrimStart('.');
        // Example: ".PDF" is trimmed to "PDF" and matches "pdf".
        return SupportedFileExtensions.Contains(normalized, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An empty result means all pages. Example: "1-3,5" gives {1,2,3,5}. A reversed range such as
    /// "5-2" passes the pattern but adds nothing, numbers too large for int are skipped, and 0 is
    /// kept.
    /// </summary>
    public static HashSet<int> ParsePageSpecification(string pages)
    {
        var pageSet = new HashSet<int>();

        if (string.IsNullOrEmpty(pages))
            return pageSet;

        var regex = new Regex(PagesRegexPattern);
        if (!regex.IsMatch(pages))
        {
            Logger.Warn($"Pages regex \"{pages}\" is invalid for page specification. All pages will be used in actions.");
            return pageSet;
        }

        var parts = pages.Split(',');
        foreach (var part in parts)
        {
            if (part.Contains('-'))
            {
                var range = part.Split('-');
                if (range.Length == 2 && int.TryParse(range[0], out int start) && int.TryParse(range[1], out int end) && start <= end)
                {
                    for (int i = start; i <= end; i++)
                        pageSet.Add(i);
                }
            }
            else
            {
                if (int.TryParse(part, out int page))
                    pageSet.Add(page);
            }
        }

        Logger.Debug("Parsed page specification \"{Pages}\" into page set: {PageSet}", pages, string.Join(", ", pageSet));

        return pageSet;
    }
}
