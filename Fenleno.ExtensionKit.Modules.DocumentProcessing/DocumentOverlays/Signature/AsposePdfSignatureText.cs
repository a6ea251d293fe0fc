/*
 * Places a text signature on a PDF page in one of two ways. DrawAtLocation measures the text,
 * positions a box by anchor and offsets, optionally stamps a PNG rectangle border around it, and
 * adds the text as a fragment. DrawAtPlaceholder finds each fragment matching the placeholder text
 * and restyles it. It then either replaces the fragment's text directly or, when the signature is
 * too wide or holds CRLF breaks, wraps it into a paragraph placed over the emptied fragment. The
 * font size set on each found fragment also drives the word measurements used for wrapping.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Color = System.Drawing.Color;
using Rectangle = Aspose.Pdf.Rectangle;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    public sealed class AsposePdfSignatureText : AsposePdfSignature, ISignatureText, ISignature
    {
        private bool _disposed;

        public string Text { get; set; }
        public Color Color { get; set; }
        public float Size { get; set; }
        public BorderConfig Border { get; set; }
        
        public AsposePdfSignatureText(string text, Color color, float size, string placeholder, BorderConfig border) : base(placeholder)
        {
            Text = text;
            Color = color;
            Size = size;
            Border = border;
        }

        public AsposePdfSignatureText(string text, Color color, float size, BorderConfig border, Anchor anchor, float offsetX, float offsetY, PageFilter pageFilter) : base(anchor, offsetX, offsetY, pageFilter)
        {
            Text = text;
            Color = color;
            Border = border;
            Size = size;
        }

        protected override void DrawAtLocation(Page page)
        {
            // The box size comes from the text alone; the page rectangle only caps its width and
            // decides how many wrapped lines are counted.
            Rectangle pr = page.GetPageRect(true);

            float borderX;
            float borderY;
            (borderX, borderY) = GetBorderSize(pr, Text, Size);
            (float posX, float posY) = GetRectPosition(borderX, borderY, Anchor, OffsetX, OffsetY, (float)pr.Width, (float)pr.Height);

            if (Border != null)
            {
                ImageStamp borderStamp = new ImageStamp(DrawBorder((int) borderX, (int) borderY, Border.BorderOffset, Border.ColorRGBA));
                // The border image is BorderOffset larger than the text box in each direction, so
                // shifting it back by half the offset centers it: with offset 10 the image is 10
                // larger and starts 5 left of and 5 below the text position.
                borderStamp.XIndent = posX - Border.BorderOffset / 2d;
                borderStamp.YIndent = posY - Border.BorderOffset / 2d;
                // BorderOpacity is a percentage, so 75 gives 0.75.
                borderStamp.Opacity = Border.BorderOpacity / 100d;
                
                page.AddStamp(borderStamp);
            }

            TextFragment signatureText = new TextFragment();
            {
                signatureText.Text = Text;
                signatureText.TextState.FontSize = Size;
                signatureText.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color);
                signatureText.Position = new Position(posX, posY);
                page.Paragraphs.Add(signatureText);
            }
        }

        protected override void DrawAtPlaceholder(Page page)
        {
            TextFragmentAbsorber absorber = new TextFragmentAbsorber(Placeholder);
            page.Accept(absorber);

            foreach (TextFragment t in absorber.TextFragments)
            {
                // The size is set before measuring, so both the width check and the later wrapping
                // use the signature size rather than the placeholder's own size.
                t.TextState.FontSize = Size;

                double textWidth = t.TextState.MeasureString(Text);
                MarginInfo margin = page.PageInfo.Margin;
                // Usable width is the page width minus only the right margin.
                double pageWidth = page.PageInfo.Width - margin.Right;
                
                t.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color);

                // Text containing CRLF takes the paragraph path even when narrow;
                // ConvertToMultiline then returns it unchanged, and its line count sets the
                // paragraph's downward shift.
                if (textWidth > pageWidth || Text.Contains("\r\n"))
                {
                    AddMultilineText(page, t, pageWidth, margin, textWidth);
                    continue;
                }

                t.Text = Text;
            }
        }

        private void AddMultilineText(Page page, TextFragment fragment, double pageWidth, MarginInfo margin, double textWidth)
        {
            string t = ConvertToMultiline(Text, (float)pageWidth, (float)textWidth, Size, fragment, margin);

            fragment.Text = t;
            TextParagraph paragraph = new TextParagraph();
            paragraph.AppendLine(fragment, fragment.TextState, fragment.TextState.LineSpacing);

            // Each extra line moves the paragraph down by font size plus line spacing: three lines
            // at size 12 with spacing 2 give an offset of 28 below the fragment's y.
            double lineHeight = fragment.TextState.FontSize + fragment.TextState.LineSpacing;
            double offset = (t.Split(new[] {"\r\n", "\n"}, StringSplitOptions.None).Length - 1) * lineHeight;
            double y = fragment.Position.YIndent - offset;
            
            paragraph.Position = new Position(fragment.Position.XIndent, y);
            // Emptying the fragment removes the placeholder text, so only the new paragraph shows.
            fragment.Text = "";

            new TextBuilder(page).AppendParagraph(paragraph);
        }

        /// <summary>
        /// Greedy word wrap: words split on single spaces are measured with the fragment's text
        /// state and appended with a trailing space, whose width is not counted. When the running
        /// width plus the next word passes pageWidth minus margin.Right, a line break starts a new
        /// line and resets the width. A word wider than the limit is never split. With a limit of
        /// 100 and widths 40, 50, 30, the first two share a line (90) and the third starts a new
        /// one.
        /// </summary>
        public static string ConvertToMultiline(string text, float pageWidth, float textWidth, float fontSize, TextFragment fragment, MarginInfo margin)
        {
            float dist = (pageWidth - (float)margin.Right);
            if (textWidth <= dist)
                return text;
            
            string[] parts = text.Split(' ');
            StringBuilder sb = new StringBuilder();

            float width = 0;
            int i = 0;
            string tempWord;
            float strWidth;
            while (parts.Length > i)
            {
                tempWord = parts[i];
                strWidth = MeasureString(tempWord, fragment);
                if (width + strWidth > dist)
                {
                    // No break is added before the first word, after text already ending in CRLF,
                    // or before a word that is itself a CRLF.
                    if (sb.Length > 0 && !sb.ToString().TrimEnd(' ').EndsWith("\r\n") && tempWord.Trim() != "\r\n")
                    {
                        sb.AppendLine();
                        width = 0;
                    }
                }
                sb.Append(tempWord + " ");
                width += strWidth;
                
                i++;
            }

            // TrimEnd drops the space appended after the last word.
            return sb.ToString().TrimEnd();
        }

        private static float MeasureString(string text, TextFragment fragment)
        {
            return (float)fragment.TextState.MeasureString(text);
        }

        private MemoryStream DrawBorder(int width, int height, int offset, Color color)
        {
            MemoryStream byteRes;
            // The bitmap is two pixels larger than the outlined rectangle so the outline's right
            // and bottom edges fit inside it.
            using (Bitmap b = new Bitmap(width + offset + 2, height + offset + 2))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.DrawRectangle(new Pen(color), 0, 0, width + offset, height + offset);
                    byteRes = new MemoryStream();
                    b.Save(byteRes, ImageFormat.Png);
                    // Rewinding lets the ImageStamp read the PNG from its start; the stream is
                    // returned open to the caller.
                    byteRes.Seek(0, SeekOrigin.Begin);
                }
            }

            return byteRes;
        }
        
        private (float width, float height) GetBorderSize(Rectangle pr, string text, float formatHeight)
        {
            // Lines are split on LF only, and each line is measured at Size with the signature
            // color.
            string[] lines = text.Split('\n');
            // Split always returns at least one element, so lineCount is never below 1.
            int lineCount = lines.Length == 0 ? 1 : lines.Length;

            bool isLong = false;

            double maxLineWidth = 0;
            float curWidth;
            
            foreach (string str in lines)
            {
                curWidth = new Aspose.Pdf.Facades.FormattedText(str, Color, Aspose.Pdf.Facades.FontStyle.Unknown, Aspose.Pdf.Facades.EncodingType.Identity_v, false, Size).TextWidth;
                // A line wider than the page adds whole extra lines for its overflow: a 1300-wide
                // line on a 600-wide page adds 2.
                if (curWidth > pr.Width)
                {
                    isLong = true;
                    lineCount += (int)(curWidth / pr.Width);
                }

                if (curWidth > maxLineWidth)
                    maxLineWidth = curWidth;
            }

            // Any overlong line makes the box the page width less 15. Height is one formatHeight
            // per line, and DrawAtLocation passes the font size as that height.
            float resWidth = isLong ? (float)pr.Width - 15f : (float)maxLineWidth;
            float resHeight = formatHeight * lineCount;

            return (resWidth, resHeight);
        }

        /// <summary>
        /// Sets the disposed flag so repeat calls return early; nothing else is released here.
        /// </summary>
        protected sealed override void Dispose(bool safeToDispose)
        {
            if (_disposed)
                return;

            _disposed = true;
        }
    }
}
