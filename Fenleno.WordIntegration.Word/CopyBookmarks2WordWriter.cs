/*
 * Copies the content of named bookmarks from a template document into a target document and
 * returns the target as one DOCX stream. Bookmarks are handled in list order. Each one is
 * extracted into its own document, given the template's lists and styles, then inserted into the
 * target at its configured destination. A failure on one bookmark either ends the run with an
 * empty result (Stop) or is logged as a warning before the next bookmark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words;
using NLog;
using Fenleno.WordIntegration.Core;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.WordIntegration.Core.WordWriter;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.WordIntegration.Word
{
    public class CopyBookmarks2WordWriter : IWordWriter<CopyBookmarksContentConfig, Stream>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<Stream> WriteData(CopyBookmarksContentConfig config)
        {
            try
            {
                var templateDoc = new Document(config.TemplateFile);
                var targetDoc = new Document(config.TargetFile);

                foreach (var bookmark in config.Bookmarks)
                {
                    try
                    {
                        // A name not found in the template gives null and is skipped with a
                        // warning under either behaviour, not treated as an error.
                        var bmk = templateDoc.Range.Bookmarks[bookmark.TemplateBookmark];
                        if (bmk == null)
                        {
                            Logger.Warn("Bookmark '{Bookmark}' not found in template file.", bookmark.TemplateBookmark);
                            continue;
                        }

                        var bmkDoc = bmk.ExtractBookmarkToDocument();

                        foreach (var srcList in templateDoc.Lists)
                        {
                            // Template lists missing from the extracted document, matched by
                            // ListId, are copied in so list paragraphs in the extracted content
                            // have definitions to refer to.
                            if (!bmkDoc.Lists.Any(l => l.ListId == srcList.ListId))
                            {
                                bmkDoc.Lists.AddCopy(srcList);
                            }
                        }

                        bmkDoc.CopyStylesFromTemplate(templateDoc);
                        // The template document and the original bookmark are passed along with
                        // the extracted copy; the target bookmark may be null when the config
                        // leaves it out.
                        targetDoc.InsertBookmarkContent(bmkDoc, templateDoc, bmk, bookmark.Destination, bookmark.TargetBookmark);
                    }
                    catch (Exception exception)
                    {
                        if (config.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                        {
                            Logger.Error(exception, "Error copying content for bookmark '{Bookmark}' to location {Destination}. Stopping rule execution because error handling behaviour set to Stop.", bookmark.TemplateBookmark, bookmark.Destination.ToString());
                            // Under Stop, no stream is returned even if earlier bookmarks were
                            // already inserted; the modified target is discarded.
                            return Enumerable.Empty<Stream>();
                        }
                        else
                            Logger.Warn(exception, "Error copying content for bookmark '{Bookmark}' to location {Destination}. Continuing rule execution because error handling behaviour set to Continue.", bookmark.TemplateBookmark, bookmark.Destination.ToString());
                    }

                }

                var stream = new MemoryStream();
                targetDoc.Save(stream, SaveFormat.Docx);
                stream.Seek(0, SeekOrigin.Begin);

                return new[] { stream };
            }
            catch (Exception exception)
            {
                // Failures outside the per-bookmark loop end here, for example a stream that
                // cannot be loaded or a null bookmark list.
                Logger.Error(exception, "Error while executing 'CopyContentFromBookmark' action.");
                return Enumerable.Empty<Stream>();
            }
        }
    }
}
