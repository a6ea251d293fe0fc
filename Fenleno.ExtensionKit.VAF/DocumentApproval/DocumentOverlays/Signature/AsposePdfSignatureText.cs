/*
 * Writes a signature as text on a PDF page in one of two ways: it replaces every occurrence of a
 * placeholder with the text, or it stamps the text at a position worked out from an anchor,
 * offsets and the page size. In the positioned mode, GetBorderSize first estimates the size of the
 * text block from the width of each line. GetRectPosition then places that block on the page. An
 * optional frame, drawn as a System.Drawing bitmap, is stamped before the text stamp is added.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Text;
using Drawing = System.Drawing;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Signature
{
    public sealed class AsposePdfSignatureText : AsposePdfSignature, ISignatureText
    {
        private string _text;
        private Drawing.Color _color;
        /// <summary>
        /// Font size, used both for the stamp and for measuring rows in GetBorderSize.
        /// </summary>
        private float _size;
        /// <summary>
        /// When this is null, no frame is drawn around positioned text.
        /// </summary>
        private BorderConfig _border;
        private bool _disposed;

        public string Text
        {
            get => _text;
            set => _text = value;
        }

        public Drawing.Color Color
        {
            get => _color;
            set => _color = value;
        }

        public float Size
        {
            get => _size;
            set => _size = value;
        }

        public BorderConfig Border
        {
            get => _border;
            set => _border = value;
        }

        public AsposePdfSignatureText(string text, string placeholder, BorderConfig border) : base(placeholder)
        {
            Text = text;
            Border = border;
        }

        public AsposePdfSignatureText(string text, Drawing.Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter) : base(anchor, offsetX, offsetY, pageFilter)
        {
            Text = text;
            Color = color;
            Size = size;
            Border = border;
        }

        protected override void DrawAtLocation(Page page)
        {
            var pr = page.GetPageRect(true);

            FormattedText ft;
            TextStamp ts;

            ft = new FormattedText(Text, Color, FontStyle.Helvetica, EncodingType.Winansi, false, Size);
            // Opacity is the alpha divided by 256, so an A of 128 gives 0.5; the stamp wraps at
            // the page width instead of scaling the text.
            ts = new TextStamp(ft)
            {
                Opacity = Color.A / 256d,
                Width = pr.Width,
                Scale = false,
                WordWrap = true
            };

            // The block size is computed up front so the anchor places the whole wrapped block,
            // not just its first line.
            var (pw, ph) = GetBorderSize(pr, Text, ft.TextHeight);
            var calculatedPosition = GetRectPosition(pw, ph, Anchor, OffsetX, OffsetY, (float)pr.Width, (float)pr.Height);

            ts.XIndent = calculatedPosition.left;
            ts.YIndent = calculatedPosition.top;

            if (Border != null)
            {
                ImageStamp boxStamp;
                // The bitmap is offset pixels larger than the text block, so moving it back by
                // half the offset on each axis centers the text inside; an offset of 10 moves it 5
                // left and 5 lower. BorderOpacity is a percentage, so 40 gives 0.4.
                boxStamp = new ImageStamp(DrawBorder((int)pw, (int)ph, Border.BorderOffset, Border.ColorRGBA))
                {
                    XIndent = calculatedPosition.left - Border.BorderOffset / 2d,
                    YIndent = calculatedPosition.top - Border.BorderOffset / 2d,
                    Opacity = Border.BorderOpacity / 100d
                };

                // The frame stamp is added before the text stamp.
                page.AddStamp(boxStamp);
            }

            page.AddStamp(ts);
        }

        protected override void DrawAtPlaceholder(Page page)
        {
            var tfa = new TextFragmentAbsorber(Placeholder);
            page.Accept(tfa);

            foreach (var tf in tfa.TextFragments)
            {
                // Each match is overwritten in place with the signature text.
                tf.Text = Text;
            }
        }

        private MemoryStream DrawBorder(int width, int height, int offset, Drawing.Color color)
        {
            // The two extra pixels leave room for the 1-pixel pen, whose right and bottom edges
            // fall at width+offset and height+offset.
            using (var bmp = new Drawing.Bitmap(width + offset + 2, height + offset + 2))
            {
                var graph = Drawing.Graphics.FromImage(bmp);

                var pen = new Drawing.Pen(color);
                graph.DrawRectangle(pen, 0f, 0f, (width + offset), (height + offset));

                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                // The stream is rewound so the ImageStamp reads the PNG from its start; the caller
                // receives the stream still open.
                ms.Seek(0, SeekOrigin.Begin);

                return ms;
            }
        }

        //returns the size of the text in the stamp paragraph
        private (float pw, float ph) GetBorderSize(Rectangle pr, string text, float formatHeight)
        {
            // Split returns at least one element, so empty text still counts as one line.
            var textRows = text.Split('\n');
            var lineCount = textRows.Length > 0 ? textRows.Length : 1;

            var newLineAdded = false;
            double max = 0;
            double width;
            var i = 0;

            while (i < textRows.Length)
            {
                var formattedText = new FormattedText(textRows[i], Color, FontStyle.Helvetica, EncodingType.Winansi, false, Size);

                width = formattedText.TextWidth;
                if (width > pr.Width)
                {
                    // Rows wider than the page add whole extra lines; a 1500-wide row on a
                    // 600-wide page adds 2.
                    lineCount += (int)(width / pr.Width);
                    newLineAdded = true;   
                }

                if (width > max)
                {
                    max = width;
                }

                i++;
            }

            // If any row wraps, the block spans the page width minus 15; otherwise it is as wide
            // as the widest row. For example, 3 rows with one row of 1500 on a 600 page give
            // lineCount 5 and a height of 5 × formatHeight.
            var pw = newLineAdded ? (float) pr.Width - 15 : (float)max;
            var ph = formatHeight * lineCount;
            return (pw, ph);
        }

        protected sealed override void Dispose(bool safeToDispose)
        {
            if (_disposed)
            {
                return;
            }

            // No resources are held here, so disposal only records the state, and safeToDispose
            // has no effect.
            _disposed = true;
        }
    }
}
