/*
 * The simple enum omits the regex and prefix members, so Filename is 2 there but 3 in the full
 * enum.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import.Attributes
{
	public enum ImportedFileAttribute
	{
		HostName,
		FilePath,
		FilePathRegex,
		Filename,
		FilenameRegex,
		ImportPrefix
	}

	public enum ImportedFileSimpleAttribute
	{
		HostName,
		FilePath,
		Filename
	}
}
