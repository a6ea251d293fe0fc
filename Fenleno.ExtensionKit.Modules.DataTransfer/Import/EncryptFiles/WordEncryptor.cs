/*
 * Password-protects a Word document in place with Aspose.Words, choosing save options that match
 * the file's format.
 */
using System;
using Aspose.Words;
using Fenleno.ExtensionKit.Common.Config.Common.PdfActions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common;
using Aspose.Words.Saving;
using System.IO;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.EncryptFiles
{
	public class WordEncryptor : IFileEncryptor
    {
        public void EncryptFile(string file, FileEncryption encryptionConfig)
        {
			if (string.IsNullOrWhiteSpace(file))
			{
				throw new ImportException("File not set.");
			}


			var fileInfo = new FileInfo(file);
			Document doc = new Document(fileInfo.FullName);

			// Only a ".docx" extension, in any case, gives Docx. Every other extension, including
			// ".doc", is saved as the older Doc format, so a file's extension must match its real
			// format.
			SaveFormat saveFormat = fileInfo.Extension.TrimStart('.').ToLower() == "docx" ? SaveFormat.Docx : SaveFormat.Doc;

			SaveOptions saveOptions;
			if (saveFormat == SaveFormat.Docx)
			{
				// OOXML options are needed for Docx, since the password must be set on the options
				// type of the target format.
				saveOptions = new OoxmlSaveOptions(saveFormat) { Password = encryptionConfig.Password };
			}
			else
			{
				saveOptions = new DocSaveOptions(saveFormat) { Password = encryptionConfig.Password };
			}
			
			// Writes over the original path with the password applied.
			doc.Save(file, saveOptions);
		}
    }
}
