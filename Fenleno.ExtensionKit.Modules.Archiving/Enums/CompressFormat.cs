/*
 * Formats for creating archives. Rar is absent, and the numeric values differ from
 * DecompressFormat.
 */
namespace Fenleno.ExtensionKit.Modules.Archiving.Enums
{
    public enum CompressFormat
    {
        SevenZip = 0,
        Tar,
        Zip,
    }
}
