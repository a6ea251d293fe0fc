/*
 * Fills one spot in a Word template with data and returns the result as a single DOCX stream.
 * WriteData copies the configured template into memory and loads it with Aspose.Words. It then
 * calls MoveToTargetAndDelete to clear the target table cell, textbox or bookmark named in the
 * configuration and to place the DocumentBuilder there. Unless the format is ExcelDashboard, it
 * writes the strings at that position and saves the document. Any lookup or write failure is
 * logged and yields an empty sequence instead of a stream.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Fenleno.WordIntegration.Core;
using Fenleno.WordIntegration.Core.WordWriter;
using Fenleno.WordIntegration.MFiles.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Fenleno.WordIntegration.MFiles
{
    /// <summary>
    /// Class MFiles2WordWriter.
    /// </summary>
    public class MFiles2WordWriter : IWordWriter<IEnumerable<string>, Stream>
    {
        /// <summary>
        /// Set once by the constructor and read on each WriteData call; the configuration supplies
        /// the template stream, target kind, identifier, indices and format.
        /// </summary>
        private Vault Vault { get; }
        private MFiles2WordWriterConfiguration Configuration { get; }
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Instantiates a new instance of the <see cref="MFiles2WordWriter" /> class.
        /// </summary>
        /// <param name="configuration">word template file / <see cref="MFiles2WordWriterConfiguration"/></param>
        public MFiles2WordWriter(Vault vault, MFiles2WordWriterConfiguration configuration)
        {
            Vault = vault;
            Configuration = configuration;
        }

        /// <inheritdoc/>
        public IEnumerable<Stream> WriteData(IEnumerable<string> data)
        {
            try
            {
                using (var wordStream = new MemoryStream())
                {
                    // The template is copied into a private buffer and rewound so the Document
                    // loads from position 0 of a seekable stream.
                    Configuration.WordFileStream.CopyTo(wordStream);
                    wordStream.Seek(0, SeekOrigin.Begin);

                    var document = new Document(wordStream);
                    var targetWord = new DocumentBuilder(document);

                    // Must run before writing, because the builder's cursor is only moved into the
                    // cleared target here; an ArgumentException from a missing target falls to the
                    // catch below.
                    MoveToTargetAndDelete(Configuration, document, targetWord);

                    var success = true;

                    /* WordFormat.ExcelDashboard needs only bookmark and no text to be added
                    */
                    if (Configuration.WordFormat != WordFormat.ExcelDashboard)
                    {
                        // For ExcelDashboard, success stays true, so the document is saved with
                        // the target emptied but no text added.
                        success = targetWord.TryWriteData(Configuration.WordFormat, data);
                    }

                    if (!success)
                    {
                        Logger.Warn("Writing data in {WordFileName} failed", Configuration.WordFilename);
                        return Enumerable.Empty<Stream>();
                    }

                    // Created outside the using block so it outlives the method; the caller owns
                    // and must dispose the returned stream.
                    var outputStream = new MemoryStream();
                    document.Save(outputStream, SaveFormat.Docx);

                    // Rewound so the caller reads the saved DOCX from its start rather than from
                    // the end left by Save.
                    outputStream.Seek(0, SeekOrigin.Begin);

                    return new[] { outputStream };
                }
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown, so callers see a failed lookup, load or save only
                // as an empty result.
                Logger.Error(e, "Error writing data to document [{DocumentName}]", Configuration.WordFilename);
                return Enumerable.Empty<Stream>();
            }
        }

        /// <exception cref="ArgumentException"></exception>
        private static void MoveToTargetAndDelete(MFiles2WordWriterConfiguration config, Document document, DocumentBuilder documentBuilder)
        {
            // Each branch looks up the target by WordIdentifier, throws if it is absent, clears
            // its content, and then positions the builder, except for ExcelDashboard.
            switch (config.WordTarget)
            {
                case WordTarget.Table:

                    // WordRow and WordCell index the cell inside the table found by
                    // WordIdentifier; a null result means that table or index did not resolve.
                    var tableCell = document.TryGetDocumentTableCell(new[] { config.WordIdentifier }, config.WordRow, config.WordCell);
                    if (tableCell == null)
                    {
                        throw new ArgumentException($"Failed to fetch cell in table {config.WordIdentifier} with index [{config.WordRow}][{config.WordCell}]");
                    }

                    tableCell.DeleteCellContent();

                    /* WordFormat.ExcelDashboard needs only bookmark and no text to be added
                    */
                    if (config.WordFormat != WordFormat.ExcelDashboard)
                    {
                        // The cursor goes to the cell's last paragraph, where the later write
                        // inserts the data.
                        documentBuilder.MoveTo(tableCell.LastParagraph);
                    }
                    break;
                case WordTarget.Textbox:

                    Shape textbox = document.TryGetDocumentTextboxes(new[] { config.WordIdentifier })?.FirstOrDefault();
                    if (textbox == null)
                    {
                        throw new ArgumentException("Failed to fetch textbox " + config.WordIdentifier);
                    }

                    textbox.DeleteShapeContent();

                    /* WordFormat.ExcelDashboard needs only bookmark and no text to be added
                    */
                    if (config.WordFormat != WordFormat.ExcelDashboard)
                    {
                        documentBuilder.MoveTo(textbox.LastParagraph);
                    }
                    break;
                case WordTarget.Bookmark:

                    Bookmark bookmark = document.TryGetDocumentBookmarks(new[] { config.WordIdentifier })?.FirstOrDefault();
                    if (bookmark == null)
                    {
                        throw new ArgumentException("Failed to fetch bookmark " + config.WordIdentifier);
                    }

                    bookmark.DeleteBookmarkContent();

                    /* WordFormat.ExcelDashboard needs only bookmark and no text to be added
                    */
                    if (config.WordFormat != WordFormat.ExcelDashboard)
                    {
                        // The cursor is placed at the bookmark by name, and Writeln adds a
                        // paragraph break there before any data is written.
                        documentBuilder.MoveToBookmark(config.WordIdentifier);
                        documentBuilder.Writeln();
                    }
                    break;
                default:
                    // Any WordTarget value other than Table, Textbox or Bookmark is rejected.
                    throw new ArgumentException($"Cannot found {config.WordTarget} in word file.");
            }
        }
    }
}
