/*
 * Output file formats: Word, Excel, CSV or HTML.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat
{
    public enum ExportFileFormat
    {
        Word,
        Excel,
        Csv,
        Html
    }
}
