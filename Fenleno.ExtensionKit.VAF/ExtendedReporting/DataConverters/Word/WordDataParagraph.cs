using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Word;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Aspose.Words;

using Style = Aspose.Words.Style;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Word
{
    /// <summary>
    /// Represents a word paragraph
    /// </summary>
    public class WordDataParagraph : IDataNode
    {
        private DataTableForExport _data;
        private WordExportSettings _wordExportSettings;
        private readonly IEnumerable<Node> _nodes;
        private Document _document;

        /// <summary>
        /// Gets or sets the data to be parsed
        /// </summary>
        public DataTableForExport Data { get => _data; set => _data = value; }

        /// <summary>
        /// Gets or sets settings for parsing the data
        /// </summary>
        public WordExportSettings Settings { get => _wordExportSettings; set => _wordExportSettings = value; }

        /// <summary>
        /// Gets nodes which make up the paragraph
        /// </summary>
        public IEnumerable<Node> Nodes => _nodes;

        /// <summary>
        /// Gets or sets the document which the nodes come from
        /// </summary>
        public Document Document { get => _document; set => _document = value; }

        /// <summary>
        /// Creates a new data print paragraph
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="data"></param>
        /// <param name="settings"></param>
        public WordDataParagraph(DocumentBase doc, DataTableForExport data, WordExportSettings settings)
        {
            // The cast yields null when the caller passes a DocumentBase that is not a Document;
            // every Run and Paragraph below is then built against that null.
            this.Document = doc as Document;
            this.Data = data;
            this.Settings = settings ?? new WordExportSettings();
            var nodes = new List<Node>();

            // With no rows the constructor returns before assigning _nodes, so Nodes stays null;
            // NodesToParagraphs covers that with an empty list.
            if (this.Data == null || data?.Rows == null)
                return;

            var allColumns = data?.Columns?.Cast<DataColumn>().ToList();

            for (var i = 0; i < data.Rows.Count; i++)
            {
                var row = data.Rows[i];
                if (row != null)
                    RowToNodes(nodes, row, allColumns);
            }

            _nodes = nodes;
        }

        /// <summary>
        /// Converts a row to a node
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="row"></param>
        /// <param name="columns"></param>
        private void RowToNodes(List<Node> nodes, DataRow row, List<DataColumn> columns)
        {
            var usedColumns = columns ?? new List<DataColumn>();
            foreach (var column in usedColumns)
                ColumnToNode(nodes, row, column);
        }

        /// <summary>
        /// Converts a column to a node
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        private void ColumnToNode(List<Node> nodes, DataRow row, DataColumn column)
        {
            if (row == null || column?.ColumnName == null)
                return;

            // Only columns with an entry in ColumnSettings are printed, so that dictionary decides
            // both which columns appear and their order relative to the table's column order.
            ColumnSettings columnSettings = Data?.ColumnSettings?[column.ColumnName];

            if (columnSettings == null)
            {
                //If no column settings were entered for this value, then dont print
                return;
            }

            // With ShowName set, a row with column "Amount" and value 5 gives two runs, "Amount: "
            // (bold if NameBold) and "5"; otherwise only the value's text is used.
            var children = columnSettings.ShowName ? 
                    GetNodes(GetDocument(), Data, column, new[] { new Run(Document, string.Concat(column.ColumnName, ": ")) { Font = { Bold = columnSettings.NameBold } },
                new Run(Document,$"{row[column.ColumnName]}") }) : GetNodes(GetDocument(), Data, column, new[] { new Run(Document, row[column.ColumnName]?.ToString()) })
                ;

            foreach (var child in children ?? new Node[0])
                if (nodes != null)
                    nodes.Add(child);
        }

        private IEnumerable<Node> GetNodes(Document document, DataTableForExport data, DataColumn column, params Run[] runs)
        {
            var columnStyle = document.GetColumnStyle(data, column);
            // A paragraph style wraps all of the column's runs in one new paragraph; a character
            // style, or no style, keeps them as loose runs that later share a paragraph with the
            // runs of other columns.
            switch (columnStyle?.Type)
            {
                case StyleType.Paragraph:
                    return new[] { RunsToParagraph(document, runs, columnStyle) };
                case StyleType.Character:
                    return RunsToList(runs, columnStyle);
                default:
                    return RunsToList(runs, null);
            }
        }

        private List<Run> RunsToList(Run[] runs, Style style)
        {
            var r = new List<Run>();
            for (var i = 0; i < (runs ?? new Run[0]).Length; i++)
            {
                var run = runs?[i];
                if(run?.Font != null)
                    run.Font.Style = style ?? run.Font.Style;

                r.Add(run);
            }

            // The trailing line break keeps consecutive loose columns on separate lines once they
            // are merged into one paragraph.
            r.Add(new Run(Document, ControlChar.LineBreak));
            return r;
        }

        private static Paragraph RunsToParagraph(Document document, Run[] runs, Style style)
        {
            var r = new Paragraph(document);

            // Keeps the new paragraph's own style when no column style is given.
            r.ParagraphFormat.Style = style ?? r.ParagraphFormat.Style;

            for (var i = 0; i < (runs ?? new Run[0]).Length; i++)
            {
                var run = runs?[i];
                r.AppendChild(run);
            }

            return r;
        }

        /// <summary>
        /// Gets the document that this paragraph is inserted on
        /// </summary>
        /// <returns></returns>
        public Document GetDocument()
        {
            return Document;
        }

        /// <summary>
        /// Adds to the beginning of the document
        /// </summary>
        public void AddToBeginning()
        {
            var document = GetDocument();
            document.AddToBeginning(NodesToParagraphs(document)?.ToArray() ?? new Paragraph[0]);
        }

        /// <summary>
        /// Replaces a placeholder text in the document with this paragraph
        /// </summary>
        /// <param name="placeholder"></param>
        public void ReplacePlaceholder(string placeholder)
        {
            //Find the paragraph node
            var document = GetDocument();
            var paragraph = document?.GetParagraphNode(placeholder);
            // The loop repeats while a placeholder paragraph is still attached, so every
            // occurrence is replaced; Remove detaches the handled one, which ends the loop once no
            // further match is found.
            while (paragraph?.ParentNode != null)
            {
                //Get style from para
                var paraStyle = paragraph?.ParagraphFormat?.Style;

                //Get prev char style
                var charStyle = (paragraph?.Runs?.FirstOrDefault() as Run)?.Font?.Style;

                //get the nodes (or create some)
                //Convert this paragraph to nodes
                var nodes = NodesToParagraphs(document, paraStyle, charStyle) ?? new List<Paragraph>();

                //add the new paragraphs before the old one
                foreach (var node in nodes)
                    paragraph.ParentNode.InsertBefore(node, paragraph);

                //Remove the old one
                paragraph.Remove();
            }
        }

        /// <summary>
        /// Converts this node to paragraphs
        /// </summary>
        /// <param name="document"></param>
        /// <param name="paraStyleFromDoc"></param>
        /// <param name="charStyleFromDoc"></param>
        /// <returns></returns>
        private List<Paragraph> NodesToParagraphs(Document document, Style paraStyleFromDoc = null, Style charStyleFromDoc = null)
        {
            var defaultStyle = document.GetDefaultParagraphStyle(paraStyleFromDoc, Settings);
            var defaultCharStyle = document.GetDefaultCharStyle(charStyleFromDoc);

            //Convert to paragraphs
            var paragraphs = new List<Paragraph>();
            Paragraph paragraph = null;

            //make sure list at least is populated
            var nodes = this.Nodes ?? new List<Node>();

            //For each node
            foreach (var node in nodes)
            {
                //If node is a paragraph
                if (node is Paragraph paraNode)
                {
                    //If runs were collected before, save their paragraph first
                    if (paragraph != null)
                    {
                        paragraph.ApplyDefaultStyleIfNoneSet(defaultStyle);
                        paragraphs.Add(paragraph);
                        paragraph = null;
                    }

                    paraNode.ApplyDefaultStyleIfNoneSet(defaultStyle);
                    paragraphs.Add(paraNode);
                    continue;
                }

                if (node is Run runNode)
                {
                    //If node is run  
                    paragraph = paragraph ?? new Paragraph(document);
                    runNode.ApplyDefaultStyleIfNoneSet(defaultCharStyle);
                    paragraph.AppendChild(runNode);
                }
            }

            // Runs after the last paragraph node would otherwise be lost.
            if (paragraph != null)
            {
                //Apply default style
                paragraph.ApplyDefaultStyleIfNoneSet(defaultStyle);
                paragraphs.Add(paragraph);
            }

            return paragraphs;
        }
    }
}
