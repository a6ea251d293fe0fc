/*
 * Updates styles in a target document from a template, according to the configured category, and
 * returns the target as DOCX in one rewound MemoryStream. Paragraphs and Headings both use
 * UpdateParagraphStyles and differ only in whether styles named with a Heading prefix are
 * included. Tables uses UpdateTableStyles, and All hands everything to CopyStylesFromTemplate.
 * Both update methods walk the template's styles and match target styles by name: a missing one is
 * added by name and type, and a matching one gets selected font and paragraph properties copied
 * across.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words;
using NLog;
using Fenleno.WordIntegration.Core;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;
using Fenleno.WordIntegration.Core.WordWriter;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.WordIntegration.Word
{
    public class UpdateStyles2WordWriter : IWordWriter<UpdateStylesConfig, Stream>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<Stream> WriteData(UpdateStylesConfig config)
        {
            try
            {
                var templateDoc = new Document(config.TemplateFile);
                var targetDoc = new Document(config.TargetFile);

                // A StyleType value without a case skips the switch, so the target is saved and
                // returned with no style changes.
                switch (config.StyleType)
                {
                    case UpdateStyleType.Paragraphs:
                        UpdateParagraphStyles(templateDoc, targetDoc);
                        break;
                    case UpdateStyleType.Tables:
                        UpdateTableStyles(templateDoc, targetDoc);
                        break;
                    case UpdateStyleType.Headings:
                        // Headings mode updates every paragraph style including headings, not
                        // headings alone.
                        UpdateParagraphStyles(templateDoc, targetDoc, includeHeadings: true);
                        break;
                    case UpdateStyleType.All:
                        targetDoc.CopyStylesFromTemplate(templateDoc);
                        break;
                }

                var stream = new MemoryStream();
                targetDoc.Save(stream, SaveFormat.Docx);
                stream.Seek(0, SeekOrigin.Begin);

                return new[] { stream };
            }
            catch (Exception exception)
            {
                // Per-style copy failures are logged inside the update methods; anything else,
                // including a failing style Add, ends here with an empty sequence.
                Logger.Error(exception, "Error updating [{StyleType}] style(s) on target document.", config.StyleType);

                return Enumerable.Empty<Stream>();
            }
        }

        /// <summary>
        /// Every template style of paragraph type is visited in collection order; the target
        /// collection is changed in place.
        /// </summary>
        private void UpdateParagraphStyles(Document templateDoc, Document targetDoc, bool includeHeadings = false)
        {
            var templateStyles = templateDoc.Styles;
            var targetStyles = targetDoc.Styles;

            foreach (Style sourceStyle in templateStyles)
            {
                // Only paragraph-type styles are considered. Among them, names starting with
                // "Heading" in any letter case, such as "heading 1" or "HEADINGS", are skipped
                // unless includeHeadings is set.
                if (sourceStyle.Type == StyleType.Paragraph)
                {
                    // Should updating headings be ignored ?
                    if (sourceStyle.Name.StartsWith("Heading", StringComparison.OrdinalIgnoreCase) && !includeHeadings)
                        continue;

                    // The lookup is by name; null means the target has no style of that name.
                    var targetStyle = targetStyles[sourceStyle.Name];

                    // A missing style, or a same-named style of another type, is handled by Add
                    // with the template's name and type only; none of the template's formatting is
                    // copied to it. Add sits outside the try below, so an exception from it is not
                    // caught per style but ends the whole run.
                    if (targetStyle == null || targetStyle.Type != StyleType.Paragraph)
                    {
                        // Ajoute tout simplement le style manquant
                        targetStyles.Add(sourceStyle.Type, sourceStyle.Name);
                        continue;
                    }

                    // Properties are copied one after another. If a setter throws, the rest are
                    // skipped for this style, the ones already set stay, a warning is logged and
                    // the loop moves to the next style.
                    try
                    {
                        // Copie propriétés de base
                        targetStyle.Font.Name = sourceStyle.Font.Name;
                        // Font size, bold, italic and colour follow the name, so the target takes
                        // the template's values even where it had its own.
                        targetStyle.Font.Size = sourceStyle.Font.Size;
                        targetStyle.Font.Bold = sourceStyle.Font.Bold;
                        targetStyle.Font.Italic = sourceStyle.Font.Italic;
                        targetStyle.Font.Color = sourceStyle.Font.Color;

                        // Paragraph formatting
                        targetStyle.ParagraphFormat.Alignment = sourceStyle.ParagraphFormat.Alignment;
                        // Left and right indents are copied only for paragraph styles; the table
                        // style pass leaves them out.
                        targetStyle.ParagraphFormat.LeftIndent = sourceStyle.ParagraphFormat.LeftIndent;
                        targetStyle.ParagraphFormat.RightIndent = sourceStyle.ParagraphFormat.RightIndent;
                        targetStyle.ParagraphFormat.SpaceAfter = sourceStyle.ParagraphFormat.SpaceAfter;
                        targetStyle.ParagraphFormat.SpaceBefore = sourceStyle.ParagraphFormat.SpaceBefore;
                        targetStyle.ParagraphFormat.LineSpacing = sourceStyle.ParagraphFormat.LineSpacing;
                        targetStyle.ParagraphFormat.LineSpacingRule = sourceStyle.ParagraphFormat.LineSpacingRule;
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn(exception, "Could not update paragraph style [{StyleName}].", sourceStyle.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Same walk and name matching as for paragraph styles, but over table-type styles and with
        /// no name filter.
        /// </summary>
        private void UpdateTableStyles(Document templateDoc, Document targetDoc)
        {
            var templateStyles = templateDoc.Styles;
            var targetStyles = targetDoc.Styles;

            foreach (Style sourceStyle in templateStyles)
            {
                if (sourceStyle.Type == StyleType.Table)
                {
                    var targetStyle = targetStyles[sourceStyle.Name];
                    // As with paragraph styles, a missing or differently typed target style gets a
                    // bare Add outside the try, and an exception from that Add ends the run.
                    if (targetStyle == null || targetStyle.Type != StyleType.Table)
                    {
                        targetStyles.Add(sourceStyle.Type, sourceStyle.Name);
                        continue;
                    }

                    try
                    {
                        targetStyle.Font.Name = sourceStyle.Font.Name;
                        targetStyle.Font.Size = sourceStyle.Font.Size;
                        targetStyle.Font.Bold = sourceStyle.Font.Bold;
                        targetStyle.Font.Italic = sourceStyle.Font.Italic;
                        targetStyle.Font.Color = sourceStyle.Font.Color;

                        // Paragraph formatting
                        targetStyle.ParagraphFormat.Alignment = sourceStyle.ParagraphFormat.Alignment;
                        // Alignment, spacing and line spacing are copied for table styles too, but
                        // indents are not.
                        targetStyle.ParagraphFormat.SpaceAfter = sourceStyle.ParagraphFormat.SpaceAfter;
                        targetStyle.ParagraphFormat.SpaceBefore = sourceStyle.ParagraphFormat.SpaceBefore;
                        targetStyle.ParagraphFormat.LineSpacing = sourceStyle.ParagraphFormat.LineSpacing;
                        targetStyle.ParagraphFormat.LineSpacingRule = sourceStyle.ParagraphFormat.LineSpacingRule;

                        // Borders, shading and padding are copied only when both styles are
                        // TableStyle instances; otherwise only the font and paragraph settings
                        // above change.
                        if (sourceStyle is Aspose.Words.TableStyle sourceTableStyle
                            && targetStyle is Aspose.Words.TableStyle targetTableStyle)
                        {
                            // Bordures
                            targetTableStyle.Borders.LineStyle = sourceTableStyle.Borders.LineStyle;
                            // Line style and colour are set on the border collection as a whole
                            // rather than on each border.
                            targetTableStyle.Borders.Color = sourceTableStyle.Borders.Color;

                            // Shading
                            targetTableStyle.Shading.BackgroundPatternColor = sourceTableStyle.Shading.BackgroundPatternColor;

                            // Padding (en points)
                            targetTableStyle.LeftPadding = sourceTableStyle.LeftPadding;
                            // The four paddings are copied independently, so each side takes the
                            // template's value.
                            targetTableStyle.RightPadding = sourceTableStyle.RightPadding;
                            targetTableStyle.TopPadding = sourceTableStyle.TopPadding;
                            targetTableStyle.BottomPadding = sourceTableStyle.BottomPadding;
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn(exception, "Could not update table style [{StyleName}].", sourceStyle.Name);
                    }
                }
            }
        }
    }
}
