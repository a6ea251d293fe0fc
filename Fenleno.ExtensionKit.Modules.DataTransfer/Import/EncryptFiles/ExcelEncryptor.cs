/*
 * Password-protects an Excel workbook in place with Aspose.Cells, using the password from the
 * encryption settings.
 */
using Fenleno.ExtensionKit.Common.Config.Common.PdfActions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common;
using Aspose.Cells;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.EncryptFiles
{
	public class ExcelEncryptor :  IFileEncryptor
	{

		public void EncryptFile(string file, FileEncryption encryptionConfig)
		{
			if (string.IsNullOrWhiteSpace(file))
			{
				throw new ImportException("File not set.");
			}


			Workbook workbook = new Workbook(file);

			workbook.Settings.Password = encryptionConfig.Password;

			// Saves back to the same path, replacing the unprotected file.
			workbook.Save(file);
		}
	}
}
