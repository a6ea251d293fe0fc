/*
 * Builds a Word table from the config's DataTable and puts it in place of a table already in the
 * document that is found under the same name, then returns the document as DOCX in one stream. The
 * table is generated with the grouping, header, indent and numbering options and is titled with
 * TableName. The source stream is copied into a local MemoryStream, which is disposed when the
 * method returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Tables;
using NLog;
using Fenleno.WordIntegration.Core;
using Fenleno.WordIntegration.Core.Enums;
using Fenleno.WordIntegration.Core.WordWriter;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.WordIntegration.Word
{
    public class Table2WordWriter : IWordWriter<InsertTableConfig, Stream>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<Stream> WriteData(InsertTableConfig config)
        {
            try
            {
                using (var wordFile = new MemoryStream())
                {
                    config.WordFile.CopyTo(wordFile);
                    var doc = new Document(wordFile);

                    var table = doc.GenerateWordTable(config.Table, config.GroupByColumn,
                        config.HideGroupByColumn, config.IncludeHeader, config.LeftIndent, config.EnumerateRows, config.EnumerationColumn);
                    table.Title = config.TableName;

                    // The lookup result is null-checked before taking the first match, so no match
                    // and a null result are handled alike.
                    var bookmark = doc.TryGetDocumentTables(new List<string>() { config.TableName })?.FirstOrDefault();
                    if (bookmark?.ParentNode != null)
                    {
                        // The new table is placed just before the found node, which is then
                        // removed, so it takes the old table's place. If nothing is found, or the
                        // node has no parent, this step is skipped.
                        bookmark.ParentNode.InsertBefore(table, bookmark);
                        bookmark.Remove();
                    }

                    var stream = new MemoryStream();
                    doc.Save(stream, SaveFormat.Docx);
                    stream.Seek(0, SeekOrigin.Begin);

                    return new[] { stream };
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Error writing table to document [{DocumentName}]", config.TableName);
                return Enumerable.Empty<Stream>();
            }
        }
    }
}
