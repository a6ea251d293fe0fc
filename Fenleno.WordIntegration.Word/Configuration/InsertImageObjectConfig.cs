/*
 * Carries the inputs for inserting images at a bookmark: the document stream, the bookmark name,
 * the image streams, optional size limits, the error behaviour, and whether existing bookmark
 * content is replaced (true by default). It also computes each image's display size. GetImageSize
 * reads the image's pixel dimensions and scales both sides by a single factor from GetImageRatio,
 * so the aspect ratio is kept. A limit that is null, zero or negative is ignored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.WordIntegration.Word.Configuration
{
    public class InsertImageObjectConfig
    {
        public InsertImageObjectConfig(Stream wordFile, string bookmark, List<Stream> images
            , int? maxWidth
            , int? maxHeight
            , ErrorHandlingBehaviour errorHandlingBehaviour
            , bool replaceImage = true)
        {
            WordFile = wordFile;
            Images = images;
            Bookmark = bookmark;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
            ErrorHandlingBehaviour = errorHandlingBehaviour;
            ReplaceImage = replaceImage;
        }

        public Stream WordFile { get; set; }
        public string Bookmark { get; set; }
        public List<Stream> Images { get; set; }
        public int? MaxWidth { get; set; }
        public int? MaxHeight { get; set; }
        public ErrorHandlingBehaviour ErrorHandlingBehaviour { get; set; }
        public bool ReplaceImage { get; set; }

        /// <summary>
        /// Returns the new calculated the image size after the rescale
        /// </summary>
        public Size GetImageSize(Stream image)
        {
            // The decoded image is disposed once its size is read; only its pixel dimensions are
            // used.
            using (var img = Image.FromStream(image))
            {
                var originalSize = img.Size;
                var originalHeight = originalSize.Height;
                var originalWidth = originalSize.Width;
                var ratio = GetImageRatio(originalWidth, originalHeight, MaxWidth, MaxHeight);
                // Casting to int truncates rather than rounds; for example, 333 × 0.4 = 133.2
                // becomes 133.
                int newWidth = (int)(originalSize.Width * ratio);
                int newHeight = (int)(originalSize.Height * ratio);
                return new Size(newWidth, newHeight);
            }
        }

        private static double GetImageRatio(int imgWidth, int imgHeight, double? maxWidth, double? maxHeight)
        {
            double widthRatio = 1;
            double heightRatio = 1;
            if (maxWidth.HasValue && maxWidth.Value > 0)
            {
                // Example: a 1000×500 image with MaxWidth 400 and MaxHeight 300 gives a width
                // ratio of 0.4 and a height ratio of 0.6.
                widthRatio = (double)maxWidth.Value / imgWidth;
            }
            if (maxHeight.HasValue && maxHeight.Value > 0)
            {
                heightRatio = (double)maxHeight.Value / imgHeight;
            }

            // The smaller ratio wins, so the example above yields 0.4 and a 400×200 size, within
            // both limits. With only one limit the factor never exceeds 1, because the unset
            // side's ratio stays 1. Only when both limits exceed the image is it enlarged: 200×100
            // with limits 400 and 300 gives min(2, 3) = 2, so 400×200.
            return Math.Min(widthRatio, heightRatio);
        }
    }
}
