/*
 * Builds an HTML table from an export data table inside a supplied Aspose HTMLDocument and returns
 * the document body's outer HTML as a stream. ConvertData optionally adds CSS from the settings.
 * It then has CreateHtmlTable build a thead, when the header is enabled, and a tbody, with
 * SetTableRow adding one tr per data row. Every element is created from the shared Document and
 * appended to that document's body. Calling ConvertData again on the same converter therefore adds
 * another table and style block beside whatever earlier calls left there.
 */
using Aspose.Html;
using Aspose.Html.Collections;
using Aspose.Html.Dom;

using System.Data;
using System.IO;
using System.Linq;

using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Html;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Html
{
    public class HtmlDataConverter : DataConverter
    {
        HTMLDocument _document;

        HtmlExportSettings _settings;


        public HTMLDocument Document { get => _document; set => _document = value; }

        public HtmlExportSettings Settings { get => _settings; set => _settings = value; }

        public override string FileExtension => "html";



        public HtmlDataConverter(HTMLDocument document, HtmlExportSettings settings)
        {
            Settings = settings;
            Document = document;
        }


        /// <summary>
        /// Returns null when there is no document or the document has no body. Null settings are
        /// replaced with defaults and null data with an empty table, so a table element with an
        /// empty tbody is still produced.
        /// </summary>
        protected override Stream ConvertData(DataTableForExport data)
        {
            if(Document == null)
                return null;

            if(Settings == null)
                Settings = new HtmlExportSettings();

            if(data == null)
                data = new DataTableForExport();


            var style = Settings.GetStyle();
            if(style != null)
            {
                SetStyle(style);
            }
            

            var htmlTable = CreateHtmlTable(data);


            var body = Document.Body;
            // If the body is null the table is built but never attached, and the method returns
            // null below.
            body?.AppendChild(htmlTable);


            if(Document == null)
                return null;

            var bodyElement = Document.Body;

            if (bodyElement == null)
                return null;


            // Only the body's markup is exported, so only content placed inside the body reaches
            // the stream.
            var html = bodyElement.OuterHTML;
            if (html == null)
                return null;

            return html.ToStream();
        }


        private void SetStyle(string css)
        {
            if (Document == null)
                return;


            var style = Document.CreateElement("style");
            if (style == null)
                return;

            style.TextContent = css;
            

            // An existing head element is reused, otherwise a new one is created. Appending it to
            // the body moves it there, which puts the style inside the markup that ConvertData
            // exports from the body.
            var head = Document.GetElementsByTagName("head")?.FirstOrDefault() ?? Document.CreateElement("head");
            head?.AppendChild(style);

            Document?.Body?.AppendChild(head);
        }

        private HTMLTableElement CreateHtmlTable(DataTableForExport data)
        {
            if(Settings == null)
                Settings = new HtmlExportSettings();

            var htmlTable = Document?.CreateElement("table") as HTMLTableElement;
            if (htmlTable == null)
                return null;


            // IncludeHeader controls only the header row; the body section is always added, even
            // when there are no rows.
            if (Settings.IncludeHeader)
            {
                SetTableHead(data, htmlTable);
            }

            SetTableBody(data, htmlTable);


            return htmlTable;
        }

        private void SetTableBody(DataTableForExport data, HTMLTableElement table)
        {
            if(Settings == null)
                Settings = new HtmlExportSettings();


            if(data == null)
                return;

            var tBody = Document?.CreateElement("tbody") as HTMLTableSectionElement;

            if (tBody == null)
                return;


            // Rows are written in the order of data.Rows, each as one tr appended to the same
            // tbody.
            foreach (DataRow row in data.Rows)
            {
                SetTableRow(data, row, tBody);
            }


            if (table != null)
                table.AppendChild(tBody);
        }

        private void SetTableRow(DataTableForExport data, DataRow row, HTMLTableSectionElement tBody)
        {
            if (data == null || row == null)
                return;


            var tRow = Document?.CreateElement("tr") as HTMLTableRowElement;
            if (tRow == null)
                return;


            foreach (DataColumn col in data.Columns)
            {
                // Columns with a null name are skipped when writing row cells.
                if (col?.ColumnName != null)
                {
                    var cell = Document?.CreateElement("td") as HTMLTableCellElement;

                    if (cell != null)
                    {
                        // Values are looked up by column name. A DBNull value becomes an empty
                        // cell because its ToString returns an empty string. Assigning TextContent
                        // stores the value as text, so characters such as '<' appear literally
                        // rather than being parsed as markup.
                        cell.TextContent = row[col.ColumnName]?.ToString() ?? string.Empty;

                        tRow.AppendChild(cell);
                    }
                }
            }


            if (tBody != null)
                tBody.AppendChild(tRow);
        }

        private void SetTableHead(DataTableForExport data, HTMLTableElement table)
        {
            if (data == null)
                return;


            var tHead = Document?.CreateElement("thead") as HTMLTableSectionElement;
            if (tHead == null)
                return;


            var tRow = Document?.CreateElement("tr") as HTMLTableRowElement;
            if (tRow == null)
                return;


            foreach (DataColumn col in data.Columns)
            {
                var cell = Document?.CreateElement("td") as HTMLTableCellElement;
                if (cell != null)
                {
                    // Header cells carry the column names as text, one per column in data.Columns
                    // order.
                    cell.TextContent = col?.ColumnName ?? string.Empty;

                    tRow.AppendChild(cell);
                }
            }


            tHead.AppendChild(tRow);

            if (table != null)
                table.AppendChild(tHead);
        }
    }
}
