// The Word document helpers that WordReader, MFiles2WordWriter and the Fenleno.WordIntegration.Word writers call.
// They work on the Aspose.Words document model (stub on
// DocumentFormat.OpenXml). Kept in namespace Fenleno.WordIntegration.Core, which every caller imports.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;
using Fenleno.WordIntegration.Core.WordWriter;
using NLog;

namespace Fenleno.WordIntegration.Core
{
    /// <summary>
    /// Static helpers over the Aspose.Words model. They load documents from streams, find tables,
    /// text boxes and bookmarks by wildcard, pull table ranges into WordData, write values at a
    /// builder position, and move headers, styles and bookmark content between documents.
    /// </summary>
    public static class WordDocumentExtensions
    {
        /// <summary>
        /// Failures in TryLoad, TryExtractData, TryWriteData and ReplaceMatchingBookmarksContent
        /// are logged here as warnings and not rethrown. Callers see null or false instead.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>True when the name matches one of the wildcards (* and ?, case-insensitive).</summary>
        public static bool MatchesAnyWildcard(this string name, IEnumerable<string> wildcards)
        {
            // A null name or a null wildcard list gives false. Null entries inside the list are
            // skipped.
            if (name == null || wildcards == null) return false;
            // Each wildcard is regex-escaped first, then only the escaped \* and \? become .* and
            // ., so any other regex character stays literal. The anchors force a whole-name match:
            // "Tab*" matches "table1" but not "MyTable".
            return wildcards.Where(w => w != null).Any(w =>
                Regex.IsMatch(name, "^" + Regex.Escape(w).Replace("\\*", ".*").Replace("\\?", ".") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline));
        }

        /// <summary>Removes Word's control characters (cell/page marks) and turns paragraph and line breaks into new lines.</summary>
        public static string Sanitize(this string text)
        {
            if (text == null) return null;
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                // Paragraph and line breaks become '\n'. Tabs and existing '\n' are kept. Every
                // other control character, such as cell marks, is dropped.
                if (c == ControlChar.ParagraphBreakChar || c == ControlChar.LineBreakChar) sb.Append('\n');
                else if (c == '\t' || c == '\n' || !char.IsControl(c)) sb.Append(c);
            }
            // Trailing new lines are cut, so a cell whose text ends in a paragraph break plus cell
            // mark yields its text with no trailing '\n'.
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// Returns null for a null stream and for content that cannot be loaded. It never throws.
        /// </summary>
        private static Document TryLoad(Stream stream)
        {
            try
            {
                if (stream == null) return null;
                // A seekable stream is rewound, so a stream already read by an earlier TryGet...
                // call loads again from the start. A non-seekable stream is read from wherever it
                // is.
                if (stream.CanSeek) stream.Position = 0;
                return new Document(stream);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Cannot open Word document");
                return null;
            }
        }

        /// <summary>
        /// Each stream overload builds a new Document, so nodes from two calls on the same stream
        /// belong to different documents. The result is null when loading fails.
        /// </summary>
        public static IEnumerable<Table> TryGetDocumentTables(this Stream stream, IEnumerable<string> tableTitleWildcards)
            => TryLoad(stream)?.TryGetDocumentTables(tableTitleWildcards);

        /// <summary>Tables whose title (alternative text title) matches one of the wildcards, in document order.</summary>
        public static IEnumerable<Table> TryGetDocumentTables(this Document document, IEnumerable<string> tableTitleWildcards)
            => document?.GetChildNodes(NodeType.Table, true).Cast<Table>()
                .Where(t => (t.Title ?? string.Empty).MatchesAnyWildcard(tableTitleWildcards)).ToList();

        public static IEnumerable<Shape> TryGetDocumentTextboxes(this Stream stream, IEnumerable<string> textboxNameWildcards)
            => TryLoad(stream)?.TryGetDocumentTextboxes(textboxNameWildcards);

        /// <summary>Text boxes whose alternative text (or name) matches one of the wildcards.</summary>
        public static IEnumerable<Shape> TryGetDocumentTextboxes(this Document document, IEnumerable<string> textboxNameWildcards)
            => document?.GetChildNodes(NodeType.Shape, true).Cast<Shape>()
                .Where(s => s.ShapeType == ShapeType.TextBox || s.FirstParagraph != null)
                .Where(s => (s.AlternativeText ?? string.Empty).MatchesAnyWildcard(textboxNameWildcards)
                            || (s.Name ?? string.Empty).MatchesAnyWildcard(textboxNameWildcards)).ToList();

        public static IEnumerable<Bookmark> TryGetDocumentBookmarks(this Stream stream, IEnumerable<string> bookmarkNameWildcards)
            => TryLoad(stream)?.TryGetDocumentBookmarks(bookmarkNameWildcards);

        /// <summary>
        /// A null document gives null, not an empty list.
        /// </summary>
        public static IEnumerable<Bookmark> TryGetDocumentBookmarks(this Document document, IEnumerable<string> bookmarkNameWildcards)
            => document?.Range.Bookmarks.Where(b => b.Name.MatchesAnyWildcard(bookmarkNameWildcards)).ToList();

        /// <summary>
        /// Cell at the 0-based row and column index (MFiles2WordWriterConfiguration stores them 0-based) of the first
        /// table whose title matches; null when missing.
        /// </summary>
        public static Cell TryGetDocumentTableCell(this Document document, IEnumerable<string> tableTitleWildcards, int row, int column)
        {
            // Only the first matching table, in document order, is looked at.
            var table = document?.TryGetDocumentTables(tableTitleWildcards)?.FirstOrDefault();
            // A negative or too-large row index gives null, and the column check then gives null
            // too. For example, row 2 on a two-row table returns null.
            var r = row >= 0 && row < (table?.Rows.Count ?? 0) ? table.Rows[row] : null;
            return column >= 0 && column < (r?.Cells.Count ?? 0) ? r.Cells[column] : null;
        }

        /// <summary>
        /// Rows can have different cell counts, so this is the width of the widest row. It is 0 for
        /// a table with no rows and null for a null table.
        /// </summary>
        public static int? GetMaxColumns(this Table table)
            => table?.Rows.ToArray().Select(r => r.Cells.Count).DefaultIfEmpty(0).Max();

        /// <summary>
        /// Copies the 1-based range into a WordData grid. With columnNamesInFirstRow the first row of the range gives
        /// the headers and the data starts on the next row. Cells missing from short rows are null.
        /// </summary>
        public static WordData TryExtractData(this Table table, int startRow, int startColumn, int endRow, int endColumn,
            bool columnNamesInFirstRow, bool isVertical, int increment)
        {
            // Any failure, including a null table, is logged and turned into null.
            try
            {
                var rows = table.Rows.ToArray();
                // Only endRow is clamped to the table's rows. A column past a row's cell count is
                // not clamped; CellText returns null for it.
                endRow = Math.Min(endRow, rows.Length);
                // An inverted range returns null, including when clamping pulls endRow below
                // startRow.
                if (endRow < startRow || endColumn < startColumn) return null;
                // Converts the 1-based range indexes to 0-based ones for the row and cell
                // collections.
                string CellText(int r, int c) => c - 1 < rows[r - 1].Cells.Count ? rows[r - 1].Cells[c - 1].GetText().Sanitize()?.Trim() : null;

                // Example: range rows 2..5 with headers uses row 2 as headers and rows 3..5 as
                // data, which gives 3 grid rows.
                var firstDataRow = columnNamesInFirstRow ? startRow + 1 : startRow;
                // Max(0, ...) covers a header-only range. With startRow equal to endRow and
                // headers on, the row count is 0 instead of -1.
                var data = new WordData(table.Title ?? string.Empty, Math.Max(0, endRow - firstDataRow + 1),
                    endColumn - startColumn + 1, increment, isVertical);
                if (columnNamesInFirstRow)
                    for (var c = startColumn; c <= endColumn; c++)
                        data.AddHeaders(CellText(startRow, c), c - startColumn);
                // Grid positions are made 0-based by subtracting firstDataRow and startColumn,
                // whatever the range's position in the table.
                for (var r = firstDataRow; r <= endRow; r++)
                    for (var c = startColumn; c <= endColumn; c++)
                        data[r - firstDataRow, c - startColumn] = CellText(r, c);
                return data;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Cannot extract data from table {Table}", table?.Title);
                return null;
            }
        }

        /// <summary>Leaves the cell with one empty paragraph.</summary>
        public static void DeleteCellContent(this Cell cell)
        {
            // EnsureMinimum puts back one empty paragraph, because a cell with no paragraph is not
            // valid Word content.
            cell.RemoveAllChildren();
            cell.EnsureMinimum();
        }

        /// <summary>Leaves the text box with one empty paragraph.</summary>
        public static void DeleteShapeContent(this Shape shape)
        {
            shape.RemoveAllChildren();
            // The new paragraph is created for the shape's own document so that it can be
            // appended.
            shape.AppendChild(new Paragraph(shape.Document));
        }

        /// <summary>Removes every node between the bookmark's start and end; paragraphs wholly inside are removed too.</summary>
        public static void DeleteBookmarkContent(this Bookmark bookmark)
        {
            var start = bookmark.BookmarkStart;
            var end = bookmark.BookmarkEnd;
            // Flattens the whole document into document order so that positions between the two
            // markers can be compared by index.
            var all = ((CompositeNode)start.Document).GetChildNodes(NodeType.Any, true).ToArray();
            int startIndex = Array.IndexOf(all, start), endIndex = end == null ? -1 : Array.IndexOf(all, end);
            // If the end marker is missing or either marker is not found, nothing is removed.
            if (startIndex < 0 || endIndex < 0) return;
            // Only nodes strictly between the markers are taken. Start at index 10 and end at
            // index 14 gives indexes 11–13.
            var inside = new HashSet<Node>(all.Skip(startIndex + 1).Take(endIndex - startIndex - 1));
            foreach (var n in inside.ToList())
            {
                // A node whose parent is also inside goes away with that parent, so it is skipped
                // here.
                if (n.ParentNode != null && inside.Contains(n.ParentNode)) continue;
                // A block holding the end (or start) stays; only what lies wholly inside goes.
                if (n is CompositeNode cn && (cn.GetChildNodes(NodeType.BookmarkEnd, true).Contains(end))) continue;
                n.Remove();
            }
            // Paragraphs that the bookmark spanned are joined: the end moves behind the start.
            if (end.ParentNode != start.ParentNode)
            {
                var endPara = end.ParentNode;
                end.Remove();
                start.ParentNode.InsertAfter(end, start);
                // Everything that followed the end in its own paragraph is appended, in order, to
                // the start paragraph. An emptied end paragraph is then removed.
                foreach (var rest in endPara.ChildNodes.ToArray()) start.ParentNode.AppendChild(rest);
                if (!endPara.HasChildNodes) endPara.Remove();
            }
        }

        /// <summary>
        /// Writes the values at the builder's position in the given format; false when nothing could be written.
        /// </summary>
        public static bool TryWriteData(this DocumentBuilder builder, WordFormat format, IEnumerable<string> data)
        {
            try
            {
                // Null data is treated as an empty list.
                var values = data?.ToList() ?? new List<string>();
                switch (format)
                {
                    case WordFormat.SimpleWordDocument:
                        for (var i = 0; i < values.Count; i++)
                        {
                            // A paragraph is inserted only between values, so there is no trailing
                            // empty paragraph. A null value is written as empty text.
                            if (i > 0) builder.InsertParagraph();
                            builder.Write(values[i] ?? string.Empty);
                        }
                        return true;
                    case WordFormat.UnorderedList:
                    case WordFormat.NumberedList:
                        for (var i = 0; i < values.Count; i++)
                        {
                            if (i > 0) builder.InsertParagraph();
                            // Numbering and bullets are plain text prefixes, not Word list
                            // formatting. ["a","b"] as NumberedList gives "1. a" and "2. b".
                            builder.Write((format == WordFormat.NumberedList ? $"{i + 1}. " : "\u2022 ") + values[i]);
                        }
                        return true;
                    case WordFormat.HorizontalTable:
                    case WordFormat.VerticalTable:
                        // HorizontalTable puts every value in a cell of a single row.
                        // VerticalTable ends a row after each value, which gives one column.
                        builder.StartTable();
                        foreach (var v in values)
                        {
                            builder.InsertCell();
                            builder.Write(v ?? string.Empty);
                            if (format == WordFormat.VerticalTable) builder.EndRow();
                        }
                        if (format == WordFormat.HorizontalTable) builder.EndRow();
                        builder.EndTable();
                        return true;
                    // ExcelDashboard writes nothing and still reports success.
                    case WordFormat.ExcelDashboard:
                        return true;
                    default:
                        // Any other format value writes nothing and returns false.
                        return false;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Cannot write {Format} data", format);
                return false;
            }
        }

        /// <summary>
        /// Only these three types count as headers; every other HeaderFooterType is treated as a
        /// footer.
        /// </summary>
        private static bool IsHeader(HeaderFooterType t) => t == HeaderFooterType.HeaderPrimary || t == HeaderFooterType.HeaderFirst || t == HeaderFooterType.HeaderEven;

        /// <summary>
        /// Replaces the headers, footers or both of every section of the document with those of the template's first
        /// section (the template's section of the same index when it has one).
        /// </summary>
        public static void ReplaceHeaderFooter(this Document document, Document template, ReplaceHeaderFooterType type)
        {
            // Both selects every type. Header selects header types. Any other value selects the
            // non-headers: with Footer, (false == IsHeader(t)) is true only for footers.
            bool Wanted(HeaderFooterType t) => type == ReplaceHeaderFooterType.Both || (type == ReplaceHeaderFooterType.Header) == IsHeader(t);
            var templateSections = template.Sections.ToArray();
            var sections = document.Sections.ToArray();
            for (var i = 0; i < sections.Length; i++)
            {
                // Section i takes template section i; sections past the template's count take its
                // first section. A template with no sections stops the method at once.
                var source = i < templateSections.Length ? templateSections[i] : templateSections.FirstOrDefault();
                if (source == null) return;
                // Existing headers or footers of the chosen kind are removed first, so each type
                // appears only once in the section after the copies are appended.
                foreach (var hf in sections[i].HeadersFooters.ToArray().Where(h => Wanted(h.HeaderFooterType))) hf.Remove();
                foreach (var hf in source.HeadersFooters.ToArray().Where(h => Wanted(h.HeaderFooterType)))
                    sections[i].AppendChild(document.ImportNode(hf, true, ImportFormatMode.KeepSourceFormatting));
                // These flags are only ever switched on, so imported first-page or even-page
                // headers are shown. A flag already set on the document stays set.
                if (source.PageSetup.DifferentFirstPageHeaderFooter) sections[i].PageSetup.DifferentFirstPageHeaderFooter = true;
                if (source.PageSetup.OddAndEvenPagesHeaderFooter) sections[i].PageSetup.OddAndEvenPagesHeaderFooter = true;
            }
        }

        /// <summary>Every style of the template replaces the document's style of the same name, or is added.</summary>
        public static void CopyStylesFromTemplate(this Document document, Document template)
        {
            foreach (var style in template.Styles)
            {
                // A style found by name keeps its identity and only gets the properties listed in
                // CopyStyle. A style not found is added as a full copy.
                var existing = document.Styles[style.Name];
                if (existing != null)
                {
                    CopyStyle(style, existing);
                    continue;
                }
                document.Styles.AddCopy(style);
            }
        }

        /// <summary>
        /// Only these font and paragraph properties are carried over. Every other property of the
        /// target style stays as it was.
        /// </summary>
        private static void CopyStyle(Style from, Style to)
        {
            to.Font.Name = from.Font.Name; to.Font.Size = from.Font.Size; to.Font.Bold = from.Font.Bold;
            to.Font.Italic = from.Font.Italic; to.Font.Color = from.Font.Color;
            to.ParagraphFormat.Alignment = from.ParagraphFormat.Alignment;
            to.ParagraphFormat.SpaceBefore = from.ParagraphFormat.SpaceBefore; to.ParagraphFormat.SpaceAfter = from.ParagraphFormat.SpaceAfter;
            to.ParagraphFormat.LeftIndent = from.ParagraphFormat.LeftIndent; to.ParagraphFormat.RightIndent = from.ParagraphFormat.RightIndent;
            to.ParagraphFormat.LineSpacing = from.ParagraphFormat.LineSpacing; to.ParagraphFormat.LineSpacingRule = from.ParagraphFormat.LineSpacingRule;
        }

        /// <summary>The bookmark's content (the blocks it spans) as a document of its own.</summary>
        public static Document ExtractBookmarkToDocument(this Bookmark bookmark)
        {
            // The cast assumes the bookmark sits in a Document.
            var source = (Document)bookmark.BookmarkStart.Document;
            var result = new Document();
            var body = result.FirstSection.Body;
            // The new document's default paragraph is removed so that only copied blocks remain.
            // EnsureMinimum at the end puts one back if nothing was copied.
            body.RemoveAllChildren();
            // Both markers are mapped to their top-level blocks so that whole paragraphs or tables
            // are copied.
            var startBlock = BlockOf(bookmark.BookmarkStart);
            // When the end has no block, the range is the start block alone.
            var endBlock = BlockOf(bookmark.BookmarkEnd) ?? startBlock;
            var inRange = false;
            // Walks the start block's siblings from the start block through the end block. If the
            // end block is not among them, copying runs to the end of that story.
            foreach (var block in startBlock.ParentNode.ChildNodes.ToArray())
            {
                if (block == startBlock) inRange = true;
                if (!inRange) continue;
                var copy = result.ImportNode(block, true, ImportFormatMode.KeepSourceFormatting);
                // Inline content before the start (in the first block) and after the end (in the last) is not part of it.
                if (copy is CompositeNode composite)
                {
                    // The markers are looked up by name among the copy's leaf nodes, because the
                    // copy's nodes are not the source's nodes.
                    var leaves = composite.GetChildNodes(NodeType.Any, true).ToArray().Where(n => !n.IsComposite).ToList();
                    var s = leaves.FindIndex(n => n is BookmarkStart bs && bs.Name == bookmark.Name);
                    var e = leaves.FindIndex(n => n is BookmarkEnd be && be.Name == bookmark.Name);
                    // Example: a first paragraph "Intro [start]Body" keeps only "Body".
                    if (block == startBlock && s >= 0) leaves.Take(s).ToList().ForEach(n => n.Remove());
                    if (block == endBlock && e >= 0) leaves.Skip(e + 1).ToList().ForEach(n => n.Remove());
                }
                // Every bookmark marker in the copy is removed, including those of other
                // bookmarks, so the extracted document has no bookmarks of its own. The cast
                // assumes each block is composite.
                foreach (var marker in ((CompositeNode)copy).GetChildNodes(NodeType.BookmarkStart, true).ToArray()
                             .Concat(((CompositeNode)copy).GetChildNodes(NodeType.BookmarkEnd, true).ToArray()))
                    marker.Remove();
                body.AppendChild(copy);
                if (block == endBlock) break;
            }
            body.EnsureMinimum();
            return result;
        }

        /// <summary>
        /// Climbs parents until the node sits directly in a story (not a cell), so a marker inside
        /// a table cell maps to the whole table. Null gives null.
        /// </summary>
        private static Node BlockOf(Node node)
        {
            while (node?.ParentNode != null && !(node.ParentNode is Story && !(node.ParentNode is Cell))) node = node.ParentNode;
            return node;
        }

        /// <summary>
        /// Inserts the bookmark document into this document at the destination, wrapped in a bookmark named after the
        /// target (or the template bookmark).
        /// </summary>
        public static void InsertBookmarkContent(this Document document, Document bookmarkDocument, Document templateDocument,
            Bookmark templateBookmark, BookmarkContentDestination destination, string targetBookmark)
        {
            // An empty or null target falls back to the template bookmark's name.
            var name = string.IsNullOrEmpty(targetBookmark) ? templateBookmark.Name : targetBookmark;
            var builder = new DocumentBuilder(document);
            switch (destination)
            {
                case BookmarkContentDestination.ExistingBookmark:
                    // A missing bookmark throws. ReplaceMatchingBookmarksContent checks that the
                    // bookmark exists before calling.
                    var existing = document.Range.Bookmarks[name] ?? throw new ArgumentException($"Bookmark '{name}' not found in target document.");
                    // The old content is cleared first, so the new content replaces it rather than
                    // being added to it.
                    existing.DeleteBookmarkContent();
                    var blocks = bookmarkDocument.FirstSection?.Body?.ChildNodes.ToArray() ?? new Node[0];
                    // A single paragraph is imported node by node, each placed after the previous
                    // one. This keeps the order and leaves the end marker behind all of them.
                    if (blocks.Length == 1 && blocks[0] is Paragraph single)
                    {
                        // One paragraph goes inline, between the bookmark's start and end.
                        Node after = existing.BookmarkStart;
                        foreach (var inline in single.ChildNodes.ToArray())
                            after = after.ParentNode.InsertAfter(document.ImportNode(inline, true, ImportFormatMode.KeepSourceFormatting), after);
                        return;
                    }
                    // Arguments false, false move the builder to just before the bookmark's end,
                    // inside the bookmark, so multi-block content lands within it.
                    builder.MoveToBookmark(name, false, false);
                    builder.InsertDocument(bookmarkDocument, ImportFormatMode.KeepSourceFormatting);
                    return;
                case BookmarkContentDestination.DocumentStart:
                    // An empty paragraph is put at the front and the builder moved onto it, so the
                    // inserted content comes before the existing first block.
                    document.FirstSection.Body.PrependChild(new Paragraph(document));
                    builder.MoveToDocumentStart();
                    break;
                default:
                    // Any destination other than the two above appends after a new paragraph at
                    // the end of the document.
                    builder.MoveToDocumentEnd();
                    builder.InsertParagraph();
                    break;
            }
            // Only the DocumentStart and end-of-document paths reach this point; they wrap the
            // inserted content in a new bookmark named as above.
            builder.StartBookmark(name);
            builder.InsertDocument(bookmarkDocument, ImportFormatMode.KeepSourceFormatting);
            builder.EndBookmark(name);
        }

        /// <summary>
        /// Every bookmark the document shares (by name) with the template gets the template bookmark's content.
        /// </summary>
        public static void ReplaceMatchingBookmarksContent(this Document document, Document template, ErrorHandlingBehaviour errorHandlingBehaviour)
        {
            // ToList takes a snapshot of the template's bookmarks before the loop starts changing
            // the document.
            foreach (var bookmark in template.Range.Bookmarks.ToList())
            {
                // Template bookmarks with no same-named bookmark in the document are skipped.
                if (document.Range.Bookmarks[bookmark.Name] == null) continue;
                try
                {
                    document.InsertBookmarkContent(bookmark.ExtractBookmarkToDocument(), template, bookmark,
                        BookmarkContentDestination.ExistingBookmark, bookmark.Name);
                }
                catch (Exception e) when (errorHandlingBehaviour != ErrorHandlingBehaviour.Stop)
                {
                    Logger.Warn(e, "Cannot replace content of bookmark {Bookmark}", bookmark.Name);
                }
            }
        }

        /// <summary>
        /// Builds a table from the data (not yet placed in the document body). Rows are grouped under a full-width row
        /// naming the group when groupByColumn is set; enumerateRows adds a first column counting the rows.
        /// </summary>
        public static Table GenerateWordTable(this Document document, DataTable data, string groupByColumn, bool hideGroupByColumn,
            bool includeHeader, double leftIndent, bool enumerateRows, string enumerationColumn)
        {
            // The table is created for this document but not appended; the caller places it.
            var table = new Table(document);
            // The grouping column is dropped from the output only when hideGroupByColumn is set.
            // Grouping still reads it from the data row.
            var columns = data.Columns.Cast<DataColumn>()
                .Where(c => !(hideGroupByColumn && c.ColumnName == groupByColumn)).ToList();
            // Each row gets one cell per text, so rows can differ in width: a group row has a
            // single cell.
            Row AddRow(IEnumerable<string> cells)
            {
                var row = table.AppendChild(new Row(document));
                foreach (var text in cells)
                {
                    var cell = row.AppendChild(new Cell(document));
                    cell.AppendChild(new Paragraph(document)).AppendText(text ?? string.Empty);
                }
                return row;
            }
            if (includeHeader)
            {
                // With enumerateRows, the header starts with enumerationColumn. HeadingFormat
                // marks the row as a heading row that Word repeats on each page.
                var header = AddRow((enumerateRows ? new[] { enumerationColumn } : new string[0]).Concat(columns.Select(c => c.ColumnName)));
                header.RowFormat.HeadingFormat = true;
            }
            var rows = data.Rows.Cast<DataRow>();
            // Grouping happens only when the column name is set and exists. Groups are keyed by
            // Convert.ToString, in order of first appearance. Otherwise there is one group with a
            // null key, or none when there are no rows.
            var groups = !string.IsNullOrEmpty(groupByColumn) && data.Columns.Contains(groupByColumn)
                ? rows.GroupBy(r => Convert.ToString(r[groupByColumn])).ToList()
                : new List<IGrouping<string, DataRow>> { rows.GroupBy(r => (string)null).FirstOrDefault() }.Where(g => g != null).ToList();
            var number = 0;
            foreach (var group in groups)
            {
                // A null key, the ungrouped case, writes no group row.
                if (group.Key != null) AddRow(new[] { group.Key });
                foreach (var row in group)
                    AddRow((enumerateRows ? new[] { (++number).ToString() } : new string[0])
                        .Concat(columns.Select(c => Convert.ToString(row[c]))));
            }
            // A table left with no rows gets at least one row, so it is valid when placed.
            table.EnsureMinimum();
            return table;
        }
    }
}
