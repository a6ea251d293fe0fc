/*
 * Formats for advanced export; Word is the only member.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat
{
    public enum ExportFileFormatExt
    {
        Word
    }
}
