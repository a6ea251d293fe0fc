/*
 * Adds a choice of text encoding to an object file selection and turns a vault file's downloaded
 * bytes into a Base64 or UTF-8 string, returning null instead of throwing when inputs are missing
 * or conversion fails.
 */
using System;
using System.Runtime.Serialization;
using MFilesAPI;
using MFilesAPI.Extensions;
using MFiles.VAF.Configuration;
using Serilog;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Config.Common.Selector
{
    public class ObjectFileRepresentation : ObjectFileSelector
    {
        #region Config
        [DataMember(Order = 200, Name = "FileRepresentation")]
        [JsonConfEditor(
            Label = "File representation",
            HelpText = "File representation.",
            IsRequired = false,
            DefaultValue = FileRepresentation.Base64)]
        public FileRepresentation FileRepresentation { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// A file with null contents becomes an empty array, giving an empty string in either mode.
        /// For bytes 0x48 0x69, Base64 yields "SGk=" and String yields "Hi". The throw for an
        /// unknown enum value is caught below, so the caller also gets null, with a logged warning.
        /// </summary>
        public string GetFileRepresentation(ObjectFile file, Vault vault)
        {
            if (file == null || vault == null)
                return null;

            try
            {
                var fileData = GetFileContents(file, vault) ?? new byte[0];
                switch (FileRepresentation)
                {
                    case FileRepresentation.Base64:
                        return Convert.ToBase64String(fileData);

                    case FileRepresentation.String:
                        return System.Text.Encoding.UTF8.GetString(fileData, 0, fileData.Length);

                    default:
                        throw new Exception("Unsupported file representation type.");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error converting file to {Format} format.", FileRepresentation);
                return null;
            }
        }

        private static byte[] GetFileContents(ObjectFile file, Vault vault)
        {
            // The using block disposes the download stream once its bytes are read.
            using (var fileStream = new FileDownloadStream(file, vault))
            {
                return StreamHelpers.ToByteArray(fileStream);
            }
        }
        #endregion
    }
}
