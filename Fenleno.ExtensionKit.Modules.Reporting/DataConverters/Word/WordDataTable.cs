using Aspose.Words;
using Aspose.Words.Tables;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word
{
    /// <summary>
    /// A table built from exported report rows. All rows and cells are created in the constructor,
    /// so the table is complete before it is placed with AddToBeginning or ReplacePlaceholder.
    /// </summary>
    public class WordDataTable : Table, IDataNode
    {
        public DataTableForExport Data { get; set; }
        public WordExportSettings Settings { get; set; }

        public WordDataTable(DocumentBase doc, DataTableForExport data, WordExportSettings settings) : base(doc)
        {
            Data = data;
            // Missing settings fall back to defaults, so the code below can read
            // TableFormatSettings without null checks.
            Settings = settings ?? new WordExportSettings();
            Settings.TableFormatSettings = Settings.TableFormatSettings ?? new WordTableFormat();
            var numbersInRow = Settings.TableFormatSettings.EnumerateRows;

            if (Settings.TableFormatSettings.IncludeHeader)
            {
                SetTableHeader(doc, this, Data, numbersInRow);
            }

            var i = 0;
            foreach (var row in Data?.Rows.Cast<DataRow>() ?? new DataRow[] { } )
            {
                // Row numbers start at 1 because of the pre-increment. When enumeration is off,
                // null is passed and no number cell is added.
                SetTableRow(doc, this, Data, row, numbersInRow ? ++i : default(int?));
            }

            // This runs after all rows are added, so a table with no header and no data still ends
            // up with the structure the library needs.
            EnsureMinimum();
        }

        public Document GetDocument()
        {
            return Document as Document;
        }

        public void AddToBeginning(bool advanced = false)
        {
            new[] { this }.AddToBeginning();
        }

        public void ReplacePlaceholder(string placeholder, bool advanced = false)
        {
            Paragraph placeholderNode = null;

            if (GetDocument() is Document doc)
            {
                placeholderNode = doc.GetParagraphNode(placeholder);
            }

            // When the placeholder paragraph is not found, the table is left unplaced and the
            // document is unchanged.
            if (placeholderNode == null)
            {
                return;
            }

            // The placeholder's font style is taken from its first run, or from its paragraph
            // break font when it has no runs, so an empty placeholder paragraph still supplies a
            // style.
            var nodeStyle = (placeholderNode?.Runs?.FirstOrDefault() as Run)?.Font?.Style; //This gets node font style
            nodeStyle = nodeStyle ?? placeholderNode?.ParagraphBreakFont?.Style; //If run is null get paragraph break font style
            var tableStyle = Style?.Font; //Defined table style
            // The font is copied only when both the table style and the placeholder style have a
            // font, so a table with no style keeps the default fonts of its runs.
            if ((!(tableStyle is null)) && !((nodeStyle?.Font) is null))
            {
                //Apply font name from node style to table style if both styles are defined
                Style.Font.Name = nodeStyle.Font.Name;

                //Apply node font style to the table runs
                foreach (var child in GetChildNodes(NodeType.Run, true)?.Cast<Node>() ?? new List<Node>())
                {
                    if (child is Run run)
                    {
                        if (!(run.Font is null))
                        {
                            run.Font.Style = nodeStyle;
                        }
                    }
                }
            }

            // The placeholder paragraph is swapped for the table, so the table takes its position
            // in the template.
            placeholderNode.Replace(this);
        }

        private static void SetTableRow(DocumentBase doc, Table table, DataTable data, DataRow dataRow, int? rowNumber)
        {
            var outTblRow = AddEmptyRow(doc, table);

            // With no data the row is still appended to the table, but it has no cells.
            if (data != null)
            {
                if (rowNumber != null)
                {
                    // Create a new empty cell
                    Cell rowNumberCell = new Cell(doc);
                    // Add a paragraph to put text in
                    rowNumberCell.AppendChild(new Paragraph(doc));
                    // Put the text in the cell's first paragraph
                    rowNumberCell.FirstParagraph?.AppendChild(new Aspose.Words.Run(doc, $"{rowNumber}"));
                    outTblRow?.AppendChild(rowNumberCell);
                }
                foreach (DataColumn column in data.Columns)
                {
                    // Create a new empty cell
                    Cell tblCell = new Cell(doc);
                    // Add a paragraph to put text in
                    tblCell.AppendChild(new Paragraph(doc));
                    string cellText;
                    // A column with an empty name, or a null row, gives an empty cell, so the
                    // cells stay lined up with the header.
                    if (string.IsNullOrEmpty(column?.ColumnName) == false && dataRow != null)
                        cellText = dataRow[column.ColumnName]?.ToString() ?? string.Empty;
                    else
                        cellText = string.Empty;
                    // Put the text in the cell's first paragraph
                    tblCell.FirstParagraph?.AppendChild(new Aspose.Words.Run(doc, cellText));
                    outTblRow?.AppendChild(tblCell);
                }
            }
        }

        private static void SetTableHeader(DocumentBase doc, Table table, DataTableForExport data, bool enumerateColumn)
        {
            // The header row is appended before any data rows, so it is always the first row of
            // the table.
            var tblRow = AddEmptyRow(doc, table);
            if (data != null)
            {
                if (enumerateColumn)
                {
                    // Create a new empty cell
                    Cell rowNumberCell = new Cell(doc);
                    // Add a paragraph to put text in
                    rowNumberCell.AppendChild(new Paragraph(doc));
                    // Put the text in the cell's first paragraph
                    rowNumberCell.FirstParagraph?.AppendChild(new Aspose.Words.Run(doc, "#"));
                    tblRow?.AppendChild(rowNumberCell);
                }
                // A column with no name or no entry in ColumnSettings gets an empty header cell,
                // so the header row stays as long as the data rows.
                foreach (DataColumn column in ((DataTable)data).Columns)
                {
                    ColumnSettings colSettings = null;
                    if (column?.ColumnName != null)
                    {
                        data?.ColumnSettings?.TryGetValue(column.ColumnName, out colSettings);
                    }

                    // Create a new empty cell
                    Cell tblCell = new Cell(doc);
                    // Add a paragraph to put text in
                    tblCell.AppendChild(new Paragraph(doc));

                    var cellText = colSettings?.ShowName == true ? column.ColumnName : string.Empty;
                    Run run = new Run(doc, cellText);
                    if (!(run.Font is null) && colSettings != null)
                    {
                        run.Font.Bold = colSettings.NameBold;
                    }
                    // Put the text in the cell's first paragraph
                    tblCell.FirstParagraph?.AppendChild(run);
                    tblRow?.AppendChild(tblCell);
                }
            }
        }

        private static Row AddEmptyRow(DocumentBase doc, Table table)
        {
            // Create a new row with no cells
            Row tblRow = new Row(doc);

            if (tblRow.RowFormat is var rowFormat && !(rowFormat is null))
            {
                // Allow the row to break across pages
                tblRow.RowFormat.AllowBreakAcrossPages = true;
            }

            // Add the row to the table
            table?.AppendChild(tblRow);
            return tblRow;
        }
    }
}
