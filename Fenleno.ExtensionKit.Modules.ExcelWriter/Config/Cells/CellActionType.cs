/*
 * Where a cell value is written: header, footer or worksheet cell.
 */
namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Cells
{
    public enum CellActionType
    {
        Header,
        Footer,
        Cell
    }
}
