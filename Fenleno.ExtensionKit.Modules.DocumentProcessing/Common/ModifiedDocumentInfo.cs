/*
 * Holds a file's name, its extension, an optional new extension and a flag for hiding DOCX
 * comments in PDF output; the constructor just copies its arguments.
 */
using NLog;
using Fenleno.VAF.Logging;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Common
{
    public class ModifiedDocumentInfo
    {
        public string Filename { get; set; }

        public string Extension { get; set; }

        public string NewExtension { get; set; }

        public bool HideDocxCommentsInPdf { get; set; }

        /// <summary>
        /// When omitted, newExtension defaults to null and the comment flag defaults to false.
        /// </summary>
        public ModifiedDocumentInfo(string filename, string extension, string newExtension = null,
            bool hideDocxCommentsInPdf = false)
        {
            Filename = filename;
            Extension = extension;
            NewExtension = newExtension;
            HideDocxCommentsInPdf = hideDocxCommentsInPdf;
        }
    }
}
