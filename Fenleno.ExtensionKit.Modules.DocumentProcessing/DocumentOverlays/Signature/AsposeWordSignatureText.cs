/*
 * Places a text signature in a Word document, either by replacing a placeholder word with the text
 * or as a text box at an anchored spot on a page. In the placeholder path, DrawBorderCallback
 * gives the matched run a font border when a BorderConfig is present. In the page path, the anchor
 * decides the box's left edge, width, top and paragraph alignment through four switch helpers,
 * each of which throws on an unknown anchor. The font is fixed to Arial, and Size sets both the
 * font size and the box's starting height.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Replacing;
using Aspose.Words.Rendering;
using System;
using System.Drawing;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    public class AsposeWordSignatureText : AsposeWordSignature, ISignatureText
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        public float Size { get; set; }
        public BorderConfig Border { get; set; }

        private bool disposedValue;

        public AsposeWordSignatureText(string text, Color color, float size, string placeholder, BorderConfig border) : base(placeholder)
        {
            Text = text;
            Color = color;
            Size = size;
            Border = border;
        }

        public AsposeWordSignatureText(string text, Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter) : base(anchor, offsetX, offsetY, pageFilter)
        {
            Text = text;
            Border = border;
            Size = size;
            Color = color;
        }

        protected override void InsertAtPlaceholder(Document document)
        {
            var options = new FindReplaceOptions()
            {
                Direction = FindReplaceDirection.Backward,
                MatchCase = false,
                FindWholeWordsOnly = true,
                ReplacingCallback = new DrawBorderCallback(Border)
            };
            // Matching is case-insensitive, whole-word and backward; a null document or range
            // makes this a no-op rather than throwing.
            document?.Range?.Replace(Placeholder, Text, options);
        }

        protected override void InsertAtPageLocation(Document doc, PageInfo pageInfo, DocumentBuilder builder)
        {
            // The box starts Size points tall, but FitShapeToText below lets it grow to fit the
            // run.
            var textBox = builder.InsertShape(
                ShapeType.TextBox,
                RelativeHorizontalPosition.LeftMargin,
                GetTextBoxHorizontalPosition(),
                RelativeVerticalPosition.Page,
                GetTextBoxVerticalPosition(pageInfo),
                GetTextBoxWidth(pageInfo),
                Size,
                WrapType.None);

            // BorderOffset becomes the inner margin on all four sides, so the text keeps that gap
            // from the stroke; with no border the margins are 0 and the outline is switched off.
            var borderOffset = Border?.BorderOffset ?? 0;
            textBox.TextBox.FitShapeToText = true;
            textBox.TextBox.InternalMarginBottom = borderOffset;
            textBox.TextBox.InternalMarginTop = borderOffset;
            textBox.TextBox.InternalMarginLeft = borderOffset;
            textBox.TextBox.InternalMarginRight = borderOffset;
            // Left unfilled, so page content behind the box shows through.
            textBox.Filled = false;
            textBox.Stroke.On = Border != null;

            var paragraph = new Paragraph(doc);
            paragraph.ParagraphFormat.Alignment = GetTextBoxAlignment();

            var run = new Run(doc, Text);
            run.Font.Size = Size;
            run.Font.Name = "Arial";
            run.Font.Color = Color;
            paragraph.AppendChild(run);

            // Any child nodes created with the shape are removed so the box holds only this one
            // paragraph.
            textBox.ChildNodes.Clear();
            textBox.AppendChild(paragraph);
        }

        /// <summary>
        /// Side anchors subtract OffsetX from the page width, so a width of 595 and an OffsetX of
        /// 40 give 555. Center anchors take the full width and rely on centred paragraph alignment.
        /// </summary>
        private float GetTextBoxWidth(PageInfo pi)
        {
            switch (Anchor)
            {
                case Anchor.TopLeft:
                case Anchor.TopRight:
                case Anchor.BottomLeft:
                case Anchor.BottomRight:
                    return pi.WidthInPoints - OffsetX;
                case Anchor.TopCenter:
                case Anchor.BottomCenter:
                    return pi.WidthInPoints;
                default:
                    throw new InvalidOperationException("Unrecognized anchor.");
            }
        }

        /// <summary>
        /// Only left anchors shift the box right by OffsetX; right and center anchors start it at 0
        /// from the left margin and place the text through alignment instead.
        /// </summary>
        private float GetTextBoxHorizontalPosition()
        {
            switch (Anchor)
            {
                case Anchor.TopLeft:
                case Anchor.BottomLeft:
                    return OffsetX;
                case Anchor.TopCenter:
                case Anchor.TopRight:
                case Anchor.BottomCenter:
                case Anchor.BottomRight:
                    return 0;
                default:
                    throw new InvalidOperationException("Unrecognized anchor.");
            }
        }

        /// <summary>
        /// Y is measured down from the page top. For bottom anchors the size is subtracted so the
        /// box sits offsetY above the bottom edge. Example: page height 842, offsetY 30, size 12
        /// gives 800.
        /// </summary>
        private float GetTextBoxVerticalPosition(PageInfo pi)
        {
            switch (Anchor)
            {
                case Anchor.TopLeft:
                case Anchor.TopCenter:
                case Anchor.TopRight:
                    return OffsetY;
                case Anchor.BottomLeft:
                case Anchor.BottomCenter:
                case Anchor.BottomRight:
                    return pi.HeightInPoints - OffsetY - Size;
                default:
                    throw new InvalidOperationException("Unrecognized anchor.");
            }
        }

        /// <summary>
        /// Alignment does the horizontal placement inside the wide box: right anchors push the text
        /// to the box's right edge, which for a width of 555 lies 555 points from the left margin.
        /// </summary>
        private ParagraphAlignment GetTextBoxAlignment()
        {
            switch (Anchor)
            {
                case Anchor.TopLeft:
                case Anchor.BottomLeft:
                    return ParagraphAlignment.Left;
                case Anchor.TopCenter:
                case Anchor.BottomCenter:
                    return ParagraphAlignment.Center;
                case Anchor.TopRight:
                case Anchor.BottomRight:
                    return ParagraphAlignment.Right;
                default:
                    throw new InvalidOperationException("Unrecognized anchor.");
            }
        }

        /// <summary>
        /// No resources are held, so this only records that Dispose ran.
        /// </summary>
        protected sealed override void Dispose(bool safeToDispose)
        {
            if (!disposedValue)
            {
                if (safeToDispose)
                {
                    disposedValue = true;
                }

                disposedValue = true;
            }
        }
    }

    /// <summary>
    /// Replacing callback that outlines the matched run with a one-point font border in the
    /// configured colour, spaced BorderOffset from the text.
    /// </summary>
    public class DrawBorderCallback : IReplacingCallback
    {
        private BorderConfig _border { get; set; }

        public DrawBorderCallback(BorderConfig border)
        {
            _border = border;
        }

        ReplaceAction IReplacingCallback.Replacing(ReplacingArgs args)
        {
            if (_border != null)
            {
                var run = (Run)args.MatchNode;
                run.Font.Border.Color = _border.ColorRGBA;
                run.Font.Border.LineWidth = 1.0;
                run.Font.Border.DistanceFromText = _border.BorderOffset;
            }

            // Replace is returned with or without a border, so the placeholder text is always
            // swapped for Text.
            return ReplaceAction.Replace;
        }
    }
}
