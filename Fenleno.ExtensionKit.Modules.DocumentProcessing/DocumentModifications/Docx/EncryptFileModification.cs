/*
 * Password-protects a Word document in place. When encryption settings exist, the stream is loaded
 * and saved to a buffer with the configured password, as .docx or .doc depending on the extension
 * given to the constructor. The buffer is then copied back over the original stream, which is
 * returned. Without encryption settings the stream is returned unchanged, and failures inside the
 * try surface as EncryptException.
 */
using System;
using System.Collections.Generic;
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
using Aspose.Words;
using Document = Aspose.Words.Document;
using Aspose.Words.Loading;
using Aspose.Words.Saving;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    public class EncryptFileModification : BaseDocxModification
    {
        public EncryptFileSettingsConfig EncryptFileConfig { get; set; }
        /// <summary>
        /// Static, so every instance shares the value most recently passed to any constructor;
        /// EncryptFile reads the extension kept by its own instance instead.
        /// </summary>
        public static string Extension { get; set; }

        /// <summary>
        /// Per-instance copy of the constructor's extension; this is the value EncryptFile compares
        /// against.
        /// </summary>
        private readonly string _extension;

        public EncryptFileModification(EncryptFileSettingsConfig encryptFileConfig, Configuration config, string extension) 
            : base(config)
        {
            EncryptFileConfig = encryptFileConfig;
            Extension = extension;
            _extension = extension;
        }

        protected override Stream Modify(
            Vault vault, 
            ObjVer obj, 
            ObjectFile objFile, 
            Stream file, 
            out ObjectFile[] createdObjectFiles,
            ModifiedDocumentInfo docInfo)
        {
            // Encryption adds no files to the object.
            createdObjectFiles = new ObjectFile[0];

            if(obj == null || vault == null || objFile == null || file == null)
            {
                return null;
            }

            try
            {
                // No encryption settings means nothing to do, and the input stream is handed back
                // as it is.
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

        private void EncryptFile(Stream file, EncryptionConfig encryptionConfig)
        {
            if(file == null) 
                throw new EncryptException("File not set.");

            // The document is opened without a load password.
            var doc = new Document(file);

            // The comparison is exact and case-sensitive: only the string 'docx' picks OOXML save
            // options, so 'DOCX' or '.docx' falls through to the binary .doc format. Both branches
            // carry the same password.
            SaveOptions options = _extension == "docx"
                ? (SaveOptions)new OoxmlSaveOptions(SaveFormat.Docx) { Password = encryptionConfig.Password }
                : new DocSaveOptions(SaveFormat.Doc) { Password = encryptionConfig.Password };

            
            using(var memStream = new MemoryStream())
            {
                // Saving into a buffer first leaves the input stream untouched if the save throws.
                doc.Save(memStream, options);
                
                memStream.Position = 0;
                // Truncate, copy and rewind: the old bytes are replaced completely, and the caller
                // reads the encrypted file from position zero.
                file.SetLength(0);
                memStream.CopyTo(file);
                file.Position = 0;
            }
        }
    }
}
