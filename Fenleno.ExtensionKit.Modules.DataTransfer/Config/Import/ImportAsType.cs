/*
 * Values are explicit, 0 and 1, so stored numbers stay stable.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import
{
	public enum ImportAsType
	{
		SingleFileDocument = 0,
		MultiFileDocument = 1
	}
}
