/*
 * A contract that encrypts the file at a given path using a FileEncryption configuration.
 */
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.EncryptFiles
{
	public interface IFileEncryptor
	{
		void EncryptFile(string file, FileEncryption encryptionConfig);
	}
}
