/*
 * Decodes an HTTP response body as UTF-8, runs it through the file's configured transformation to
 * get zero or more string payloads, and turns each payload into a file to add to the source object
 * or a replacement for one of its existing files. The filename is read from the response through a
 * helper. If it is missing and update is off, nothing is produced. Each payload is decoded as
 * Base64 or UTF-8 text according to FileRepresentation. It is then matched against existing files
 * by title and extension and passed to the shared helpers, which collect it into the
 * caller-supplied add or update list.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System.Text;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using static Fenleno.ExtensionKit.Modules.HttpIntegration.Helpers.HttpHelpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using System.Collections.Generic;
using System;
using File = Fenleno.ExtensionKit.Common.Config.Http.File;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpFiles
{
    public static class ResponseFiles
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Nothing happens when the transformer or its result is null. A null or empty filename
        /// stops processing only when file.UpdateFile is false.
        /// </summary>
        public static void GetFileFromResponse(ObjVerEx source, byte[] httpResult, File file, List<ObjectFileForUpdate> filesForUpdate, List<ObjectFileToAdd> filesToAdd)
        {
            // Encoding.UTF8.GetString replaces invalid byte sequences with replacement characters
            // instead of throwing.
            string stringHttpResult = Encoding.UTF8.GetString(httpResult);

            var transformer = GetHttpFileResponseTransformation(file, source);

            // The null-conditional call means a missing transformer yields null, which skips all
            // later steps.
            var transformed = transformer?.Transform(stringHttpResult);

            if (transformed != null)
            {
                string filename = GetFilenameFromResponse(file, source, stringHttpResult);

                if (filename is null || filename == "")
                {
                    if (!file.UpdateFile)
                    {
                        _logger.Trace($"Filename not setted for file from json response.");

                        return;
                    }
                }

                GetFile(source, file, filesForUpdate, filesToAdd, transformed, filename);
            }
        }

        /// <summary>
        /// Every transformed element is handled separately but shares the one filename, so all
        /// payloads get the same title and extension when matched.
        /// </summary>
        private static void GetFile(ObjVerEx source, File file, List<ObjectFileForUpdate> filesForUpdate, List<ObjectFileToAdd> filesToAdd, IEnumerable<string> transformed, string filename)
        {
            foreach (var stringHttpResult in transformed)
            {
                bool isNewFile = true;

                // The name is split at the last dot: "data.export.xml" gives title "data.export"
                // and extension "xml", "readme" gives "readme" and "", and a null or empty name
                // gives "" for both.
                var title = filename != null && filename != "" ? (filename.LastIndexOf('.') >= 0 ? filename.Substring(0, filename.LastIndexOf('.')) : filename) : "";
                var extension = filename != null && filename != "" ? (filename.LastIndexOf('.') >= 0 ? filename.Substring(filename.LastIndexOf('.') + 1) : "") : "";

                ObjectFile existingFile = null;
                // This call can set isNewFile to false and fill existingFile, so it must run
                // before AddOrUpdateFile reads them.
                CheckIfFileExists(source, file, ref isNewFile, title, extension, ref existingFile);

                if (file?.FileRepresentation == null)
                {
                    // This return leaves the whole method, so no later payload is processed
                    // either.
                    _logger.Trace("File representation not set for file from json http response on object {Obj}", source);

                    return;
                }

                // Invalid Base64 text makes Convert.FromBase64String throw FormatException to the
                // caller. Any representation other than Base64 is stored as UTF-8 text.
                byte[] fileByteArray = file.FileRepresentation == FileRepresentation.Base64 ? Convert.FromBase64String(stringHttpResult) : Encoding.UTF8.GetBytes(stringHttpResult);

                AddOrUpdateFile(source, filesForUpdate, filesToAdd, isNewFile, filename, existingFile, fileByteArray);
            }
        }

        /// <summary>
        /// Title and extension are derived again here. A null filename gives null for both, while
        /// an empty one gives "" for both, because LastIndexOf on "" returns -1.
        /// </summary>
        private static void AddOrUpdateFile(ObjVerEx source, List<ObjectFileForUpdate> filesForUpdate, List<ObjectFileToAdd> filesToAdd, bool isNewFile, string filename, ObjectFile existingFile, byte[] fileByteArray)
        {
            if (isNewFile)
            {
                var title = filename != null ? (filename.LastIndexOf('.') >= 0 ? filename.Substring(0, filename.LastIndexOf('.')) : filename) : null;
                var extension = filename != null ? (filename.LastIndexOf('.') >= 0 ? filename.Substring(filename.LastIndexOf('.') + 1) : "") : null;

                AddFile(filesToAdd, title, extension, fileByteArray);
            }
            else
            {
                // The matched existing file is queued with the new bytes against the source
                // object's vault.
                UpdateFile(source.Vault, filesForUpdate, existingFile, fileByteArray);
            }
        }
    }
}
