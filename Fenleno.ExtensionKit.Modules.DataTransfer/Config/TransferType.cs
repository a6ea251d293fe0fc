/*
 * Chooses what moves: files with metadata, files only, or metadata only.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
	public enum TransferType
	{
		FilesAndMetadata,
		Files,
		Metadata
	}
}
