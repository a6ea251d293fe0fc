/*
 * Bundles what is needed to write into a Word document: the file as a stream and a name, an
 * identifier, a target, a format, and a row and cell position. The constructor turns the position
 * from one-based input into zero-based storage.
 */
using System.IO;
using Fenleno.WordIntegration.Core.WordWriter;

namespace Fenleno.WordIntegration.MFiles.Configuration
{
    public class MFiles2WordWriterConfiguration
    {

        public Stream WordFileStream { get; set; }
        public string WordFilename { get; set; }
        public string WordIdentifier { get; set; }
        public int WordRow { get; set; }
        public int WordCell { get; set; }
        public WordTarget WordTarget { get; set; }
        public WordFormat WordFormat { get; set; }

        public MFiles2WordWriterConfiguration(Stream wordFileStream, string wordFilename, string wordIdentifier,
            WordTarget wordTarget, WordFormat wordFormat, int wordRow = 1, int wordCell = 1)
        {
            WordFileStream = wordFileStream;
            WordFilename = wordFilename;
            WordFormat = wordFormat;
            WordIdentifier = wordIdentifier;
            WordTarget = wordTarget;

            // Example: wordRow 3 is stored as 2 and the default 1 as 0; a passed 0 also stays 0,
            // so 0 and 1 select the same row, and likewise for the cell.
            WordRow = wordRow == 0 ? 0 : wordRow - 1;
            WordCell = wordCell == 0 ? 0 : wordCell - 1;
        }
    }
}
