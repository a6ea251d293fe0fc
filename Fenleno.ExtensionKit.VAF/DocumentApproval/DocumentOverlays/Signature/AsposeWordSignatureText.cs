using System;
using System.Drawing;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Replacing;
using Aspose.Words.Rendering;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    /// <summary>
    /// Class representing text signature overlay used for AsposeWords.
    /// </summary>
    /// <seealso cref="AsposeWordSignature" />
    public class AsposeWordSignatureText : AsposeWordSignature, ISignatureText
    {
        private bool _disposed;

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>Text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets the color of the text.
        /// </summary>
        /// <value>Color of a text.</value>
        public Color Color { get; set; }

        /// <summary>
        /// Gets the size of the text.
        /// </summary>
        /// <value>Size of a text.</value>
        public float Size { get; set; }

        /// <summary>
        /// Gets the border.
        /// </summary>
        /// <value>Border.</value>
        public BorderConfig Border { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposeWordSignatureText" /> class for <see cref="SignaturePlacement.Placeholder"/> placement.
        /// </summary>
        /// <param name="text">Overlaid text.</param>
        /// <param name="placeholder">Placeholder.</param>
        public AsposeWordSignatureText(string text, string placeholder, BorderConfig border)
            : base(placeholder)
        {
            Text = text;
            Border = border;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsposeWordSignatureText" /> class for <see cref="SignaturePlacement.Location"/> placement.
        /// </summary>
        /// <param name="text">Overlaid text.</param>
        /// <param name="color">Color of a text.</param>
        /// <param name="size">Size of a text.</param>
        /// <param name="border">Border.</param>
        /// <param name="anchor">The anchor.</param>
        /// <param name="offsetX">The offset x.</param>
        /// <param name="offsetY">The offset y.</param>
        /// <param name="pageFilter">The page filter.</param>
        public AsposeWordSignatureText(string text, Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter) 
            : base(anchor, offsetX, offsetY, pageFilter)
        {
            Text = text;
            Size = size;
            Color = color;
            Border = border;
        }

        /// <summary>
        /// Method to insert the text at placeholder.
        /// </summary>
        /// <param name="document">Document in which the text will be inserted.</param>
        protected override void InsertAtPlaceholder(Document document)
        {
            // The callback draws the border around each placeholder match as it is replaced by
            // Text. Backward, case-insensitive, whole-word matching is the same rule the image
            // variant uses.
            var findAndReplaceOptions = new FindReplaceOptions
            {
                Direction = FindReplaceDirection.Backward,
                MatchCase = false,
                FindWholeWordsOnly = true,
                ReplacingCallback = new DrawBorderCallback(Border)
            };

            // A null document or range skips the replace silently. This constructor never sets
            // Color or Size, so they stay at their defaults.
            document?.Range?.Replace(Placeholder, Text, findAndReplaceOptions);
        }

        /// <summary>
        /// Method to insert the text at specific document location.
        /// </summary>
        /// <param name="doc">Document in which the text will be inserted.</param>
        /// <param name="pageInfo">Information about a page.</param>
        /// <param name="builder">The builder.</param>
        protected override void InsertAtPageLocation(Document doc, PageInfo pageInfo, DocumentBuilder builder)
        {
            // The initial height equals the font Size, and FitShapeToText resizes the box
            // afterwards, so Size only seeds the box height and the bottom-anchor position.
            var textBox = builder.InsertShape(ShapeType.TextBox, 
                RelativeHorizontalPosition.LeftMargin, GetTextBoxHorizontalPosition(),
                RelativeVerticalPosition.Page, GetTextBoxVerticalPosition(pageInfo),
                GetTextBoxWidth(pageInfo), Size, WrapType.None);

            // With no border, the inner margins become 0 and the outline is turned off, so the
            // text sits flush against the box edges.
            var borderOffset = Border?.BorderOffset ?? 0;


            textBox.TextBox.FitShapeToText = true;
            textBox.TextBox.InternalMarginBottom = borderOffset;
            textBox.TextBox.InternalMarginTop = borderOffset;
            textBox.TextBox.InternalMarginLeft = borderOffset;
            textBox.TextBox.InternalMarginRight = borderOffset;

            textBox.Filled = false;
            textBox.Stroke.On = Border != null;

            var paragraph = new Paragraph(doc);
            paragraph.ParagraphFormat.Alignment = GetTextBoxAlignment();

            var textRun = new Run(doc, Text) { Font = { Size = Size, Name = "Arial", Color = Color } };
            paragraph.AppendChild(textRun);

            // The shape builder may add a default child; clearing first leaves the single
            // paragraph with the styled run as the only content.
            textBox.ChildNodes.Clear();
            textBox.AppendChild(paragraph);
        }

        private float GetTextBoxWidth(PageInfo pi)
        {
            switch (Anchor)
            {
                case Anchor.TopLeft:
                case Anchor.TopRight:
                case Anchor.BottomLeft:
                case Anchor.BottomRight:
                    // Left and right anchors make the box span from the offset to the page's right
                    // edge, and alignment does the rest. For example, a 595-wide page with offset
                    // 20 gives width 575.
                    return pi.WidthInPoints - OffsetX;
                case Anchor.TopCenter:
                case Anchor.BottomCenter:
                    return pi.WidthInPoints;
                default:
                    throw new InvalidOperationException("Unrecognized anchor.");
            }
        }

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
                    // Right and center anchors start the box at the left margin. For right
                    // anchors, the offset only shortens the width, so the right-aligned text ends
                    // at the page width measured from the margin.
                    return 0;
                default:
                    throw new InvalidOperationException("Unrecognized anchor.");
            }
        }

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
                    // Bottom anchors place the top of the box above the edge by the offset plus
                    // the font size. For example, page 842 high, offset 30, size 12 gives 800.
                    return pi.HeightInPoints - OffsetY - Size;
                default:
                    throw new InvalidOperationException("Unrecognized anchor.");
            }
        }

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
        /// Marks the signature as disposed.
        /// </summary>
        /// <param name="safeToDispose">Whether managed resources may be disposed.</param>
        protected sealed override void Dispose(bool safeToDispose)
        {
            // Nothing is owned here, so this only records that Dispose has run.
            if (_disposed)
                return;

            _disposed = true;
        }
    }
}
