/*
 * Password-protects a PDF in place. When encryption settings are present, the stream is loaded,
 * encrypted with the configured password and algorithm, and saved to a buffer. The buffer is then
 * copied back over the original stream, which is returned. Without settings the input is returned
 * unchanged, and failures inside the try are wrapped in EncryptException.
 */
using System;
using System.IO;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Telemetry;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.TelemetryRecords;
using Fenleno.VAF.Helpers.Extensions;
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Document = Aspose.Pdf.Document;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    public class EncryptFileModification : BasePdfModification
    {
        /// <summary>
        /// Holds the password and the crypto algorithm; a null value or a null Encryption part
        /// turns encryption off.
        /// </summary>
        public EncryptFileSettingsConfig EncryptFileConfig { get; set; }

        public EncryptFileModification(EncryptFileSettingsConfig encryptFileConfig, Configuration config) 
            : base(config)
        {
            EncryptFileConfig = encryptFileConfig;
        }

        protected override Stream Modify(
            Vault vault, 
            ObjVer obj, 
            ObjectFile objFile, 
            Stream file, 
            out ObjectFile[] createdObjectFiles,
            ModifiedDocumentInfo docInfo)
        {
            // Encryption produces no extra files.
            createdObjectFiles = new ObjectFile[0];

            if(obj == null || vault == null || objFile == null || file == null)
            {
                return null;
            }

            try
            {
                if(EncryptFileConfig?.Encryption == null)
                {
                    return file;
                }

                EncryptFile(file, EncryptFileConfig.Encryption);
                return file;
            }
            catch(Exception e)
            {
                throw new EncryptException($"Error encrypting file {docInfo.Filename} on object {obj.TryGetObjVerString()}.", e);
            }
        }

        private static void EncryptFile(Stream file, EncryptionConfig encryptionConfig)
        {
            if(file == null) 
                throw new EncryptException("File not set.");

            // The document is opened without a password.
            using(var doc = new Document(file))
            {
                // All privileges are granted to the encrypted file.
                DocumentPrivilege privileges = DocumentPrivilege.AllowAll;
                // The same password serves as both user and owner password, so anyone who can open
                // the file also holds the owner password.
                doc.Encrypt(encryptionConfig.Password, encryptionConfig.Password, privileges, 
                    encryptionConfig.CryptoAlgorithm, false);

                using(var memStream = new MemoryStream())
                {
                    // The buffer keeps the input stream intact if saving throws.
                    doc.Save(memStream);
                    memStream.Position = 0;
                    // The old content is cleared and replaced by the encrypted bytes, and the
                    // stream is rewound so the caller reads from the start.
                    file.SetLength(0);
                    memStream.CopyTo(file);
                    file.Position = 0;
                }
            }
        }
    }
}
