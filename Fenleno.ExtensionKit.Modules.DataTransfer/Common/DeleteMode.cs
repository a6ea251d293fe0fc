/*
 * Lists three deletion choices: No, Delete and Destroy.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
	public enum DeleteMode
	{
		No,
		Delete,
		Destroy
	}
}
