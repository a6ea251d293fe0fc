// The file helpers Fenleno.ExtensionKit.Modules.XmlProcessing (Helpers/Files.cs) calls for files read out of an XML file
// (extension from a MIME type, a new file queued from bytes, an existing file queued for new content), in the
// manner of Fenleno.ExtensionKit.Modules.HttpIntegration HttpHelpers.AddFile/UpdateFile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.VaultModifications;

namespace Fenleno.ExtensionKit.Common.Helpers
{
    public static partial class FileHelpers
    {
        private static readonly Dictionary<string, string> ExtensionsByMimeType = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "text/plain", "txt" }, { "text/xml", "xml" }, { "application/xml", "xml" }, { "text/html", "html" },
            { "text/csv", "csv" }, { "application/json", "json" }, { "application/pdf", "pdf" },
            { "image/jpeg", "jpg" }, { "image/png", "png" }, { "image/gif", "gif" }, { "image/tiff", "tif" },
            { "application/zip", "zip" }, { "application/msword", "doc" }, { "application/vnd.ms-excel", "xls" },
            { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "docx" },
            { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "xlsx" },
            { "application/vnd.openxmlformats-officedocument.presentationml.presentation", "pptx" },
            { "message/rfc822", "eml" }, { "application/vnd.ms-outlook", "msg" },
        };

        /// <summary>
        /// The extension (no dot) for the MIME type at the index of the list; empty when the index is outside the list
        /// or the type is unknown. Parameters after ';' are ignored.
        /// </summary>
        public static string GetExtensionFromMimeType(IEnumerable<string> mimeTypes, int index)
        {
            var mimeType = mimeTypes?.ElementAtOrDefault(index)?.Split(';')[0].Trim();
            if (string.IsNullOrEmpty(mimeType)) return "";
            return ExtensionsByMimeType.TryGetValue(mimeType, out var extension) ? extension : "";
        }

        /// <summary>
        /// Queues the bytes as a new file. A file without a title is named after its position, e.g. "File(2)".
        /// </summary>
        public static void AddFile(this List<ObjectFileToAdd> filesToAdd, string title, string extension, byte[] content, int index)
        {
            if (filesToAdd == null) throw new ArgumentNullException(nameof(filesToAdd));
            filesToAdd.Add(new ObjectFileToAdd(new MemoryStream(content ?? new byte[0]),
                string.IsNullOrEmpty(title) ? $"File({index})" : title, extension ?? ""));
        }

        /// <summary>
        /// Queues new content for an existing file, only when it differs from the file's current content. A null
        /// existingFile queues nothing.
        /// </summary>
        public static void UpdateFile(MFilesAPI.Vault vault, List<ObjectFileForUpdate> filesForUpdate, MFilesAPI.ObjectFile existingFile, byte[] content)
        {
            if (existingFile == null) return;
            byte[] existingContent;
            try
            {
                using (var download = new MFilesAPI.Extensions.FileDownloadStream(existingFile, vault))
                    existingContent = StreamHelpers.ToByteArray(download);
            }
            catch (Exception ex)
            {
                throw new FileHelpersException("Error in downloading file content.", ex);
            }
            if (existingContent != null && content != null && existingContent.SequenceEqual(content)) return;
            filesForUpdate.Add(new ObjectFileForUpdate(existingFile, new MemoryStream(content ?? new byte[0])));
        }
    }
}
