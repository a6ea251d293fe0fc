/*
 * Reads tables, textboxes and bookmarks from Word documents into WordData grids. Each public read
 * gets a stream from the subclass through OpenFileForReading, copies it whole into a MemoryStream
 * and passes that buffer to the document helpers, which find items by wildcard. ReadCell is a
 * one-cell call to ReadCellsRange. ReadCellsRange sends each matching table, with its resolved
 * bounds, to ExtractDataFromWord, which checks the bounds and logs how much was extracted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words.Tables;
using NLog;

namespace Fenleno.WordIntegration.Core
{
    public abstract class WordReader : IWordReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Subclasses decide how a filename or wildcard becomes a readable stream; the readers
        /// dispose it after copying.
        /// </summary>
        protected abstract Stream OpenFileForReading(string filenameOrWildcard);

        /// <summary>
        /// Reads a block of cells from every table whose title matches one of the wildcards. Row
        /// and column numbers are 1-based. An unset lastRow falls back to the table's row count,
        /// and an unset lastColumn to the widest row.
        /// </summary>
        public IEnumerable<WordData> ReadCellsRange(string filenameOrWildcard, IEnumerable<string> tableTitleWildcards = null, 
            int? firstRow = null, int? firstColumn = null, int? lastRow = null, int? lastColumn = null, 
            bool columnNamesInFirstRow = true, bool isVertical = true, int increment = 1)
        {
            if (string.IsNullOrEmpty(filenameOrWildcard)) throw new ArgumentNullException(nameof(filenameOrWildcard), "Filename not set.");
            if (tableTitleWildcards == null) throw new ArgumentNullException(nameof(tableTitleWildcards), "Table name is not set.");
            // These checks use lifted nullable comparisons, so an unset bound compares as false
            // and passes; only a bound that is supplied and below 1 fails here.
            if (firstColumn < 1) throw new ArgumentNullException(nameof(firstColumn), "Invalid first column set.");
            if (firstRow < 1) throw new ArgumentNullException(nameof(firstRow), "Invalid first row set.");
            if (lastColumn < 1 && lastColumn < firstColumn) throw new ArgumentNullException(nameof(firstColumn), "Invalid first column set.");
            if (lastRow < 1 && lastRow < firstRow) throw new ArgumentNullException(nameof(firstRow), "Invalid first row set.");

            var dataTables = new List<WordData>();
            // Both streams are disposed when the method returns.
            using var inputStream = this.OpenFileForReading(filenameOrWildcard);
            using var stream = new MemoryStream();
            inputStream.CopyTo(stream);
            
            var tables = stream?.TryGetDocumentTables(tableTitleWildcards);
            // A null table set gives a null result rather than an empty list.
            if (tables == null)
            {
                return null;
            }

            foreach (var table in tables)
            {
                // An unset lastRow becomes the table's row count, and an unset lastColumn becomes
                // the widest row; for example, rows of 3, 5 and 4 cells give 5.
                var totalRows = lastRow ?? table.Rows?.Count;
                var totalColumns = lastColumn ?? table.GetMaxColumns();
                // An unset firstRow or firstColumn is passed as -1, which ExtractDataFromWord
                // rejects with an exception, so callers must supply both. Each table adds one
                // entry, which may be null.
                var dataTable = ExtractDataFromWord(table, filenameOrWildcard, columnNamesInFirstRow, isVertical,
                    increment, firstRow ?? -1, firstColumn ?? -1, totalRows ?? -1, totalColumns ?? -1);
                dataTables.Add(dataTable);
            }

            return dataTables;
        }

        public IEnumerable<WordData> ReadCell(string filename, IEnumerable<string> tableTitleWildcard, int row, int column, 
            bool columnNamesInFirstRow, bool isVertical)
        {
            // The same row and column serve as first and last bound, with the default increment of
            // 1, so each table yields at most a one-cell grid.
            var dataTables = ReadCellsRange(
                filename, 
                tableTitleWildcard, 
                row,
                column, 
                row, 
                column, 
                columnNamesInFirstRow,
                isVertical);
            if (dataTables == null)
            {
                return null;
            }

            var dataTablesList = new List<WordData>();
            foreach (var data in dataTables)
            {
                // Takes the extracted grid of each table, or appends a null when nothing was
                // extracted, so every table contributes one entry to the result.
                if (data != null && data.Rows != 0 && data.Columns != 0)
                {
                    dataTablesList.Add(data);
                    continue;
                }

                Logger.Trace("No data extracted from excel file {File} in cell {Cell}", filename,
                    $"{column}{row}");
                dataTablesList.Add(null);
            }
            return dataTablesList;
        }

        public IEnumerable<WordData> ReadTextbox(string filename, IEnumerable<string> textboxNameWildcard)
        {
            var dataTables = new List<WordData>();
            using var inputStream = this.OpenFileForReading(filename);
            using var stream = new MemoryStream();
            inputStream.CopyTo(stream);

            // A null result from the textbox lookup counts as no textboxes, so the method returns
            // an empty list.
            var textboxes = stream?.TryGetDocumentTextboxes(textboxNameWildcard) ?? Enumerable.Empty<Aspose.Words.Drawing.Shape>();
            foreach (var textbox in textboxes)
            {
                // Each textbox becomes a one-by-one grid named by its alternative text, holding
                // its sanitized, trimmed text at [0, 0].
                var wordData = new WordData(textbox.AlternativeText)
                {
                    [0, 0] = (textbox?.GetText()).Sanitize()?.Trim()
                };
                dataTables.Add(wordData);
            }

            return dataTables;
        }

        public IEnumerable<WordData> ReadBookmark(string filename, IEnumerable<string> bookmarkNameWildcard)
        {
            var dataTables = new List<WordData>();
            using var inputStream = this.OpenFileForReading(filename);
            using var stream = new MemoryStream();
            inputStream.CopyTo(stream);

            var bookmarks = stream?.TryGetDocumentBookmarks(bookmarkNameWildcard) ?? Enumerable.Empty<Aspose.Words.Bookmark>();
            foreach (var bookmark in bookmarks)
            {
                // Bookmarks are stored the same way under the bookmark name, but their text is
                // sanitized without trimming.
                var wordData = new WordData(bookmark.Name)
                {
                    [0, 0] = (bookmark?.Text).Sanitize()
                };
                dataTables.Add(wordData);
            }

            return dataTables;
        }

        /// <summary>
        /// Bounds are 1-based and inclusive. Each must be at least 1, and a table with no rows
        /// collection yields null before TryExtractData builds the grid.
        /// </summary>
        private static WordData ExtractDataFromWord(Table table, string filename, bool columnNamesInFirstRow, 
            bool isVertical, int increment, int startRow, int startColumn, int endRow, int endColumn)
        {
            if (string.IsNullOrEmpty(filename)) throw new ArgumentNullException(nameof(filename), "Filename not set.");
            if (startColumn < 1) throw new ArgumentNullException(nameof(startColumn), "Invalid first column set.");
            if (startRow < 1) throw new ArgumentNullException(nameof(startRow), "Invalid first row set.");
            if (endColumn < 1) throw new ArgumentNullException(nameof(endColumn), "Invalid first column set.");
            if (endRow < 1) throw new ArgumentNullException(nameof(endRow), "Invalid first row set.");
            if (table.Rows == null) return null;

            var dataTable = table.TryExtractData(startRow, startColumn, endRow, endColumn, 
                columnNamesInFirstRow, isVertical, increment);
            
            if (dataTable != null)
            {
                // Cells in the log are the column and row numbers joined together; for example,
                // first row 1 column 1 and last row 3 column 4 show as 11-43.
                Logger.Debug(
                    "Extracted {TotalRows} rows and {TotalColumns} columns of data from range ({FirstCell}-{LastCell}) of table {TableTitle} in file {File}",
                    dataTable.Rows, dataTable.Columns, $"{startColumn}{startRow}", $"{endColumn}{endRow}",
                    table.Title ?? string.Empty, filename);
            }
            else
            {
                Logger.Debug(
                    "Extracted no data from from range ({FirstCell}-{LastCell}) of sheet {TableTitle} in file {File}",
                    $"{startColumn}{startRow}", $"{endColumn}{endRow}", table.Title ?? string.Empty, filename);
            }

            return dataTable;
        }
    }
}
