/*
 * Lists six file attributes, including host name, path, filename and import prefix.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config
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
}
