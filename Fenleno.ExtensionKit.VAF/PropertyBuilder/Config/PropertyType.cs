/*
 * Property builder source types; SQL is the only member.
 */
namespace Fenleno.ExtensionKit.VAF.PropertyBuilder.Config
{
	public enum PropertyType
	{
		SQL,
	}
}
