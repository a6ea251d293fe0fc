/*
 * Lists the InsertTable data sources; ExcelRange is configured through ExcelRangeData.
 */
namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertTable;

public enum InsertTableActionDataSource
{ 
    MFiles,
    ExcelRange,
}
