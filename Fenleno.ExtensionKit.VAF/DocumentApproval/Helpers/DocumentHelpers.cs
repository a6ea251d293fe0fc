/*
 * Page-number selection for overlays and proportional image scaling for several image types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers
{
    public static class DocumentHelpers
    {
        /// <summary>
        /// Returns the 1-based page numbers picked by the filter, using only the count of the
        /// sequence; an unknown filter value falls back to all pages. With 5 pages, Odd gives 1, 3,
        /// 5 and Last gives 5.
        /// </summary>
        public static IEnumerable<int> FilterPages<T>(this IEnumerable<T> pages, PageFilter filter)
        {
            switch (filter)
            {
                case PageFilter.All:
                    return Enumerable.Range(1, pages.Count());
                case PageFilter.Even:
                    return Enumerable.Range(1, pages.Count()).Where(i => i % 2 == 0);
                case PageFilter.Odd:
                    return Enumerable.Range(1, pages.Count()).Where(i => i % 2 != 0);
                case PageFilter.First:
                    // First does not look at the count, so an empty sequence still yields page 1,
                    // while Last on an empty sequence yields 0.
                    return Enumerable.Range(1, 1);
                case PageFilter.Last:
                    return Enumerable.Range(pages.Count(), 1);
                default:
                    return Enumerable.Range(1, pages.Count());
            }
        }

        public static (float Width, float Height) GetImageSize(
            this Image image,
            double? maxWidth,
            double? maxHeight)
        {
            var ratio = GetImageRatio(image.Width, image.Height, maxWidth, maxHeight);

            return ((float)(image.Width * ratio), (float)(image.Height * ratio));
        }

        public static (float Width, float Height) GetImageSize(
            this Aspose.Pdf.XImage image,
            double? maxWidth,
            double? maxHeight)
        {
            var ratio = GetImageRatio(image.Width, image.Height, maxWidth, maxHeight);

            return ((float)(ratio * image.Width), (float)(ratio * image.Height));
        }

        /// <summary>
        /// A null limit stays null through the point-to-pixel conversion, so it leaves that side
        /// unconstrained.
        /// </summary>
        public static (float Width, float Height) GetImageSize(
            this PdfSharp.Drawing.XImage image,
            double? maxWidth,
            double? maxHeight)
        {
            // The ratio is computed from pixel size but applied to point size, so the limits are
            // converted from points to pixels first.
            var ratio = GetImageRatio(image.PixelWidth, image.PixelHeight,
                maxWidth * image.PixelWidth / image.PointWidth,
                maxHeight * image.PixelHeight / image.PointHeight);

            return ((float)(ratio * image.PointWidth), (float)(ratio * image.PointHeight));
        }

        /// <summary>
        /// Computes a scale factor that fits the image inside the limits while keeping its aspect
        /// ratio; a missing limit does not constrain. A 400x200 image with both limits at 200 gives
        /// ratios 0.5 and 1.0, so 0.5 is used and the size becomes 200x100. Limits larger than the
        /// image give a factor above 1, which enlarges it.
        /// </summary>
        private static double GetImageRatio(int imgWidth, int imgHeight, double? maxWidth, double? maxHeight)
        {
            var widthRatio = 1.0;
            var heightRatio = 1.0;
            if (maxWidth.HasValue)
                widthRatio = maxWidth.Value / imgWidth;
            if (maxHeight.HasValue)
                heightRatio = maxHeight.Value / imgHeight;
            return Math.Min(widthRatio, heightRatio);
        }

    }
}
