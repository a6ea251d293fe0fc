// Stand-in for Aspose.Cells (Aspose's spreadsheet library), namespace Aspose.Cells.Rendering: SheetRender
// and ImageOrPrintOptions. This is a PLAIN rendering, not Excel's layout: the used cells of the sheet are
// drawn as a text grid (cell text, gridlines, bold/fill ignored) with System.Drawing into PNG (or the
// chosen ImageType) images; one image per sheet when OnePagePerSheet, else pages of 50 rows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Aspose.Cells.Drawing
{
    /// <summary>Image formats of rendered pages.</summary>
    public enum ImageType
    {
        Png,
        Jpeg,
        Bmp,
        Gif,
        Tiff,
    }
}

namespace Aspose.Cells.Rendering
{
    using Aspose.Cells.Drawing;

    public partial class ImageOrPrintOptions
    {
        public bool OnePagePerSheet { get; set; }
        /// <summary>
        /// Nothing in this stub reads this property, so it has no effect here, unlike Aspose.Cells,
        /// where it fits all columns of a sheet onto its one page.
        /// </summary>
        public bool AllColumnsInOnePagePerSheet { get; set; }
        public GridlineType GridlineType { get; set; } = GridlineType.Dotted;
        public SmoothingMode SmoothingMode { get; set; } = SmoothingMode.Default;
        public ImageType ImageType { get; set; } = ImageType.Png;
        public int HorizontalResolution { get; set; } = 96;
        public int VerticalResolution { get; set; } = 96;
    }

    /// <summary>Renders a sheet's cell grid to images.</summary>
    public partial class SheetRender
    {
        const int RowsPerPage = 50;
        readonly Worksheet _sheet;
        readonly ImageOrPrintOptions _options;

        public SheetRender(Worksheet worksheet, ImageOrPrintOptions options)
        {
            _sheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
            _options = options ?? new ImageOrPrintOptions();
        }

        int Rows => Math.Max(_sheet.Cells.MaxDataRow + 1, 1);
        int Columns => Math.Max(_sheet.Cells.MaxDataColumn + 1, 1);

        /// <summary>
        /// The page count comes only from the used rows; the sheet's page setup, print area and
        /// page breaks, which Aspose.Cells paginates by, are not consulted.
        /// </summary>
        public int PageCount => _options.OnePagePerSheet ? 1 : (Rows + RowsPerPage - 1) / RowsPerPage;

        public void ToImage(int pageIndex, Stream stream)
        {
            if (pageIndex < 0 || pageIndex >= PageCount) throw new ArgumentOutOfRangeException(nameof(pageIndex));
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            var firstRow = _options.OnePagePerSheet ? 0 : pageIndex * RowsPerPage;
            var rowCount = _options.OnePagePerSheet ? Rows : Math.Min(RowsPerPage, Rows - firstRow);
            var texts = new string[rowCount, Columns];
            for (var r = 0; r < rowCount; r++)
                for (var c = 0; c < Columns; c++)
                    texts[r, c] = _sheet.Cells[firstRow + r, c].StringValue ?? string.Empty;

            using (var font = new Font(FontFamily.GenericSansSerif, 9f))
            using (var measure = new Bitmap(1, 1))
            using (var mg = Graphics.FromImage(measure))
            {
                const int pad = 4;
                var widths = new int[Columns];
                var rowHeight = (int)Math.Ceiling(font.GetHeight(mg)) + 2 * pad;
                for (var c = 0; c < Columns; c++)
                {
                    widths[c] = 40;
                    for (var r = 0; r < rowCount; r++)
                        widths[c] = Math.Min(400, Math.Max(widths[c], (int)Math.Ceiling(mg.MeasureString(texts[r, c], font).Width) + 2 * pad));
                }
                var width = 1;
                foreach (var w in widths) width += w;
                var height = rowCount * rowHeight + 1;
                using (var bmp = new Bitmap(width, height))
                using (var g = Graphics.FromImage(bmp))
                using (var pen = new Pen(Color.LightGray) { DashStyle = _options.GridlineType == GridlineType.Dotted ? DashStyle.Dot : DashStyle.Solid })
                {
                    g.SmoothingMode = _options.SmoothingMode == SmoothingMode.Invalid ? SmoothingMode.Default : _options.SmoothingMode;
                    g.Clear(Color.White);
                    var x = 0;
                    for (var c = 0; c < Columns; c++)
                    {
                        for (var r = 0; r < rowCount; r++)
                        {
                            var rect = new Rectangle(x, r * rowHeight, widths[c], rowHeight);
                            g.DrawRectangle(pen, rect);
                            g.DrawString(texts[r, c], font, Brushes.Black, new RectangleF(x + pad, r * rowHeight + pad, widths[c] - 2 * pad, rowHeight - 2 * pad));
                        }
                        x += widths[c];
                    }
                    bmp.SetResolution(_options.HorizontalResolution, _options.VerticalResolution);
                    bmp.Save(stream, Format(_options.ImageType));
                }
            }
        }

        static ImageFormat Format(ImageType type)
        {
            switch (type)
            {
                case ImageType.Jpeg: return ImageFormat.Jpeg;
                case ImageType.Bmp: return ImageFormat.Bmp;
                case ImageType.Gif: return ImageFormat.Gif;
                case ImageType.Tiff: return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }
    }
}
