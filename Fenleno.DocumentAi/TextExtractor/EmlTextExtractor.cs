/*
 * Parses an .eml byte array with MimeKit, joins the From, To and Cc mailbox addresses with "; ",
 * picks a body and passes subject, addresses and body to BuildEmailText. Any exception from
 * parsing or composing is logged and becomes a false result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi.TextExtractor
{
    public class EmlTextExtractor : TextExtractor
    {
        public override string[] SupportedFileExtensions => new[] { "eml" };

        public override bool TryExtract(byte[] fileContent, out string extractedText, out int pagesExtracted, string pages = "", IEnumerable<OcrLanguage> ocrLanguages = null)
        {
            // The out values are set before the try so they are defined when the catch returns
            // false.
            extractedText = string.Empty;
            pagesExtracted = 0;

            try
            {
                using var stream = new MemoryStream(fileContent);
                var message = MimeMessage.Load(stream);

                // Only addresses are kept; display names are dropped.
                var from = string.Join("; ", message.From.Mailboxes.Select(m => m.Address));
                var to = string.Join("; ", message.To.Mailboxes.Select(m => m.Address));
                var cc = string.Join("; ", message.Cc.Mailboxes.Select(m => m.Address));

                // Prefer plain-text body; fall back to stripped HTML.
                var body = message.TextBody ?? StripHtml(message.HtmlBody);

                extractedText = BuildEmailText(message.Subject, from, to, cc, body);
                // An email always counts as one page; success depends only on whether the composed
                // text has non-whitespace content.
                pagesExtracted = 1;
                return !string.IsNullOrWhiteSpace(extractedText);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to extract text from .eml file.");
                return false;
            }
        }
    }
}
