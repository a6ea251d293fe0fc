/*
 * Extension helpers for Aspose.Words documents used by the Word exporter. They pick fallback
 * paragraph and character styles and apply them only where a node lacks a meaningful style. They
 * also put nodes at the start of the first section's body, creating a missing section or body
 * first. Placeholder lookup and Replace work as a pair: find the paragraph whose text is exactly
 * the placeholder, then put a generated node in its place.
 */
using Aspose.Words;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word;
using Fenleno.ExtensionKit.Common.DataExport;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word
{
    public static class IDataNodeExtensions
    {
        /// <summary>
        /// A paragraph styled Normal counts as unstyled, so the default replaces the built-in
        /// Normal style but never a custom one; any null argument leaves the paragraph unchanged.
        /// </summary>
        public static void ApplyDefaultStyleIfNoneSet(this Paragraph paragraph, Style defaultParagraphStyle)
        {
            if (defaultParagraphStyle != null && 
                paragraph != null && 
                paragraph.ParagraphFormat != null &&
                (paragraph.ParagraphFormat.Style == null || paragraph.ParagraphFormat.StyleIdentifier == StyleIdentifier.Normal))
                paragraph.ParagraphFormat.Style = defaultParagraphStyle;
        }

        /// <summary>
        /// Runs are restyled only when their font has no style at all; unlike paragraphs, there is
        /// no exception for Normal.
        /// </summary>
        public static void ApplyDefaultStyleIfNoneSet(this Run run, Style defaultRunStyle)
        {
            if (defaultRunStyle != null && 
                run != null && 
                run.Font != null &&
                run.Font.Style == null)
                run.Font.Style = defaultRunStyle;
        }

        public static Style GetDefaultCharStyle(this Document document, Style docCharStyle)
        {
            // The passed style is returned only when it is a character style; a paragraph style or
            // null gives null.
            if (docCharStyle is Style style && style.Type == StyleType.Character)
                return docCharStyle;
            else
                return null;
        }

        public static Style GetDefaultParagraphStyle(this Document document, Style docParStyle, WordExportSettings settings)
        {
            // Resolution order: a document style whose name matches the configured paragraph
            // style, then the passed style, then null. A name match that is not a paragraph style
            // falls through to the passed style.
            Style defaultParStyle = document != null && document.Styles != null ? 
                document.Styles.FirstOrDefault(s => s?.Name == settings?.TextFormatSettings?.ParagraphStyle) 
                : null;
            if (defaultParStyle != null && defaultParStyle.Type == StyleType.Paragraph)
                return defaultParStyle;
            else if (docParStyle != null && docParStyle.Type == StyleType.Paragraph)
                return docParStyle;
            else
                return null;
        }

        public static void AddToBeginning<T>(this T[] nodes) where T : Node, IDataNode
        {
            // The target document comes from the first element, so a null or empty array, or a
            // first element without a document, makes the call do nothing.
            var doc = ((nodes?.FirstOrDefault() is IDataNode dataNode) ? dataNode.GetDocument() : null);
            IDataNodeExtensions.AddToBeginning(doc, nodes);
        }

        public static void AddToBeginning<T>(this Document document, params T[] nodes) where T : Node
        {
            if (document == null)
                return;

            if (document.FirstSection == null)
                document.AppendChild(new Section(document));
            if (document.FirstSection?.Body == null)
                document.FirstSection?.AppendChild(new Body(document));

            // Nodes are prepended in reverse so they keep the given order. For A, B, C the body
            // gets C, then B before it, then A before that, giving A, B, C at the top. A null
            // array becomes empty.
            IEnumerable<T> enumerable = (nodes != null ? ((IEnumerable<T>)nodes).Reverse() : null) ?? new T[0];
            foreach (var node in enumerable)
            {
                if (document.FirstSection == null)
                    continue;
                Body body = document.FirstSection.Body;
                if (body == null)
                    continue;
                body.PrependChild(node);
            }
        }

        public static void AddToBeginningAdvanced<T>(this Document document, params T[] nodes) where T : Node
        {
            if (document == null)
                return;

            if (document.FirstSection == null)
                document.AppendChild(new Section(document));
            if (document.FirstSection?.Body == null)
                document.FirstSection?.AppendChild(new Body(document));

            IEnumerable<T> enumerable = (nodes != null ? ((IEnumerable<T>)nodes).Reverse() : null) ?? new T[0];
            foreach (var node in enumerable)
            {
                if (document.FirstSection == null)
                    continue;
                Body body = document.FirstSection.Body;
                if (body == null)
                    continue;
                // Deep clones are prepended rather than the passed nodes, so the caller's nodes
                // are not themselves inserted and the same array can be reused.
                body.PrependChild(node.Clone(true));
            }
        }

        public static void Replace<T>(this Paragraph oldNode, T newNode) where T : Node, IDataNode
        {
            if (oldNode?.ParentNode == null)
                return;

            // The new node goes after the old node's previous sibling, which is the old node's
            // slot. When the old paragraph comes first, the null reference makes Aspose insert at
            // the start of the parent. The old node is removed only afterwards, so the sibling
            // reference is still valid during the insert.
            oldNode.ParentNode.InsertAfter(newNode, oldNode.PreviousSibling);
            oldNode.Remove();
        }

        public static Paragraph GetParagraphNode(this Document document, string placeholderParagraph)
        {
            if (document == null || string.IsNullOrWhiteSpace(placeholderParagraph))
                return null;

            // Sections are first filtered by a substring match on their whole text. The exact
            // paragraph match is done in GetParagraphFromSection, and the first hit across
            // sections wins.
            var sections = document.Sections?.Where(s => s?.Range?.Text != null && s.Range.Text.Contains(placeholderParagraph)).Where(s => s is Section).Cast<Section>().ToList();
            if (sections == null || !sections.Any())
                return null;

            foreach (var section in sections)
            {
                Paragraph paragraph = GetParagraphFromSection(section, placeholderParagraph);
                if (paragraph != null)
                    return paragraph;
            }

            return null;
        }

        private static Paragraph GetParagraphFromSection(Section section, string contents)
        {
            if (section == null || contents == null)
                return null;

            if (string.IsNullOrWhiteSpace(section.Range?.Text))
                return null;

            var paragraphs = section.Body?.Paragraphs?.Cast<Paragraph>() ?? new Paragraph[0];

            foreach (var paragraph in paragraphs)
            {
                // GetText includes the trailing paragraph mark, so trimming is needed before an
                // exact comparison. Surrounding whitespace is ignored, but any other text in the
                // paragraph prevents a match.
                string text = paragraph?.GetText()?.Trim() ?? string.Empty;
                if (text == contents)
                    return paragraph;
            }

            return null;
        }

        public static Style GetColumnStyle(this Document document, DataTableForExport data, DataColumn column)
        {
            StyleCollection styles = document?.Styles;

            if (styles == null || column == null || string.IsNullOrWhiteSpace(column?.ColumnName))
                return null;

            if (data?.ColumnSettings == null || !data.ColumnSettings.ContainsKey(column.ColumnName))
                return null;

            ColumnSettings settings = data.ColumnSettings[column.ColumnName];
            // A column with settings but no style name yields an empty name, which is passed to
            // the style indexer like any other name.
            string styleName = settings?.Style ?? string.Empty;

            return document.Styles[styleName];
        }
    }
}
