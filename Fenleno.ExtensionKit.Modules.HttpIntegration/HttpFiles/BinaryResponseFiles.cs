/*
 * Turns a binary HTTP response body into a vault file change for the source object. The configured
 * filename is expanded against the source object's placeholders and split into name and extension.
 * HttpHelpers.CheckIfFileExists then decides whether a matching file already exists. The body is
 * queued either as a new file in filesToAdd or as an update of the found file in filesForUpdate.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Helpers;
using NLog;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpFiles
{
    public static class BinaryResponseFiles
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        public static void GetFileFromBinaryResponse(
            ObjVerEx source, 
            byte[] httpResult, 
            File file, 
            List<ObjectFileForUpdate> filesForUpdate, 
            List<ObjectFileToAdd> filesToAdd)
        {
            // Stays null unless CheckIfFileExists finds a match; it is only read on the update
            // branch.
            ObjectFile foundFile = null;

            // With no filename and no update requested there is nothing to name or replace, so the
            // response is ignored.
            if (file.Filename == null && file.UpdateFile is false)
            {
                Log.Trace("Filename not setted for file from binary http response.");
                return;
            };

            string filename = source.ExpandPlaceholderText(file.Filename);
            // Defaults to adding a new file; CheckIfFileExists clears it through the ref argument
            // when it finds the file to update.
            bool createNew = true;

            // Splits on the last dot, e.g. "report.v2.pdf" gives "report.v2" and "pdf". A name
            // with no dot is kept whole as the name part, with an empty extension.
            int dotIndex = !string.IsNullOrEmpty(filename) ? filename.LastIndexOf('.') : -1;
            string nameWithoutExtension = !string.IsNullOrEmpty(filename) ? (dotIndex >= 0 ? filename.Substring(0, dotIndex) : filename) : "";
            string extension = dotIndex >= 0 ? filename.Substring(dotIndex + 1) : "";

            HttpHelpers.CheckIfFileExists(source, file, ref createNew, nameWithoutExtension, extension, ref foundFile);

            if (createNew)
            {
                HttpHelpers.AddFile(filesToAdd, nameWithoutExtension, extension, httpResult);
            }
            else
            {
                HttpHelpers.UpdateFile(source.Vault, filesForUpdate, foundFile, httpResult);
            }
        }
    }
}
