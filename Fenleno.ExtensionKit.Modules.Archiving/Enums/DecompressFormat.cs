/*
 * Formats for extracting archives. Rar shifts Tar and Zip relative to CompressFormat.
 */
namespace Fenleno.ExtensionKit.Modules.Archiving.Enums
{
    public enum DecompressFormat
    {
        SevenZip = 0,
        Rar,
        Tar,
        Zip
    }
}
