using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Html;
using Aspose.Html.Converters;
using Aspose.Html.Rendering.Image;
using Aspose.Html.Saving;
using Aspose.Html.Dom.Svg;
using Aspose.Html.Rendering;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Helpers
{
    /// <summary>
    /// Helper for converting SVG to PNG using Aspose.HTML.
    /// </summary>
    internal static class SvgConversionHelper
    {
        /// <summary>
        /// Converts SVG stream to PNG stream.
        /// </summary>
        /// <param name="svgStream">Input SVG stream.</param>
        /// <returns>PNG memory stream.</returns>
        public static Stream ConvertToPng(Stream svgStream)
        {
            svgStream.Position = 0;
            // Rewind first, because the caller may have read the stream to its end.
            using var svgDocument = new SVGDocument(svgStream, ".");
            
            // Configure image save options
            var options = new ImageSaveOptions(ImageFormat.Png)
            {
                PageSetup = { PageLayoutOptions = PageLayoutOptions.FitToContentWidth | PageLayoutOptions.FitToContentHeight }
            };

            // Create a stream provider to capture the PNG output
            using var streamProvider = new MemoryStreamProvider();
            
            // Perform conversion
            Converter.ConvertSVG(svgDocument, options, streamProvider);

            // Copy the first generated stream to a separate MemoryStream that we return
            // The returned stream must outlive the using-block
            var result = new MemoryStream();
            var sourceStream = streamProvider.Streams.Count > 0 ? streamProvider.Streams[0] : null;
            // With no output stream the result is an empty PNG stream, not null.
            if (sourceStream != null)
            {
                sourceStream.Position = 0;
                sourceStream.CopyTo(result);
            }
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Simple in-memory stream provider.
        /// </summary>
        private sealed class MemoryStreamProvider : Aspose.Html.IO.ICreateStreamProvider, IDisposable
        {
            /// <summary>
            /// Keeps every stream handed out so all can be disposed together; only the first is
            /// read back.
            /// </summary>
            public List<MemoryStream> Streams { get; } = new();

            public Stream GetStream(string name, string extension)
            {
                var ms = new MemoryStream();
                Streams.Add(ms);
                return ms;
            }

            public Stream GetStream(string name, string extension, int page)
            {
                var ms = new MemoryStream();
                Streams.Add(ms);
                return ms;
            }

            public void ReleaseStream(Stream stream)
            {
                // Streams are managed internally; no further action required here
            }

            public void Dispose()
            {
                foreach (var ms in Streams)
                {
                    ms.Dispose();
                }
            }
        }
    }
}
