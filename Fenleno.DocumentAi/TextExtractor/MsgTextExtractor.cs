/*
 * Opens an Outlook .msg byte array as a compound file with OpenMcdf, reads subject, sender,
 * recipients and body from the root storage's property streams, and composes them with
 * BuildEmailText as one page. Each property is tried as a Unicode string, then an 8-bit string,
 * and missing ones yield null. Any exception is logged and turned into a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using OpenMcdf;
using Fenleno.ExtensionKit.Common.Email.EmailProcessing;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi.TextExtractor
{
    /// <summary>
    /// Extracts text from Outlook .msg files (OLE/CFBF compound documents).
    /// </summary>
    public class MsgTextExtractor : TextExtractor
    {
        public override string[] SupportedFileExtensions => new[] { "msg" };

        public override bool TryExtract(byte[] fileContent, out string extractedText, out int pagesExtracted, string pages = "", IEnumerable<OcrLanguage> ocrLanguages = null)
        {
            extractedText = string.Empty;
            pagesExtracted = 0;

            try
            {
                using var stream = new MemoryStream(fileContent);
                using var cf = new CompoundFile(stream);
                // Only the root storage is read, so nested substorages such as attachments are not
                // searched.
                var root = cf.RootStorage;

                // Property IDs:
                //   0x0037          = PR_SUBJECT
                //   0x5D01 / 0x0C1F = PR_SENDER_SMTP_ADDRESS / PR_SENDER_EMAIL_ADDRESS
                //   0x0E04          = PR_DISPLAY_TO
                //   0x0E03          = PR_DISPLAY_CC
                //   0x1000          = PR_BODY
                //   0x1013          = PR_HTML
                var subject = ReadMsgString(root, 0x0037);
                // The SMTP sender address wins; the other sender property is read only when it
                // yields null.
                var from    = ReadMsgString(root, 0x5D01) ?? ReadMsgString(root, 0x0C1F);
                var to      = ReadMsgString(root, 0x0E04);
                var cc      = ReadMsgString(root, 0x0E03);
                // Body order is plain text, then HTML stored as a string, then HTML stored as
                // binary; each later read runs only when everything before it gives null.
                var body    = ReadMsgString(root, 0x1000)
                              ?? StripHtml(ReadMsgString(root, 0x1013))
                              ?? StripHtml(ReadMsgBinaryAsString(root, 0x1013));

                extractedText = BuildEmailText(subject, from, to, cc, body);
                pagesExtracted = 1;
                return !string.IsNullOrWhiteSpace(extractedText);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to extract text from .msg file.");
                return false;
            }
        }

        /// <summary>
        /// The stream name is the property ID as four hex digits plus a type suffix, e.g. 0x0037
        /// gives __substg1.0_0037001F. An empty stream counts as missing so the next form is tried;
        /// trailing NUL characters are trimmed.
        /// </summary>
        private static string ReadMsgString(CFStorage storage, ushort propId)
        {
            // Unicode string: __substg1.0_<PropId:X4>001F
            var unicodeItem = storage.TryGetStream($"__substg1.0_{propId:X4}001F");
            if (unicodeItem != null)
            {
                var bytes = unicodeItem.GetData();
                if (bytes.Length > 0)
                    return Encoding.Unicode.GetString(bytes).TrimEnd('\0');
            }
            // ASCII string: __substg1.0_<PropId:X4>001E
            var asciiItem = storage.TryGetStream($"__substg1.0_{propId:X4}001E");
            if (asciiItem != null)
            {
                var bytes = asciiItem.GetData();
                if (bytes.Length > 0)
                    return Encoding.Default.GetString(bytes).TrimEnd('\0');
            }
            return null;
        }

        /// <summary>
        /// Returns null for a missing or empty stream so the caller's ?? chain continues; otherwise
        /// decodes all bytes as UTF-8 without trimming NULs.
        /// </summary>
        private static string ReadMsgBinaryAsString(CFStorage storage, ushort propId)
        {
            // Binary property: __substg1.0_<PropId:X4>0102
            var item = storage.TryGetStream($"__substg1.0_{propId:X4}0102");
            if (item == null) return null;
            var bytes = item.GetData();
            if (bytes == null || bytes.Length == 0) return null;
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
