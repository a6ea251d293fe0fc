/*
 * Word data format for advanced export; Paragraph only.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word
{
    public enum FormatExt
    {
        Paragraph
    }
}
