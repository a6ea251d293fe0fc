/*
 * Builds a Word table from a DataTableForExport, using Aspose.Words. It adds an optional header
 * row, then one row per data row, and each row can start with a 1-based number cell. The
 * constructor fills the whole table, so the settings must be ready before the table is built.
 * EnsureMinimum runs last. ReplacePlaceholder then finds the paragraph that holds a placeholder,
 * gives the table's runs that paragraph's font style, and puts the table in the paragraph's place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Tables;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Word;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Word
{
    public class WordDataTable : Table, IDataNode
    {
        public DataTableForExport Data { get; set; }
        public WordExportSettings Settings { get; set; }
        public WordDataTable(Aspose.Words.DocumentBase doc, DataTableForExport data, WordExportSettings settings)
        : base(doc)
        {
            Data = data;
            // A null settings object becomes a default one. A missing TableFormatSettings is
            // created on the settings object that was passed in, so the caller's settings are
            // changed.
            Settings = settings ?? (new WordExportSettings());
            if (Settings.TableFormatSettings == null)
                Settings.TableFormatSettings = new WordTableFormat();

            var enumerateColumn = Settings.TableFormatSettings.EnumerateRows;

            if (Settings.TableFormatSettings.IncludeHeader)
                SetTableHeader(doc, this, Data, enumerateColumn);

            int rowIndex = 0;
            // When Data is null, no data rows are added. A header, if one is asked for, is still
            // added as an empty row.
            foreach (DataRow dataRow in Data?.Rows.Cast<DataRow>() ?? new DataRow[] { })
            {
                // The index is increased before use, so the first data row shows 1 and the second
                // shows 2. In the header, this extra column shows "#".
                SetTableRow(doc, this, Data, dataRow, enumerateColumn ? ++rowIndex : (int?)null);
            }

            EnsureMinimum();
        }
        public Aspose.Words.Document GetDocument()
        {
            return this.Document as Document;
        }

        public void AddToBeginning()
        {
            new[] { this }.AddToBeginning();
        }
        public void ReplacePlaceholder(string placeholder)
        {
            var document = GetDocument();
            Paragraph placeholderNode = document?.GetParagraphNode(placeholder);
            // When no paragraph matches the placeholder, the table is not inserted into the
            // document.
            if (placeholderNode == null)
                return;

            var run = placeholderNode.Runs?.FirstOrDefault() as Run;
            // The style comes from the placeholder's first run. When the paragraph has no runs, it
            // falls back to the paragraph break font.
            Style fontStyle = run?.Font?.Style ?? placeholderNode.ParagraphBreakFont?.Style;
            Style tableStyle = this.Style, pStyle = fontStyle;

            // Font changes happen only when both the table style and the placeholder style have a
            // font. Otherwise the table goes in without restyling.
            if (tableStyle?.Font != null && pStyle?.Font != null)
            {
                this.Style.Font.Name = pStyle.Font.Name;

                var nodes = GetChildNodes(NodeType.Run, true)?.Cast<Node>() ?? new List<Node>();
                foreach (Node node in nodes)
                {
                    var childRun = node as Run;
                    if (childRun?.Font != null)
                        childRun.Font.Style = pStyle;
                }
            }
            placeholderNode.Replace(this);
        }

        private static void SetTableRow(DocumentBase doc, Table table, DataTable data, DataRow dataRow, int? rowNumber)
        {
            Cell cell;
            // The row is added to the table before the null check, so null data still leaves one
            // empty row.
            Row row = AddEmptyRow(doc, table);
            if (data == null)
                return;

            if (rowNumber.HasValue)
            {
                cell = new Cell(doc);
                cell.AppendChild(new Paragraph(doc));
                cell.FirstParagraph?.AppendChild(new Run(doc, rowNumber.ToString()));
                if (row != null)
                    row.AppendChild(cell);
            }
            foreach (DataColumn column in data.Columns)
            {
                cell = new Cell(doc);
                cell.AppendChild(new Paragraph(doc));
                string text = string.Empty;
                // A column with no name gets an empty cell, so each row has exactly one cell per
                // column. A DBNull value becomes empty text through ToString.
                if (!string.IsNullOrEmpty(column?.ColumnName) && dataRow != null)
                    text = dataRow[column.ColumnName]?.ToString() ?? string.Empty;
                Paragraph paragraph = cell.FirstParagraph;
                paragraph?.AppendChild(new Run(doc, text));
                if (row != null)
                    row.AppendChild(cell);
            }
        }

        private static void SetTableHeader(
          DocumentBase doc,
          Table table,
          DataTableForExport data,
          bool enumerateColumn)
        {
            Cell cell;
            Row row = AddEmptyRow(doc, table);
            if (data == null)
                return;

            if (enumerateColumn)
            {
                cell = new Cell(doc);
                cell.AppendChild(new Paragraph(doc));
                cell.FirstParagraph?.AppendChild(new Run(doc, "#"));
                if (row != null)
                    row.AppendChild(cell);
            }
            foreach (DataColumn column in data.Columns)
            {
                // Unnamed or unconfigured columns get an empty header cell, so later header cells
                // stay aligned with the data.
                ColumnSettings columnSettings = null;
                if (column?.ColumnName != null)
                    data?.ColumnSettings?.TryGetValue(column.ColumnName, out columnSettings);
                cell = new Cell(doc);
                cell.AppendChild(new Paragraph(doc));
                // The column name appears only when ShowName is true. Bold is set only when column
                // settings exist.
                string str = (columnSettings?.ShowName == true ? column.ColumnName : null) ?? string.Empty;
                Run run = new Run(doc, str);
                if (run.Font != null && columnSettings != null)
                    run.Font.Bold = columnSettings.NameBold;
                Paragraph firstParagraph = cell.FirstParagraph;
                firstParagraph?.AppendChild(run);
                if (row != null)
                    row.AppendChild(cell);
            }
        }

        private static Row AddEmptyRow(DocumentBase doc, Table table)
        {
            Row row = new Row(doc);
            RowFormat rowFormat = row.RowFormat;
            if (rowFormat != null)
                row.RowFormat.AllowBreakAcrossPages = true;
            if (table != null)
                table.AppendChild(row);
            return row;
        }
    }
}
