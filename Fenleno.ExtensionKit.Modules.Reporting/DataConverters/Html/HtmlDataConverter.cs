/*
 * Renders a DataTableForExport as an HTML table inside a caller-supplied Aspose.Html document and
 * returns the body markup as a stream. ConvertData applies optional CSS through SetStyle, then
 * builds the table with CreateHtmlTable. That method adds a header section when enabled and a body
 * section filled row by row, and the table is appended to the document body. The Document is
 * changed in place, so anything already in its body, including a table from an earlier call, is
 * part of the output.
 */
using System.IO;
using System.Linq;

using MFiles.VAF.Common;

using Aspose.Html;
using Aspose.Html.Dom;
using Aspose.Html.Dom.Views;
using Aspose.Html.Collections;

using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Html;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Html
{
    public class HtmlDataConverter : DataConverter
    {
        #region ===== PROPERTIES ===============================
        public HTMLDocument Document { get; set; }

        public HtmlExportSettings Settings  { get; set; }

        public override string FileExtension => "html";
        #endregion

        #region ===== CONSTRUCTORS =============================
        public HtmlDataConverter(HTMLDocument document, HtmlExportSettings settings) : base()
        {
            Settings = settings;
            Document = document;
        }
        #endregion

        #region ===== METHODS ==================================
        /// <summary>
        /// Only table input is converted, and this overload always throws.
        /// </summary>
        protected override Stream ConvertData(ObjVerEx source, ObjVerEx vaultSearch, System.Collections.Generic.HashSet<ObjVerEx> parentObjects, int searchTimeout) { throw new System.NotSupportedException("ConvertData method is not supported."); }

        protected override Stream ConvertData(DataTableForExport data)
        {
            // A missing document yields null rather than an empty stream, so callers must check
            // the result.
            if (Document == null)
                return null;

            Settings ??= new HtmlExportSettings();
            data ??= new DataTableForExport();

            string style = Settings.GetStyle();
            if (style != null)
                SetStyle(style);

            var table = CreateHtmlTable(data);
            _ = Document?.Body?.AppendChild(table);

            // Only the body's outer markup is returned, so anything left in the head outside the
            // body is not part of the output.
            var content = Document?.Body?.OuterHTML;
            if (content == null)
                return null;

            return StreamHelpers.ToStream(content);
        }

        private void SetStyle(string css)
        {
            var style = Document?.CreateElement("style");
            if (style == null)
                return;

            style.TextContent = css;

            var head = Document.GetElementsByTagName("head")?.FirstOrDefault();
            if (head == null)
                head = Document.CreateElement("head");

            if (head != null)
                head.AppendChild(style);

            // Appending the head to the body moves it there, which places the style element inside
            // the markup that ConvertData returns.
            _ = Document?.Body?.AppendChild(head);
        }

        private HTMLTableElement CreateHtmlTable(DataTableForExport data)
        {
            Settings ??= new HtmlExportSettings();

            var table = Document?.CreateElement("table") as HTMLTableElement;
            if (table == null)
                return null;

            if (Settings.IncludeHeader)
                SetTableHead(data, table);

            SetTableBody(data, table);

            return table;
        }

        private void SetTableBody(DataTableForExport data, HTMLTableElement table)
        {
            // Settings is defaulted here as well, so this helper still works if it is called
            // before ConvertData has set it.
            Settings ??= new HtmlExportSettings();

            if (data == null)
                return;

            HTMLTableSectionElement tBody = Document?.CreateElement("tbody") as HTMLTableSectionElement;
            if (tBody == null)
                return;

            // Rows are written in the table's row order, one tr element each.
            foreach (System.Data.DataRow row in data.Rows)
                SetTableRow(data, row, tBody);

            if (table != null)
                _ = table.AppendChild(tBody);
        }

        private void SetTableRow(DataTableForExport data, System.Data.DataRow row, HTMLTableSectionElement tBody)
        {
            if (data == null || row == null)
                return;

            HTMLTableRowElement trow = Document?.CreateElement("tr") as HTMLTableRowElement;
            if (trow == null)
                return;

            foreach (System.Data.DataColumn column in data.Columns)
            {
                if (column?.ColumnName != null)
                {
                    HTMLTableCellElement td = Document.CreateElement("td") as HTMLTableCellElement;
                    if (td != null)
                    {
                        // The value is assigned as text content, so markup characters in the data
                        // are escaped on output; null and DBNull values both become empty text.
                        td.TextContent = row[column.ColumnName]?.ToString() ?? string.Empty;
                        _ = trow.AppendChild(td);
                    }
                }
            }

            if (tBody != null)
                _ = tBody.AppendChild(trow);
        }

        private void SetTableHead(DataTableForExport data, HTMLTableElement table)
        {
            if (data == null)
                return;

            HTMLTableSectionElement thead = Document?.CreateElement("thead") as HTMLTableSectionElement;
            if (thead == null)
                return;

            HTMLTableRowElement trow = Document.CreateElement("tr") as HTMLTableRowElement;
            if (trow == null)
                return;

            // The header row uses td cells rather than th, one per column, and each holds the
            // column name.
            foreach (System.Data.DataColumn column in data.Columns)
            {
                HTMLTableCellElement td = Document.CreateElement("td") as HTMLTableCellElement;
                if (td != null)
                {
                    td.TextContent = column?.ColumnName ?? string.Empty;
                    _ = trow.AppendChild(td);
                }
            }

            thead.AppendChild(trow);

            if (table != null)
                _ = table.AppendChild(thead);
        }
        #endregion
    }
}
