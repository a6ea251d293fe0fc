/*
 * Adds password protection to Excel workbooks as a document modification step. When no encryption
 * settings are configured, Modify passes the stream on untouched. Otherwise EncryptFile opens the
 * workbook, sets the configured password and rewrites the same stream with the protected copy.
 * Errors are rethrown as an EncryptException naming the file and object version.
 */
using Aspose.Cells;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Xlsx
{
    /// <summary>
    /// Xlsx encrypt file modification class.
    /// </summary>
    public class EncryptFileModification : BaseXlsxModification
    {
        /// <summary>
        /// Encrypt file configuration
        /// </summary>
        public EncryptFileSettingsConfig EncryptFileConfig { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="EncryptFileModification"/>.
        /// </summary>
        /// <param name="encryptFileConfig"></param>
        /// <param name="config"><see cref="Configuration"/> instance.</param>
        public EncryptFileModification(EncryptFileSettingsConfig encryptFileConfig, Configuration config) : base(config)
        {
            EncryptFileConfig = encryptFileConfig;
        }

        /// <inheritdoc />
        protected override Stream Modify(Vault vault, ObjVer obj, ObjectFile objFile, Stream file,
            out ObjectFile[] createdObjectFiles, ModifiedDocumentInfo docInfo)
        {
            // Set before any early return, so the out value is never null; no extra files are
            // made.
            createdObjectFiles = new ObjectFile[0];
            if (obj == null || vault == null || objFile == null || file == null)
                return null;

            try
            {
                // A missing settings object or a missing Encryption section leaves the file as it
                // came.
                if (EncryptFileConfig?.Encryption == null)
                    return file;

                EncryptFile(file, EncryptFileConfig.Encryption);

                return file;
            }
            catch (Exception ex)
            {
                throw new EncryptException("Error encrypting file " + docInfo.Filename + " on object " + obj.TryGetObjVerString() + ".", ex);
            }
        }

        /// <summary>
        /// Needs a readable, writable and seekable stream, because it is read whole, truncated and
        /// written again.
        /// </summary>
        private static void EncryptFile(Stream file, EncryptionConfig encryptionConfig)
        {
            if (file == null)
                throw new EncryptException("File not set.");

            // The workbook is opened without a password, so the input is expected to be
            // unprotected.
            using (Workbook workbook = new Workbook(file))
            {
                var pass = encryptionConfig.Password;
                // The password is used exactly as configured and takes effect when the workbook is
                // saved below.
                workbook.Settings.Password = pass;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The old binary format stays as is and every other format is saved as Xlsx.
                    // Saving to a buffer first keeps the source stream intact until the workbook
                    // is fully written.
                    workbook.Save(memoryStream, workbook.FileFormat == FileFormatType.Excel97To2003 ? SaveFormat.Excel97To2003 : SaveFormat.Xlsx);
                    memoryStream.Position = 0;

                    // Truncating removes any tail left over when the new content is shorter than
                    // the old.
                    file.SetLength(0);

                    memoryStream.CopyTo(file);
                    // Rewound so later steps start reading at the first byte.
                    file.Position = 0;
                }
            }
        }
    }
}
