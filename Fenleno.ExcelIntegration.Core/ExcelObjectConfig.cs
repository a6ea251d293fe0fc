/*
 * Immutable settings objects whose get-only properties are set once by their constructors, and
 * every argument except value may be left null. CellObjectConfig pairs a value with optional
 * location details (sheet, header/footer, position, range name, row, column) and is handed in a
 * list to IMFilesWriter.WriteData. CopyContentObjectConfig names a source range and sheet together
 * with a target range and sheet for IExcelContentWriter.WriteData.
 */
using Fenleno.ExcelIntegration.Core.Common;

namespace Fenleno.ExcelIntegration.Core
{
    public class CellObjectConfig
    {
        public string Value { get; }
        public string Sheet { get; }
        public string HeaderFooter { get; }
        public int? Position { get; }
        public string RangeName { get; }
        public int? Row { get; }
        public string Column { get; }

        public CellObjectConfig(string value, string sheet = null, string headerFooter = null, int? position = null, string rangeName = null, int? row = null, string column = null)
        {
            Value = value;
            Sheet = sheet;
            HeaderFooter = headerFooter;
            Position = position;
            RangeName = rangeName;
            Row = row;
            Column = column;
        }
    }

    public class CopyContentObjectConfig
    {
        public string RangeName { get; }
        public string TargetRangeName { get; }
        public string Sheet { get; }
        public string TargetSheet { get; }

        public CopyContentObjectConfig(string rangeName = null, string targetRangeName = null, string sheet = null, string targetSheet = null)
        {
            RangeName = rangeName;
            TargetRangeName = targetRangeName;
            Sheet = sheet;
            TargetSheet = targetSheet;

        }
    }
}
