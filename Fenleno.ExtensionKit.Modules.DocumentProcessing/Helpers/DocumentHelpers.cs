/*
 * Extension helpers that turn a PageFilter into 1-based page numbers and scale image dimensions to
 * fit optional width and height limits while keeping the aspect ratio. Both GetImageSize overloads
 * share GetImageRatio.
 */
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers
{
    public static class DocumentHelpers
    {
        /// <summary>
        /// Only the number of pages is used, and unknown filter values fall back to all pages; for
        /// 5 pages, Odd gives 1, 3, 5, First gives 1 and Last gives 5.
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
                    return Enumerable.Range(1, 1);
                case PageFilter.Last:
                    return Enumerable.Range(pages.Count(), 1);
                default:
                    return Enumerable.Range(1, pages.Count());
            }

        }

        public static (float width, float height) GetImageSize(this System.Drawing.Image image, double? maxWidth, double? maxHeight)
        {
            var ratio = GetImageRatio(image.Width, image.Height, maxWidth, maxHeight);

            return ((float)(image.Width * ratio), (float)(image.Height * ratio));
        }
        public static (float width, float height) GetImageSize(this XImage image, double? maxWidth, double? maxHeight)
        {
            var ratio = GetImageRatio(image.Width, image.Height, maxWidth, maxHeight);

            return ((float)(ratio * image.Width), (float)(ratio * image.Height));
        }

        /// <summary>
        /// The smaller ratio wins, so both limits hold, and a missing limit counts as 1. For
        /// 400x200 with maxWidth 200 and no maxHeight, the ratio is min(0.5, 1) = 0.5, giving
        /// 200x100. With both limits at 800 it is min(2, 4) = 2, giving 800x400, so images can also
        /// be enlarged.
        /// </summary>
        private static double GetImageRatio(int imgWidth, int imgHeight, double? maxWidth, double? maxHeight)
        {

            double widthRatio = 1;
            if (maxWidth != null)
            {
                widthRatio = maxWidth.Value / imgWidth;
            }

            double heightRatio = 1;
            if (maxHeight != null)
            {
                heightRatio = maxHeight.Value / imgHeight;
            }

            return Math.Min(widthRatio, heightRatio);
        }
    }
}
