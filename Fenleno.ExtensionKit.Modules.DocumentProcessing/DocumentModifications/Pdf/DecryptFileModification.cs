/*
 * Removes the password from a PDF in place. When decryption settings are present, the stream is
 * opened with the configured password, decrypted and saved to a buffer. The buffer is then copied
 * back over the original stream, which is returned. Without settings the input stream is returned
 * unchanged, and errors inside the try are wrapped in DecryptException.
 */
using System;
using System.IO;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.VAF.Helpers.Extensions;
using Aspose.Pdf;
using Document = Aspose.Pdf.Document;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    public class DecryptFileModification : BasePdfModification
    {
        public DecryptFileSettingsConfig DecryptFileConfig { get; set; }

        public DecryptFileModification(DecryptFileSettingsConfig decryptFileConfig, Configuration config) 
            : base(config)
        {
            DecryptFileConfig = decryptFileConfig;
        }

        protected override Stream Modify(
            Vault vault, 
            ObjVer obj, 
            ObjectFile objFile, 
            Stream file, 
            out ObjectFile[] createdObjectFiles,
            ModifiedDocumentInfo docInfo)
        {
            // Decrypting never adds files to the object.
            createdObjectFiles = new ObjectFile[0];

            if(obj == null || vault == null || objFile == null || file == null)
            {
                return null;
            }

            try
            {
                // No decryption settings is a no-op rather than an error.
                if(DecryptFileConfig?.Decryption == null)
                {
                    return file;
                }

                DecryptFile(file, DecryptFileConfig.Decryption);
                return file;
            }
            catch(Exception e)
            {
                throw new DecryptException($"Error decrypting file {docInfo.Filename} on object {obj.TryGetObjVerString()}.", e);
            }
        }

        private static void DecryptFile(Stream file, DecryptionConfig decryptionConfig)
        {
            if(file == null) 
                throw new DecryptException("File not set.");

            // The password is needed to open an encrypted PDF; the document is disposed when the
            // block ends.
            using(var doc = new Document(file, decryptionConfig.Password))
            {
                // Removes the encryption from the loaded document before it is saved.
                doc.Decrypt();
                using(var memStream = new MemoryStream())
                {
                    // Saved into a buffer, so the original stream is overwritten only after the
                    // save succeeds.
                    doc.Save(memStream);
                    memStream.Position = 0;
                    // Truncating first leaves no stale bytes past the new end; the stream must be
                    // writable and seekable, and it is rewound for the caller.
                    file.SetLength(0);
                    memStream.CopyTo(file);
                    file.Position = 0;
                }
            }
        }
    }
}
