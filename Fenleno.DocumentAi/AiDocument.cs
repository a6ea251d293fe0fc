using System;
using System.IO;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.DocumentAi;


public class AiDocument
{
    public byte[] FileContent { get; set; }
    public string FileName { get; set; }
    public string FileExtension { get; set; }
    public string FilePages { get; set; }
    public string? ClassLabel { get; set; }
    public IEnumerable<OcrLanguage>? OcrLanguages { get; set; }

    public AiDocument(byte[] fileContent, string fileName, string fileExtension, string filePages = "", string? classLabel = "", IEnumerable<OcrLanguage>? ocrLanguages = null)
    {
        FileContent = fileContent;
        FileName = fileName;
        FilePages = filePages;
        FileExtension = fileExtension.TrimStart('.');
        ClassLabel = classLabel;
        OcrLanguages = ocrLanguages;
    }

    /// <summary>
    /// Creates an AiDocument from a stream.
    /// </summary>
    /// <param name="stream">The input stream.</param>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="fileExtension">The file extension (e.g., "pdf", "jpg").</param>
    /// <param name="document">The resulting document if successful.</param>
    /// <returns>True if the document was successfully created; otherwise, false.</returns>
    public static bool TryCreate(
        Stream stream, 
        string fileName, 
        string fileExtension, 
        out AiDocument? document,
        string? classLabel = "",
        string filePages = "",
        IEnumerable<OcrLanguage>? ocrLanguages = null)
    {
        document = null;
        try
        {
            using var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            var fileContent = memoryStream.ToArray();
            document = new AiDocument(fileContent, fileName, fileExtension, filePages, classLabel, ocrLanguages);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
