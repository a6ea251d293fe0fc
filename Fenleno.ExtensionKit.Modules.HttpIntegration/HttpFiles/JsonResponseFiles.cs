/*
 * Turns a JSON HTTP response into file contents for an object. The response bytes are decoded as
 * UTF-8 and passed through the file's configured transformation, and each resulting string becomes
 * one file's content. GetFileFromJsonResponse resolves one file name, checks for an existing file
 * of that name on the source object, and decodes each string as Base64 or UTF-8. AddOrUpdateFile
 * then routes the bytes into the caller-supplied filesToAdd or filesForUpdate list.
 */
namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpFiles
{
    using ObjVerEx = MFiles.VAF.Common.ObjVerEx;
    using Vault = MFilesAPI.Vault;
    using ObjID = MFilesAPI.ObjID;
    using PropertyDef = MFilesAPI.PropertyDef;
    using MFDatatype = MFilesAPI.MFDataType;
    using ObjectFile = MFilesAPI.ObjectFile;
    using Fenleno.ExtensionKit.Common.Config.Http;
    using Fenleno.ExtensionKit.Modules.HttpIntegration.Helpers;
    using Fenleno.ExtensionKit.Common.VaultModifications;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class JsonResponseFiles
    {
        public static void GetFileFromJsonResponse(
            ObjVerEx source,
            byte[] httpResult,
            File file,
            List<ObjectFileForUpdate> filesForUpdate,
            List<ObjectFileToAdd> filesToAdd)
        {
            var responseStr = Encoding.UTF8.GetString(httpResult);

            var fileTransformation = HttpHelpers.GetHttpFileResponseTransformation(file, source);

            // With no transformation configured, the null-conditional yields null and the method
            // returns without queuing anything.
            var responseTransformed = fileTransformation?.Transform(responseStr);

            if (responseTransformed == null)
            {
                return;
            }

            // The name is read from the raw response string, not the transformed output, so every
            // content item from one response gets the same filename.
            var filename = HttpHelpers.GetFilenameFromResponse(file, source, responseStr);

            if (filename == null || filename == "")
            {
                Serilog.Log.Verbose("Filename not setted for file from json response.");
                return;
            }

            foreach (var fileContent in responseTransformed)
            {
                bool isNewFile = true;
                ObjectFile existingFile = null;

                // A file name without a dot is used whole as the base, with an empty extension.
                // For "report.v2.pdf" the base is "report.v2" and the extension
                // "pdf".
                var filenameWithoutExt = filename != null ? (filename.LastIndexOf('.') >= 0 ? filename.Substring(0, filename.LastIndexOf('.')) : filename) : null;
                var extension = filename != null ? (filename.LastIndexOf('.') >= 0 ? filename.Substring(filename.LastIndexOf('.') + 1) : "") : null;

                if (file != null)
                {
                    // Results come back through the ref parameters. isNewFile starts true and
                    // existingFile starts null, and those values stand unless the helper changes
                    // them.
                    HttpHelpers.CheckIfFileExists(source, file, ref isNewFile, filenameWithoutExt, extension, ref existingFile);
                }

                if (file == null || file.FileRepresentation == null)
                {
                    Serilog.Log.Verbose("File representation not setted for file from json http response on object {Obj}", source);
                    // This return leaves the whole method, so no later items are processed once
                    // the file representation is missing.
                    return;
                }

                // Convert.FromBase64String throws FormatException on text that is not valid
                // Base64. Any other representation stores the text's UTF-8 bytes.
                byte[] fileByteArray = (file.FileRepresentation == Common.Config.Common.Selector.FileRepresentation.Base64)
                                        ? Convert.FromBase64String(fileContent)
                                        : Encoding.UTF8.GetBytes(fileContent);

                AddOrUpdateFile(source, filesForUpdate, filesToAdd, isNewFile, filename, existingFile, fileByteArray);
            }
        }

        private static void AddOrUpdateFile(
            ObjVerEx source,
            List<ObjectFileForUpdate> filesForUpdate,
            List<ObjectFileToAdd> filesToAdd,
            bool isNewFile,
            string filename,
            ObjectFile existingFile,
            byte[] fileByteArray)
        {
            // A new file gets its name split again in the same way. An existing file is handed to
            // UpdateFile with the vault, and the filename is not used on that branch.
            if (isNewFile)
            {
                var filenameWithoutExt = filename != null ? (filename.LastIndexOf('.') >= 0 ? filename.Substring(0, filename.LastIndexOf('.')) : filename) : null;
                var extension = filename != null ? (filename.LastIndexOf('.') >= 0 ? filename.Substring(filename.LastIndexOf('.') + 1) : "") : null;

                HttpHelpers.AddFile(filesToAdd, filenameWithoutExt, extension, fileByteArray);
            }
            else
            {
                HttpHelpers.UpdateFile(source.Vault, filesForUpdate, existingFile, fileByteArray);
            }
        }
    }
}
