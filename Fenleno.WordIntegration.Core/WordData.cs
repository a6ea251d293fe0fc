/*
 * Holds values read from one Word source as an object grid plus a header array, under the source's
 * name. The vertical flag decides whether Data is stored rows-first or columns-first, and the
 * indexer hides this so its first index always runs along Rows.
 */
using System;
using System.Collections;
using NLog;

namespace Fenleno.WordIntegration.Core
{
    public class WordData : IEnumerable
    {
        public WordData(string name, int rows = 1, int columns = 1, int increment = 1, bool isVertical = false)
        {
            this.SourceName = name;
            this.Rows = rows;
            this.Columns = columns;
            // When not vertical, Data is sized [Columns, Rows]; for example, 2 rows and 3 columns
            // give a 3 by 2 array.
            Data = !isVertical ? new object[Columns,Rows] : new object[Rows, Columns];
            IsVertical = isVertical;
            // There is one header slot per column in horizontal layout and one per row in vertical
            // layout.
            Headers = !isVertical ? new object[Columns] : new object[Rows];
            Increment = increment;
        }

        public string SourceName;
        public object[,] Data;
        public int Columns;
        public int Rows;

        public readonly bool IsVertical;
        public readonly object[] Headers;
        public readonly int Increment;

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public object this[int x, int y] 
        {
            get
            {
                try
                {
                    // The getter logs and returns null for out-of-range indexes, while the setter
                    // lets the array exception through.
                    return IsVertical ? Data[x, y] : Data[y, x];
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Cannot retrieve word data on indexed by [{IndexX}][{IndexY}]", x, y);
                    return null;
                }
            }
            set
            {
                if (IsVertical)
                {
                    Data[x, y] = value;
                }
                else
                {
                    Data[y, x] = value;
                }
            }
        }

        public void Clear()
        {
            // Data is rebuilt from the counts held before the reset, then Rows becomes 0 so that
            // Add fills from the top.
            Data = new object[Rows, Columns];
            Columns = 1;
            Rows = 0;
        }

        public void Add(object data)
        {
            // Add writes into column 0 of the next row, so Data's first dimension must exceed the
            // current Rows.
            Data[Rows, 0] = data;
            Rows++;
        }

        public void AddHeaders(object data, int idx)
        {
            // Indexes past the end of Headers are dropped silently.
            if (idx >= Headers.GetLength(0))
            {
                return;
            }
            Headers[idx] = data;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private WordDataEnum GetEnumerator()
        {
            return new WordDataEnum(this);
        }
    }
}
