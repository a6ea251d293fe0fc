/*
 * Encrypts a PDF in place with Aspose.Pdf, using the configured password and crypto algorithm and
 * granting all document privileges.
 */
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common.PdfActions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.EncryptFiles
{
	public class PdfEncryptor : IFileEncryptor
    {
        public void EncryptFile(string file, FileEncryption encryptionConfig)
        {
			if (string.IsNullOrWhiteSpace(file))
			{
				throw new ImportException("File not set.");
			}


			var fileInfo = new FileInfo(file);
			Document doc = new Document(fileInfo.FullName);
			DocumentPrivilege p = DocumentPrivilege.AllowAll;
            // The configured password is used as both the user and the owner password.
            doc.Encrypt(encryptionConfig.Password, encryptionConfig.Password, p, encryptionConfig.CryptoAlgorithm, false);
			// Overwrites the source file with the encrypted document.
			doc.Save(file);
		}
    }
}
