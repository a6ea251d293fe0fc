/*
 * Decodes the bytes as UTF-8 text and reports success even when the text is empty.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi.TextExtractor;

public class PlainTextExtractor : TextExtractor
{
    public override string[] SupportedFileExtensions => ["txt", "log", "csv", "md", "xml", "json"];

    public override bool TryExtract(byte[] fileContent, out string extractedText, string pages = "", IEnumerable<OcrLanguage>? ocrLanguages = null)
    {
        try
        {
            using var msStream = new MemoryStream(fileContent);
            // StreamReader also detects a byte-order mark, so a UTF-16 BOM overrides the UTF-8
            // default.
            using var reader = new StreamReader(msStream, Encoding.UTF8);
            extractedText = reader.ReadToEnd();
            return true;
        }
        catch (Exception)
        {
            extractedText = string.Empty;
            return false;
        }
    }
}
