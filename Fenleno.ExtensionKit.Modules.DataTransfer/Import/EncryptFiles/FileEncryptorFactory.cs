/*
 * Picks an encryptor by file extension. The match ignores case and a leading dot, so ".XLSX"
 * becomes "xlsx" and gets ExcelEncryptor. Unsupported extensions return null, which callers must
 * handle.
 */
using System;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.EncryptFiles
{
	public static class FileEncryptorFactory
    {
		public static IFileEncryptor GetEncryptor(string fileExtension)
		{
			switch (fileExtension.ToLower().TrimStart('.'))
			{
				case "pdf":
					return new PdfEncryptor();

				case "docx":
				case "doc":
					return new WordEncryptor();
				case "xlsx":
				case "xls":
				case "xlsm":
					return new ExcelEncryptor();

                default:
					return null;
			}
		}
	}
}
