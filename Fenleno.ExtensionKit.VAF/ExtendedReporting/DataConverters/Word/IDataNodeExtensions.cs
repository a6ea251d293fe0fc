/*
 * Extension helpers for placing exported data nodes into an Aspose.Words document. They choose and
 * apply default paragraph and run styles, resolve the per-column style from the export's column
 * settings, and prepend nodes to the first section's body. They also locate a placeholder
 * paragraph by its exact text and swap it for a new node. GetParagraphNode and Replace form a
 * find-then-substitute pair: the paragraph the first returns is the oldNode the second removes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mime;
using Aspose.Words;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Word;
using Font = Aspose.Words.Font;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Word
{
    public static class IDataNodeExtensions
    {
        /// <summary>
        /// Assigns the default only when the paragraph has no style or still uses Normal, so
        /// paragraphs with any other explicit style keep it.
        /// </summary>
        public static void ApplyDefaultStyleIfNoneSet(this Paragraph paragraph, Style defaultParagraphStyle)
        {
            if (defaultParagraphStyle is not null && paragraph?.ParagraphFormat is not null)
            {
                if (paragraph.ParagraphFormat?.Style is null || paragraph.ParagraphFormat.StyleIdentifier == StyleIdentifier.Normal)
                {
                    paragraph.ParagraphFormat.Style = defaultParagraphStyle;
                }
            }
        }

        /// <summary>
        /// Unlike the paragraph variant, a run gets the default only when its font has no style at
        /// all.
        /// </summary>
        public static void ApplyDefaultStyleIfNoneSet(this Run run, Style defaultRunStyle)
        {

            if (defaultRunStyle is not null && run?.Font is not null)
            {
                if (run.Font?.Style is null)
                {
                    run.Font.Style = defaultRunStyle;
                }
            }
        }

        /// <summary>
        /// The document argument is not consulted. The given style passes through only if it is a
        /// character style; otherwise the result is null.
        /// </summary>
        public static Style GetDefaultCharStyle(this Document document, Style docCharStyle)
        {
            if (docCharStyle?.Type == StyleType.Character) return docCharStyle;

            return null;
        }

        /// <summary>
        /// A paragraph style named in settings.TextFormatSettings.ParagraphStyle wins. A style of
        /// that name that is not a paragraph style is ignored, and docParStyle is used instead,
        /// again only if it is a paragraph style.
        /// </summary>
        public static Style GetDefaultParagraphStyle(this Document document, Style docParStyle, WordExportSettings settings)
        {
            if (document is not null)
            {
                var documentStyle = document.Styles?.FirstOrDefault(s => s?.Name == settings?.TextFormatSettings?.ParagraphStyle);
                if (documentStyle is not null && documentStyle.Type == StyleType.Paragraph)
                {
                    return documentStyle;
                }
            }

            if (docParStyle?.Type == StyleType.Paragraph) return docParStyle;

            return null;
        }

        public static void AddToBeginning<T>(params T[] nodes) where T : Node, IDataNode
        {
            // Takes the target document from the first node, so with no nodes the document is null
            // and the call does nothing.
            AddToBeginning(nodes?.FirstOrDefault()?.GetDocument(), nodes);
        }

        /// <summary>
        /// Creates a first section and body if they are missing, then prepends the nodes in reverse
        /// so they keep their given order. For A, B, C the method prepends C, then B, then A,
        /// giving A, B, C ahead of the existing content.
        /// </summary>
        public static void AddToBeginning<T>(this Document document, params T[] nodes) where T : Node
        {
            if (document is null)
            {
                return;
            }
            
            var firstSection = document.FirstSection;
            if (firstSection is null)
            {
                document.AppendChild(new Section(document));
            }

            if (document.FirstSection?.Body is null && document.FirstSection is not null)
            {
                document.FirstSection.AppendChild(new Body(document));
            }

            foreach (var node in nodes?.Reverse() ?? new T[0])
            {
                firstSection = document.FirstSection;
                if (firstSection is null)
                {
                    continue;
                }

                var body = firstSection.Body;
                if (body is null)
                {
                    continue;
                }

                body.PrependChild(node);
            }
        }

        /// <summary>
        /// Puts newNode where oldNode stood by inserting it after oldNode's previous sibling, then
        /// detaches oldNode. For a first child that sibling is null, which inserts at the parent's
        /// start. If oldNode has no parent, nothing changes.
        /// </summary>
        public static void Replace<T>(Paragraph oldNode, T newNode) where T : Node, IDataNode
        {
            if (oldNode?.ParentNode == null)
            {
                return;
            }

            oldNode.ParentNode.InsertAfter(newNode, oldNode.PreviousSibling);
            oldNode.Remove();
        }

        public static Paragraph GetParagraphNode(this Document document, string placeholderParagraph)
        {
            if (document is null || string.IsNullOrWhiteSpace(placeholderParagraph))
            {
                return null;
            }

            // Sections are kept when their text merely contains the placeholder. A section where
            // the placeholder sits inside a longer paragraph yields no exact match, and the loop
            // moves on to the next section.
            var sectionList = document.Sections?.Cast<Node>()
                .Where(s => s?.Range?.Text is not null && s.Range.Text.Contains(placeholderParagraph))
                .Where(s => s is Section).Cast<Section>().ToList();
            if (sectionList is null || !sectionList.Any())
            {
                return null;
            }

            foreach (var section in sectionList)
            {
                var paragraph = GetParagraphFromSection(section, placeholderParagraph);
                if (paragraph is not null)
                {
                    return paragraph;
                }
            }

            return null;
        }

        private static Paragraph GetParagraphFromSection(Section section, string contents)
        {
            if (section is null || contents is null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(section.Range?.Text))
            {
                return null;
            }

            var paragraphs = section.Body?.Paragraphs?.Cast<Paragraph>();
            if (paragraphs is null)
            {
                paragraphs = new Paragraph[0];
            }

            foreach (var paragraph in paragraphs)
            {
                // Trimming drops surrounding whitespace and the trailing paragraph break, so a
                // paragraph matches only when it holds the placeholder text and nothing else.
                var text = paragraph?.GetText()?.Trim();
                if (text is null)
                {
                    text = string.Empty;
                }

                if (text == contents)
                {
                    return paragraph;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null unless data.ColumnSettings has an entry for the column name. The entry's
        /// Style name, with null treated as an empty name, is then looked up in the document's
        /// style collection.
        /// </summary>
        public static Style GetColumnStyle(this Document document, DataTableForExport data, DataColumn column)
        {
            var styles = document?.Styles;
            if (styles is null || column is null || string.IsNullOrWhiteSpace(column?.ColumnName))
            {
                return null;
            }

            if (data?.ColumnSettings is null || !data.ColumnSettings.ContainsKey(column.ColumnName))
            {
                return null;
            }

            var columnSetting = data.ColumnSettings[column.ColumnName];
            var styleName = columnSetting?.Style;
            if (styleName is null)
            {
                styleName = string.Empty;
            }

            return document.Styles[styleName];
        }
    }
}
