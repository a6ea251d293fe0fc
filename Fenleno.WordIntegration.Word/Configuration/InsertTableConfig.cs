/*
 * Holds what the table writer needs: the Word document stream and a name that becomes the
 * generated table's title and is also used to find the existing table to replace. It also holds
 * the DataTable with the data and the grouping, header, left indent and row numbering options,
 * which the writer passes unchanged to table generation. The numbering column name defaults to
 * "#".
 */
using System.Data;
using System.IO;
using Fenleno.WordIntegration.Core.Enums;

namespace Fenleno.WordIntegration.Word.Configuration
{
    public class InsertTableConfig
    {
        public InsertTableConfig(Stream wordFile, string tableName, DataTable table, string groupByColumn,
            bool hideGroupByColumn, bool includeHeader, double leftIndent, bool enumerateRows, string enumerationColumn = "#")
        {
            WordFile = wordFile;
            TableName = tableName;
            Table = table;
            GroupByColumn = groupByColumn;
            HideGroupByColumn = hideGroupByColumn;
            IncludeHeader = includeHeader;
            LeftIndent = leftIndent;
            EnumerateRows = enumerateRows;
            EnumerationColumn = enumerationColumn;
        }

        public Stream WordFile { get; set; }
        public string TableName { get; set; }
        public DataTable Table { get; set; }
        public string GroupByColumn { get; set; }
        public bool HideGroupByColumn { get; set; }
        public bool IncludeHeader { get; set; }
        public double LeftIndent { get; set; }

       
        public bool EnumerateRows { get; set; }
        public string EnumerationColumn { get; set; }
    }
}
