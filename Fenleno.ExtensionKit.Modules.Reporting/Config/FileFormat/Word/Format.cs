/*
 * Two Word data layouts: Table or Text.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word
{
    public enum Format
    {
        Table,
        Text
    }
}
