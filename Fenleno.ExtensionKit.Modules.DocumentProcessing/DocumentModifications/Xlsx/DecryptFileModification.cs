/*
 * Removes password protection from Excel workbooks as a document modification step. When no
 * decryption settings are configured, Modify returns the stream untouched. Otherwise DecryptFile
 * opens the workbook with the configured password, clears the password and rewrites the same
 * stream with the result. Any error is rethrown as a DecryptException naming the file and object
 * version.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.VAF.Helpers.Extensions;
using Aspose.Cells;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Xlsx
{
    /// <summary>
    /// Xlsx decrypt file modification class.
    /// </summary>
    public class DecryptFileModification : BaseXlsxModification
    {
        /// <summary>
        /// Decrypt file configuration
        /// </summary>
        public DecryptFileSettingsConfig DecryptFileConfig { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="DecryptFileModification"/>.
        /// </summary>
        /// <param name="decryptFileConfig"></param>
        /// <param name="config"><see cref="Configuration"/> instance.</param>
        public DecryptFileModification(DecryptFileSettingsConfig decryptFileConfig, Configuration config) : base(config)
        {
            DecryptFileConfig = decryptFileConfig;
        }

        /// <inheritdoc />
        protected override Stream Modify(Vault vault, ObjVer obj, ObjectFile objFile, Stream file,
            out ObjectFile[] createdObjectFiles, ModifiedDocumentInfo docInfo)
        {
            // Set first, so the out value is an empty array even on an early return; decryption
            // produces no extra files.
            createdObjectFiles = new ObjectFile[0];
            if (obj == null || vault == null || objFile == null || file == null)
                return null;

            try
            {
                // A null settings object or a null Decryption section both mean nothing to do, and
                // the original stream is passed on unchanged.
                if (DecryptFileConfig?.Decryption == null)
                    return file;

                DecryptFile(file, DecryptFileConfig.Decryption);

                return file;
            }
            catch (Exception ex)
            {
                // Covers failures when loading, such as a wrong password, as well as failures when
                // rewriting the stream.
                throw new DecryptException("Error decrypting file " + docInfo.Filename + " on object " + obj.TryGetObjVerString() + ".", ex);
            }
        }

        /// <summary>
        /// The stream must be readable, writable and seekable, because it is read in full,
        /// truncated and written again.
        /// </summary>
        private static void DecryptFile(Stream file, DecryptionConfig decryptionConfig)
        {
            if (file == null)
                throw new DecryptException("File not set.");

            // The configured password is what lets an encrypted workbook be opened.
            LoadOptions loadOptions = new LoadOptions
            {
                Password = decryptionConfig.Password
            };
            using (Workbook workbook = new Workbook(file, loadOptions))
            {
                // Clearing the password means the saved copy opens without one.
                workbook.Settings.Password = null;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Only the old binary format is kept as is; any other loaded format is saved
                    // as Xlsx. The workbook is saved to a buffer because it was read from the
                    // stream that is about to be overwritten.
                    workbook.Save(memoryStream, workbook.FileFormat == FileFormatType.Excel97To2003 ? SaveFormat.Excel97To2003 : SaveFormat.Xlsx);
                    memoryStream.Position = 0;

                    // Truncating before the copy ensures a shorter result leaves no trailing bytes
                    // from a longer original.
                    file.SetLength(0);

                    memoryStream.CopyTo(file);
                    // Rewound so the next step reads from the start.
                    file.Position = 0;
                }
            }
        }
    }
}
