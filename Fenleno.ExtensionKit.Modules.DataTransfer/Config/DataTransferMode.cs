/*
 * Names the two transfer directions, Export and Import.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
{
	public enum DataTransferMode
	{
		Export,
		Import
	}
}
