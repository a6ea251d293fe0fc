/*
 * Names the metadata file formats; Json is its only member.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
	public enum MetadataFormat
	{
		Json
	}
}
