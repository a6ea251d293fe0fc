/*
 * Lists the two document forms an import can create: single-file or multi-file.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
	public enum ImportAsType
	{
		SingleFileDocument,
		MultiFileDocument
	}
}
