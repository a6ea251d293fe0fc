/*
 * Inserts one or more images at a named bookmark of a Word document and returns the document as
 * one DOCX stream. The source stream is first copied into a local MemoryStream, which is loaded as
 * the document and disposed when the method returns. Depending on ReplaceImage, the bookmark's
 * content is cleared and the builder is moved to the bookmark, or the builder starts after the
 * bookmark's end. Each image is sized by the config's GetImageSize and converted from pixels to
 * points before it is inserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Drawing;
using NLog;
using Fenleno.WordIntegration.Core;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.WordIntegration.Core.WordWriter;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.WordIntegration.Word
{
    public class Image2WordWriter : IWordWriter<InsertImageObjectConfig, Stream>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<Stream> WriteData(InsertImageObjectConfig config)
        {
            try
            {
                using (var wordFile = new MemoryStream())
                {
                    // CopyTo starts at the source stream's current position, so the caller's
                    // stream must be positioned at the start of the document.
                    config.WordFile.CopyTo(wordFile);
                    var doc = new Document(wordFile);
                    var builder = new DocumentBuilder(doc);

                    var bookmark = doc.TryGetDocumentBookmarks(new List<string> { config.Bookmark }).FirstOrDefault();
                    // A missing bookmark returns an empty sequence without logging, the same
                    // result a failure gives.
                    if (bookmark == null)
                        return Enumerable.Empty<Stream>();

                    if (config.ReplaceImage)
                    {
                        // The bookmark's existing content is removed before the builder moves to
                        // it, so new images take its place instead of being added after it.
                        bookmark.DeleteBookmarkContent();
                        builder.MoveToBookmark(config.Bookmark);
                    }
                    else
                    {
                        builder.MoveTo(bookmark.BookmarkEnd);
                    }

                    var index = 0;
                    foreach (var imgStream in config.Images)
                    {
                        try
                        {
                            // From the second image on, the builder is moved back to the bookmark
                            // end before each insert.
                            if (index > 0)
                            {
                                builder.MoveTo(bookmark.BookmarkEnd);
                            }
                            // index counts attempts, not successes, so under Continue an image
                            // after a failed first one still starts with the move to the bookmark
                            // end.
                            index++;
                            var size = config.GetImageSize(imgStream);
                            // GetImageSize yields pixels while InsertImage takes points, hence the
                            // conversion; at 96 DPI, 400 pixels become 300 points.
                            builder.InsertImage(imgStream, ConvertUtil.PixelToPoint(size.Width), ConvertUtil.PixelToPoint(size.Height));
                        }
                        catch (Exception exception)
                        {
                            if (config.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                            {
                                Logger.Error(exception, "Error writing image to document [{DocumentName}].  Stopping rule execution because error handling behaviour set to Stop.", config.Bookmark);
                                // Under Stop, images already inserted are discarded together with
                                // the document.
                                return Enumerable.Empty<Stream>();
                            }
                            else
                                Logger.Warn(exception, "Error writing image to document [{DocumentName}]. Continuing rule execution because error handling behaviour set to Continue.", config.Bookmark);
                        }
                    }

                    var stream = new MemoryStream();
                    doc.Save(stream, SaveFormat.Docx);
                    stream.Seek(0, SeekOrigin.Begin);

                    return new[] { stream };
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Error writing image to document [{DocumentName}]", config.Bookmark);
                return Enumerable.Empty<Stream>();
            }
        }
    }
}
