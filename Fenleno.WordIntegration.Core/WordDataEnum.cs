/*
 * Enumerates a WordData grid row by row, yielding each row as an object array of its cells along
 * the second dimension. MoveNext advances a cursor that starts at -1 and reports whether the
 * cursor is still inside the first dimension. Current reads the row at the cursor, so it is only
 * meaningful after MoveNext returns true. Reset moves the cursor back before the first row.
 */
using System;
using System.Collections;
using System.Linq;

namespace Fenleno.WordIntegration.Core
{
    /// <summary>
    /// Walks the first dimension of Data and returns one array per position.
    /// </summary>
    public class WordDataEnum : IEnumerator
    {
        private readonly WordData _wordData;
        /// <summary>
        /// -1 places the cursor before the first row, so the first MoveNext lands on row 0.
        /// </summary>
        private int _position = -1;

        public WordDataEnum(WordData data)
        {
            _wordData = data;
        }

        public bool MoveNext()
        {
            _position++;
            // For a grid with 3 rows, calls return true at positions 0, 1 and 2, then false at 3.
            return (_position < _wordData.Data.GetLength(0));
        }

        public void Reset()
        {
            _position = -1;
        }

        // IEnumerator
        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        private object[] Current
        {
            get
            {
                try
                {
                    // Each array holds every value along the second dimension.
                    var indexToUse = 1;
                    var values = Enumerable.Range(0, _wordData.Data.GetLength(indexToUse))
                        .Select(x => _wordData.Data[_position, x])
                        .ToArray();
                    return values;
                }
                catch (IndexOutOfRangeException)
                {
                    // Reading before the first MoveNext or past the end turns the array index
                    // error into the exception IEnumerator callers expect.
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
