/*
 * Declares the read operations for Word documents: each picks tables, textboxes or bookmarks by
 * wildcard and returns their contents as WordData grids, one per matched item.
 */
using System.Collections.Generic;

namespace Fenleno.WordIntegration.Core
{
    public interface IWordReader
    {
        IEnumerable<WordData> ReadCellsRange(string filenameOrWildcard,
            IEnumerable<string> tableTitleWildcards = null,
            int? firstRow = null, int? firstColumn = null, int? lastRow = null, int? lastColumn = null,
            bool columnNamesInFirstRow = true, bool isVertical = true, int increment = 1);
        /// <summary>
        /// Reads a single cell, addressed by row and column, from each matching table.
        /// </summary>
        IEnumerable<WordData> ReadCell(string filename, IEnumerable<string> tableTitleWildcards, 
            int row, int column, bool columnNamesInFirstRow=true, bool isVertical = true);
        IEnumerable<WordData> ReadTextbox(string filename, IEnumerable<string> textboxNameWildcards);
        IEnumerable<WordData> ReadBookmark(string filename, IEnumerable<string> bookmarkNameWildcards);
    }
}
