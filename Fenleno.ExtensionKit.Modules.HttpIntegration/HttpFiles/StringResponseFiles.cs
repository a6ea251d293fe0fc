/*
 * Handles a response whose whole UTF-8 body is one file payload, with no transformation step. The
 * filename comes from the configured File.Filename, with placeholders resolved against the source
 * object. The name is split into title and extension to look for an existing file. The body is
 * decoded as Base64 or UTF-8 text, and the result goes to the add list or the update list through
 * the shared helpers.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System.Text;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using static Fenleno.ExtensionKit.Modules.HttpIntegration.Helpers.HttpHelpers;
using System.Collections.Generic;
using System;
using Fenleno.ExtensionKit.Common.VaultModifications;
using File = Fenleno.ExtensionKit.Common.Config.Http.File;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpFiles
{
    public static class StringResponseFiles
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void GetFileFromStringResponse(ObjVerEx source, byte[] httpResult, File file, List<ObjectFileForUpdate> filesForUpdate, List<ObjectFileToAdd> filesToAdd)
        {
            string stringHttpResult = Encoding.UTF8.GetString(httpResult);

            if (stringHttpResult != null)
            {
                // Only a null configured filename stops processing here when update is off. An
                // empty filename continues.
                if (file.Filename == null && !file.UpdateFile)
                {
                    _logger.Trace($"Filename not setted for file from multipart string http response.");

                    return;
                }

                GetFile(source, file, filesForUpdate, filesToAdd, stringHttpResult);
            }
        }

        private static void GetFile(ObjVerEx source, File file, List<ObjectFileForUpdate> filesForUpdate, List<ObjectFileToAdd> filesToAdd, string stringHttpResult)
        {
            // The expanded name, not the raw configured one, is used both for matching and for
            // naming a new file.
            string filename = source.ExpandPlaceholderText(file.Filename, true, false);

            bool isNewFile = true;

            // The name is split at the last dot: "data.export.xml" gives "data.export" and "xml".
            // A name with no dot keeps the whole name as title and "" as extension.
            var title = filename != null && filename != "" ? (filename.LastIndexOf('.') >= 0 ? filename.Substring(0, filename.LastIndexOf('.')) : filename) : "";
            var extension = filename != null && filename != "" && filename.LastIndexOf('.') >= 0 ? filename.Substring(filename.LastIndexOf('.') + 1) : "";

            ObjectFile existingFile = null;

            // This can set isNewFile to false and fill existingFile, which decides the branch
            // below.
            CheckIfFileExists(source, file, ref isNewFile, title, extension, ref existingFile);

            // Without a representation, the body cannot be decoded, so it is logged and no file is
            // queued.
            if (file?.FileRepresentation == null)
            {
                _logger.Trace("File representation not setted for file from multipart string http response on object {Obj}", source);

                return;
            }

            // Invalid Base64 throws FormatException. Any representation other than Base64 is
            // stored as UTF-8 text.
            byte[] fileByteArray = file.FileRepresentation == FileRepresentation.Base64 ? Convert.FromBase64String(stringHttpResult) : Encoding.UTF8.GetBytes(stringHttpResult);

            if (isNewFile)
            {
                // The title and extension computed above are passed on, so a null or empty
                // filename yields "" for both rather than null.
                AddFile(filesToAdd, title, extension, fileByteArray);
            }
            else
            {
                UpdateFile(source.Vault, filesForUpdate, existingFile, fileByteArray);
            }
        }
    }
}
