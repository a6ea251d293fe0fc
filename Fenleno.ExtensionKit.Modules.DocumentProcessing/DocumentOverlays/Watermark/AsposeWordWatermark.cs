/*
 * Adds a text or image watermark to a Word document by putting a centred, -45 degree rotated
 * floating shape into section headers, so it appears on the pages the PageFilter selects. Insert
 * picks the text or image path from WatermarkType. Both paths raise the shape above every existing
 * shape in z-order, wrap it in a paragraph and give that paragraph to InsertWatermarkIntoHeader
 * for each section, which appends a clone and creates a header where the first section has none.
 * The text path sizes the shape from the text length and font size, and the image path from the
 * image's pixel size and resolution.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using System;
using System.Drawing;
using System.IO;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Watermark
{
    public class AsposeWordWatermark : AsposeWordOverlay
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        /// <summary>
        /// Size is the font size of the text path and also sets the text shape's height; the image
        /// path does not use it.
        /// </summary>
        public float Size { get; set; }
        public Aspose.Words.WatermarkType WatermarkType { get; set; }
        public Stream ImageStream { get; set; }
        /// <summary>
        /// MaxWidth and MaxHeight are in points and can only shrink an image watermark, never
        /// enlarge it.
        /// </summary>
        public double? MaxWidth { get; set; }
        public double? MaxHeight { get; set; }
        /// <summary>
        /// Opacity is a percentage that is divided by 100 for the image fill; the text path does
        /// not use it.
        /// </summary>
        public int Opacity { get; set; }

        public AsposeWordWatermark(PageFilter pageFilter, string text, Color color, float size,
            Aspose.Words.WatermarkType watermarkType, int opacity = 50, Stream imageStream = null, double? maxWidth = null, double? maxHeight = null)
            : base(pageFilter)
        {
            PageFilter = pageFilter;
            Text = text;
            Color = color;
            Size = size;
            Opacity = opacity;
            WatermarkType = watermarkType;
            ImageStream = imageStream;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        /// <summary>
        /// Any WatermarkType other than Text or Image leaves the document untouched.
        /// </summary>
        public override void Insert(Document doc)
        {
            if (WatermarkType == Aspose.Words.WatermarkType.Text)
            {
                InsertTextWatermark(doc);
                return;
            }
            if (WatermarkType == Aspose.Words.WatermarkType.Image)
            {
                InsertImageWatermark(doc);
            }
        }

        private void InsertTextWatermark(Document doc)
        {
            // --- z-order ---
            var maxZ = 0;
            // The search starts from 0, so with no shapes the watermark gets ZOrder 1; otherwise
            // it gets one above the highest, e.g. shapes at 3 and 7 give 8.
            foreach (Shape shape in doc.GetChildNodes(NodeType.Shape, true))
                if (shape.ZOrder > maxZ) maxZ = shape.ZOrder;
            maxZ += 1;

            // --- shape ---
            var watermarkShape = new Shape(doc, ShapeType.TextPlainText)
            {
                Name = "watermark",
                BehindText = false,
                Rotation = -45,
                RelativeHorizontalPosition = RelativeHorizontalPosition.Page,
                RelativeVerticalPosition = RelativeVerticalPosition.Page,
                WrapType = WrapType.None,
                VerticalAlignment = Aspose.Words.Drawing.VerticalAlignment.Center,
                HorizontalAlignment = Aspose.Words.Drawing.HorizontalAlignment.Center,
                ZOrder = maxZ
            };
            var tp = watermarkShape.TextPath;
            tp.Text = Text;
            tp.FontFamily = "Arial";
            tp.Size = Size;
            watermarkShape.FillColor = Color;
            watermarkShape.StrokeColor = Color.Transparent;

            // --- width / height ---
            var pageWidth = doc.FirstSection.PageSetup.PageWidth;
            // Width is a share of the first section's page width, 0.1 per character and capped at
            // 0.8. For example, "DRAFT" on a 612pt page gives 0.5 × 612 = 306pt, and eight or more
            // characters give 489.6pt. Empty or null text counts as one character.
            var charCount = string.IsNullOrEmpty(Text) ? 1 : Text.Length;
            float ratio = (float)Math.Min(0.8, 0.1 * charCount);
            watermarkShape.Width = (float)(pageWidth * ratio);
            // Height is 1.5 times the font size, e.g. Size 72 gives 108pt.
            watermarkShape.Height = Size * 1.5;

            // --- paragraph ---
            var wmPara = new Paragraph(doc);
            // The paragraph is only a template: each header receives a clone of it, and the
            // paragraph itself is never placed in the document.
            wmPara.AppendChild(watermarkShape);
            doc.UpdateFields();
            doc.UpdatePageLayout();

            // --- insert into headers ---
            foreach (Section sect in doc.Sections)
            {
                // For Odd or Even the section switches to separate odd and even headers, so
                // HeaderPrimary shows only on odd pages and HeaderEven only on even ones.
                if (PageFilter == PageFilter.Even || PageFilter == PageFilter.Odd)
                    sect.PageSetup.OddAndEvenPagesHeaderFooter = true;

                switch (PageFilter)
                {
                    // All writes into the even, primary and first-page headers, so the mark is
                    // present whichever of these headers a page uses.
                    case PageFilter.All:
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderEven);
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderPrimary);
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderFirst);
                        break;
                    case PageFilter.Odd:
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderPrimary);
                        break;
                    case PageFilter.Even:
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderEven);
                        break;
                }
            }

            doc.UpdatePageLayout();
        }

        private void InsertImageWatermark(Document doc)
        {
            // Without an image nothing is inserted. The stream is rewound so reading starts at the
            // image's first byte; a non-seekable stream is read from wherever it stands.
            if (ImageStream == null) return;
            if (ImageStream.CanSeek) ImageStream.Position = 0;

            // 获取图片原始像素尺寸，然后按 DPI 换算成点（1pt = 1/72 inch）
            double imgWidthPt, imgHeightPt;
            using (var img = Image.FromStream(ImageStream, useEmbeddedColorManagement: false, validateImageData: false))
            {
                // Pixels divided by DPI give inches, and multiplying by 72 gives points, e.g. 960
                // px at 96 dpi is 10 in, or 720pt.
                imgWidthPt = img.Width / img.HorizontalResolution * 72.0;
                imgHeightPt = img.Height / img.VerticalResolution * 72.0;
            }

            // Image.FromStream has moved the position, so the stream is rewound again so that
            // Fill.SetImage can read the whole image.
            if (ImageStream.CanSeek) ImageStream.Position = 0;

            var maxZ = 0;
            foreach (Shape shape in doc.GetChildNodes(NodeType.Shape, true))
                if (shape.ZOrder > maxZ) maxZ = shape.ZOrder;
            maxZ += 1;

            var watermarkShape = new Shape(doc, ShapeType.Rectangle)
            {
                Name = "watermark",
                BehindText = false,
                WrapType = WrapType.None,
                RelativeHorizontalPosition = RelativeHorizontalPosition.Page,
                RelativeVerticalPosition = RelativeVerticalPosition.Page,
                VerticalAlignment = Aspose.Words.Drawing.VerticalAlignment.Center,
                HorizontalAlignment = Aspose.Words.Drawing.HorizontalAlignment.Center,
                Rotation = -45,
                ZOrder = maxZ
            };

            var displayWidth = imgWidthPt;
            var displayHeight = imgHeightPt;

            // 计算缩放后的目标尺寸（必须在 Width/Height 赋值之前）
            if (MaxWidth != null || MaxHeight != null)
            {
                // Scale starts at 1 and takes the smaller of the ratios for the limits that are
                // exceeded. For example, 720×360pt with MaxWidth 360 and MaxHeight 240 gives
                // min(0.5, 0.667) = 0.5, so 360×180pt. An image already inside both limits keeps
                // its size.
                var scale = 1.0;
                if (MaxWidth != null && imgWidthPt > MaxWidth.Value)
                    scale = Math.Min(scale, MaxWidth.Value / imgWidthPt);
                if (MaxHeight != null && imgHeightPt > MaxHeight.Value)
                    scale = Math.Min(scale, MaxHeight.Value / imgHeightPt);

                if (scale < 1.0)
                {
                    displayWidth = imgWidthPt * scale;
                    displayHeight = imgHeightPt * scale;
                }
            }

            watermarkShape.Width = displayWidth;
            watermarkShape.Height = displayHeight;
            watermarkShape.StrokeColor = Color.Transparent;
            watermarkShape.Fill.RotateWithObject = true;
            watermarkShape.Fill.Visible = true;
            watermarkShape.Fill.SetImage(ImageStream);
            // The default of 50 gives a fill opacity of 0.5.
            watermarkShape.Fill.Opacity = Opacity / 100.0;

            var wmPara = new Paragraph(doc);
            wmPara.AppendChild(watermarkShape);
            doc.UpdateFields();
            doc.UpdatePageLayout();

            // Same header placement as the text path, with one clone of this paragraph per header.
            foreach (Section sect in doc.Sections)
            {
                if (PageFilter == PageFilter.Even || PageFilter == PageFilter.Odd)
                    sect.PageSetup.OddAndEvenPagesHeaderFooter = true;

                switch (PageFilter)
                {
                    case PageFilter.All:
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderEven);
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderPrimary);
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderFirst);
                        break;
                    case PageFilter.Odd:
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderPrimary);
                        break;
                    case PageFilter.Even:
                        InsertWatermarkIntoHeader(wmPara, sect, HeaderFooterType.HeaderEven);
                        break;
                }
            }

            doc.UpdatePageLayout();
        }

        protected override (float x, float y) GetRectPosition(float width, float height, Anchor position, float offsetX, float offsetY,
            float pageWidth, float pageHeight)
        {
            // Ignores size, anchor and page size and returns the offsets as given, so (10, 20)
            // stays (10, 20); neither watermark path calls it.
            return (0 + offsetX, 0 + offsetY);
        }

        private static void InsertWatermarkIntoHeader(Paragraph watermarkPara, Section sect, HeaderFooterType headerType)
        {
            // 找已有页眉，没有就新建
            var header = (HeaderFooter)sect.HeadersFooters[headerType];
            if (header == null)
            {
                // A later section without its own header inherits the previous section's header,
                // which already carries the watermark.
                if (sect.PreviousSibling is Section) return;
                header = new HeaderFooter(sect.Document, headerType);
                sect.HeadersFooters.Add(header);
                // A new even header starts with the primary header's content, which even pages
                // showed before.
                var primary = sect.HeadersFooters[HeaderFooterType.HeaderPrimary];
                if (headerType == HeaderFooterType.HeaderEven && primary != null)
                    foreach (Node node in primary.ChildNodes)
                        header.AppendChild(node.Clone(true));
            }
            // The clone goes after any content already in the header, so running this twice for
            // one header adds two watermarks.
            header.AppendChild(watermarkPara.Clone(true));
        }

        private bool _disposedValue;
        /// <summary>
        /// Only records that dispose ran; ImageStream is not closed here.
        /// </summary>
        protected override void Dispose(bool safeToDispose)
        {
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }
    }
}
