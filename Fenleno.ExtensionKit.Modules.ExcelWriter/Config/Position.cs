/*
 * Header or footer section position: left, center or right.
 */
namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config
{
	public enum Position
	{
		Left,
		Center,
		Right
	}
}
