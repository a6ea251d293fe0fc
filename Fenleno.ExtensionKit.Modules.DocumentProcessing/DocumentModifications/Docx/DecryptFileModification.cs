/*
 * Removes password protection from a Word document in place. When decryption settings exist, the
 * stream is loaded with the configured password, unprotected and saved to a buffer in the Word
 * format chosen by the file extension. The buffer is then copied back over the original stream,
 * which is returned. Without decryption settings the stream is returned untouched, and any failure
 * inside the try becomes a DecryptException.
 */
using System;
using System.IO;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.VAF.Helpers.Extensions;
using Aspose.Words;
using Document = Aspose.Words.Document;
using Aspose.Words.Loading;
using Aspose.Words.Saving;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    public class DecryptFileModification : BaseDocxModification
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
            // Decryption never produces extra files for the object.
            createdObjectFiles = new ObjectFile[0];

            if(obj == null || vault == null || objFile == null || file == null)
            {
                return null;
            }

            try
            {
                // Missing settings are a no-op: the unchanged input stream goes back to the
                // caller.
                if(DecryptFileConfig?.Decryption == null)
                {
                    return file;
                }

                // The extension is lowercased, so 'DOCX' still selects the .docx save format; any
                // other value saves in the older .doc format.
                DecryptFile(file, DecryptFileConfig.Decryption, docInfo.Extension.ToLower());
                return file;
            }
            catch(Exception e)
            {
                throw new DecryptException($"Error decrypting file {docInfo.Filename} on object {obj.TryGetObjVerString()}.", e);
            }
        }

        private static void DecryptFile(Stream file, DecryptionConfig decryptionConfig, string extension)
        {
            if(file == null) 
                throw new DecryptException("File not set.");

            // The password is supplied at load time so that an encrypted file can be opened at
            // all.
            var loadOptions = new LoadOptions()
            {  
                Password = decryptionConfig.Password
            };

            var doc = new Document(file, loadOptions);
            // Removes the document's editing protection before it is saved.
            doc.Unprotect();
            
            using(var memStream = new MemoryStream())
            {
                // The result is built in a buffer first, so the input stream is overwritten only
                // once saving has succeeded.
                doc.Save(memStream, extension == "docx" ? SaveFormat.Docx : SaveFormat.Doc);
                
                memStream.Position = 0;
                // Truncating before the copy leaves no trailing old bytes when the new file is
                // shorter; the stream must be writable and seekable, and it is rewound for the
                // caller.
                file.SetLength(0);
                memStream.CopyTo(file);
                file.Position = 0;
            }
        }
    }
}
