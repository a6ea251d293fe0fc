/*
 * Writes configured string values into an Excel workbook read from a stream, covering page headers
 * and footers, the top-left cell of named ranges, and cells addressed by row and column letter,
 * and returns the result as a new MemoryStream at position 0. WriteData returns null for empty
 * input; PopulateCellValues then sends .xls files to PopulateCellsForOldFormats and all other
 * files to PopulateCells. PopulateCellsForOldFormats first copies the input into a seekable
 * MemoryStream, while PopulateCells reads the stream directly and disposes it. Both walk the
 * configs in order, skip any config whose current value already equals the new one, and throw on a
 * missing range or a config that names no target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MFiles.VAF.Common;
using NLog;
using Aspose.Cells;
using System.Linq;
using Fenleno.ExcelIntegration.Core;

namespace Fenleno.ExcelIntegration.Excel
{
    /// <summary>
    /// Used to write data from M-Files metadata card to Excel file
    /// </summary>
    public class MFiles2ExcelWriter : IMFilesWriter<Stream>
    {
        /// <summary>
        /// Shared logger, used only for Debug messages when a value is left unchanged.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Object version that WriteData passes to PopulateCellValues; the values written come from
        /// the configs.
        /// </summary>
        public ObjVerEx Obj { get; set; }

        public MFiles2ExcelWriter(ObjVerEx obj)
        {
            this.Obj = obj;
        }

        /// <summary>
        /// Returns null without touching the stream when the file name is null or empty, the stream
        /// is null, or there are no configs.
        /// </summary>
        public Stream WriteData(Stream file, string filename, List<CellObjectConfig> cellConfigs)
        {
            if (string.IsNullOrEmpty(filename) || file == null || !cellConfigs.Any())
                return null;

            return PopulateCellValues(Obj, file, filename, cellConfigs);
        }

        /// <summary>
        /// The extension match is exact, so only a lowercase ".xls" takes the old-format path;
        /// ".xlsx", ".xlsm" and every other name go to PopulateCells.
        /// </summary>
        public Stream PopulateCellValues(ObjVerEx obj, Stream file, string filename, List<CellObjectConfig> cellConfigs)
        {
            if (Path.GetExtension(filename) == ".xls"){
                return PopulateCellsForOldFormats(cellConfigs, file, filename);
            }
            else{
                return PopulateCells(cellConfigs, file, filename);
            }
        }

        /// <summary>
        /// The using block disposes the caller's stream when this method returns or throws; the
        /// result is saved into a separate MemoryStream, so that disposal does not affect it.
        /// </summary>
        private static Stream PopulateCells(List<CellObjectConfig> cellConfigs, Stream file, string fileName)
        {
            using (file)
            {
                var sourceWorkbook = new Workbook(file);

                foreach (var config in cellConfigs)
                {
                    // Header & footer configs
                    if (!string.IsNullOrEmpty(config.HeaderFooter))
                    {
                        // HeaderFooter is checked first, so a config with it set is handled as a
                        // header or footer even if RangeName or Row is also set. Position must
                        // have a value, because a null Position makes Nullable.Value throw
                        // InvalidOperationException.
                        var sheet = sourceWorkbook.Worksheets?[config.Sheet];
                        var pageSetup = sheet?.PageSetup;

                        var headerFooterValue = "";
                        // Only the exact string "Header" selects the header; any other non-empty
                        // value, such as "Footer" or "header", writes the footer section instead.
                        if (config.HeaderFooter == "Header")
                        {
                            headerFooterValue = pageSetup.GetHeader(config.Position.Value);
                            if (headerFooterValue == config.Value)
                            {
                                Logger.Debug("Header value won't be set, because current value [{Current}] is the same as the new value [{NewValue}]", headerFooterValue, config.Value);
                                continue;
                            }

                            pageSetup.SetHeader(config.Position.Value, config.Value);
                        }
                        else
                        {
                            headerFooterValue = pageSetup.GetFooter(config.Position.Value);
                            if (headerFooterValue == config.Value)
                            {
                                Logger.Debug("Footer value won't be set, because current value [{Current}] is the same as the new value [{NewValue}]", headerFooterValue, config.Value);
                                continue;
                            }

                            pageSetup.SetFooter(config.Position.Value, config.Value);
                        }
                    }
                    else
                    {
                        // Cell configs
                        var cellValue = "";
                        // RangeName takes precedence over Row and Column when both are given.
                        if (!string.IsNullOrEmpty(config.RangeName)) // config by range
                        {
                            // Named Range
                            var namedRange = sourceWorkbook.Worksheets?.GetRangeByName(config.RangeName);

                            if (namedRange == null)
                            {
                                throw new ArgumentException("Specified range [{RangeName}] does not exist.", config.RangeName);
                            }
                            var sheet = namedRange.Worksheet;

                            // Get cell value
                            cellValue = namedRange[0, 0].GetStringValue(CellValueFormatStrategy.None);
                            // Only the top-left cell [0,0] of the named range is read and written,
                            // whatever the size of the range. CellValueFormatStrategy.None
                            // compares the raw string rather than the formatted display text.
                            if (cellValue == config.Value)
                            {
                                Logger.Debug("Cell value won't be set, because current value [{Current}] is the same as the new value [{NewValue}]", cellValue, config.Value);
                                continue;
                            }

                            // Set new key cell value
                            namedRange[0, 0].PutValue(config.Value);
                        }
                        else if (config.Row.HasValue && !string.IsNullOrEmpty(config.Column)) // config by column and row
                        {
                            // Row is used as a zero-based index, and CellsHelper.ColumnNameToIndex
                            // turns the letter into an index, so Row 4 with Column "C" addresses
                            // Cells[4, 2], which Excel shows as C5.
                            var sheet = sourceWorkbook.Worksheets?[config.Sheet];
                            var row = config.Row.Value;
                            var column = CellsHelper.ColumnNameToIndex(config.Column);

                            // Get sheet cell
                            cellValue = sheet.Cells[row, column].GetStringValue(CellValueFormatStrategy.None);
                            if (cellValue == config.Value)
                            {
                                Logger.Debug("Cell value won't be set, because current value [{Current}] is the same as the new value [{NewValue}]", cellValue,config.Value);
                                continue;
                            }

                            // Populate cell with value
                            sheet.Cells[row, column].PutValue(config.Value);
                        }
                        else
                        {
                            // Reached when a config has no HeaderFooter, no RangeName, and lacks
                            // either Row or Column; the exception stops the whole batch, and
                            // nothing is saved.
                            throw new ArgumentException("Either rangeName or (sheet, row, column) must be specified.");
                        }
                    }
                }

                // Modified file is returned in the form of Stream object
                var memoryStream = new MemoryStream();
                // The save format follows the file's own extension, so an .xlsm keeps its format;
                // an unsupported extension throws here after all edits have been made.
                var fileExtension = Path.GetExtension(fileName).TrimStart('.');
                var saveFormat = GetSaveFormatFromExtension(fileExtension);
                sourceWorkbook.Save(memoryStream, saveFormat);
                memoryStream.Position = 0;
                return memoryStream;
            }
        }

        /// <summary>
        /// Handles configs the same way as PopulateCells, but first copies the input into a
        /// MemoryStream so that the workbook loads from a seekable stream; the caller's stream is
        /// read but not disposed here.
        /// </summary>
        private static Stream PopulateCellsForOldFormats(List<CellObjectConfig> cellConfigs, Stream file, string fileName)
        {
            // Copy the original stream to a seekable MemoryStream
            using (MemoryStream seekableStream = new MemoryStream())
            {
                // Ensure the stream's position is at the beginning before copying
                seekableStream.Seek(0, SeekOrigin.Begin);
                // CopyTo reads from the input's current position, so any bytes before that
                // position are not copied; the copy is then rewound so Workbook reads it from the
                // start.
                file.CopyTo(seekableStream);
                seekableStream.Position = 0;

                // Use the seekable MemoryStream with the Workbook
                var sourceWorkbook = new Workbook(seekableStream);


                // This loop repeats the PopulateCells rules case for case, so any change to those
                // rules needs to be mirrored in both methods.
                foreach (var config in cellConfigs)
                {
                    // Header & footer configs
                    if (!string.IsNullOrEmpty(config.HeaderFooter))
                    {
                        var sheet = sourceWorkbook.Worksheets?[config.Sheet];
                        var pageSetup = sheet?.PageSetup;

                        var headerFooterValue = "";
                        // As in PopulateCells, only the exact "Header" selects the header, and
                        // every other non-empty value writes the footer.
                        if (config.HeaderFooter == "Header")
                        {
                            headerFooterValue = pageSetup.GetHeader(config.Position.Value);
                            if (headerFooterValue == config.Value)
                            {
                                Logger.Debug("Header value won't be set, because current value [{Current}] is the same as the new value [{NewValue}]", headerFooterValue, config.Value);
                                continue;
                            }

                            pageSetup.SetHeader(config.Position.Value, config.Value);
                        }
                        else
                        {
                            headerFooterValue = pageSetup.GetFooter(config.Position.Value);
                            if (headerFooterValue == config.Value)
                            {
                                Logger.Debug("Footer value won't be set, because current value [{Current}] is the same as the new value [{NewValue}]", headerFooterValue, config.Value);
                                continue;
                            }

                            pageSetup.SetFooter(config.Position.Value, config.Value);
                        }
                    }
                    else
                    {
                        // Cell configs
                        var cellValue = "";
                        // RangeName takes precedence over Row and Column, and only cell [0,0] of
                        // the range is compared and overwritten.
                        if (!string.IsNullOrEmpty(config.RangeName)) // config by range
                        {
                            // Named Range
                            var namedRange = sourceWorkbook.Worksheets?.GetRangeByName(config.RangeName);

                            if (namedRange == null)
                            {
                                throw new ArgumentException("Specified range [{RangeName}] does not exist.", config.RangeName);
                            }
                            var sheet = namedRange.Worksheet;

                            // Get cell value
                            cellValue = namedRange[0, 0].GetStringValue(CellValueFormatStrategy.None);
                            if (cellValue == config.Value)
                            {
                                Logger.Debug("Cell value won't be set, because current value [{Current}] is the same as the new value [{NewValue}]", cellValue, config.Value);
                                continue;
                            }

                            // Set new key cell value
                            namedRange[0, 0].PutValue(config.Value);
                        }
                        else if (config.Row.HasValue && !string.IsNullOrEmpty(config.Column)) // config by column and row
                        {
                            // Same addressing as PopulateCells: a zero-based Row and a column
                            // letter converted to an index.
                            var sheet = sourceWorkbook.Worksheets?[config.Sheet];
                            var row = config.Row.Value;
                            var column = CellsHelper.ColumnNameToIndex(config.Column);

                            // Get sheet cell
                            cellValue = sheet.Cells[row, column].GetStringValue(CellValueFormatStrategy.None);
                            if (cellValue == config.Value)
                            {
                                Logger.Debug("Cell value won't be set, because current value [{Current}] is the same as the new value [{NewValue}]", cellValue,config.Value);
                                continue;
                            }

                            // Populate cell with value
                            sheet.Cells[row, column].PutValue(config.Value);
                        }
                        else
                        {
                            // Thrown when neither a range nor both Row and Column are given;
                            // earlier edits are discarded because nothing has been saved yet.
                            throw new ArgumentException("Either rangeName or (sheet, row, column) must be specified.");
                        }
                    }
                }

                // Modified file is returned in the form of Stream object
                var memoryStream = new MemoryStream();
                var fileExtension = Path.GetExtension(fileName).TrimStart('.');
                var saveFormat = GetSaveFormatFromExtension(fileExtension);
                sourceWorkbook.Save(memoryStream, saveFormat);
                memoryStream.Position = 0;
                return memoryStream;
            }
        }

        /// <summary>
        /// Same mapping as in Excel2ExcelWriter: xls, xlsx and xlsm in any letter case are
        /// accepted, and anything else throws NotSupportedException.
        /// </summary>
        private static SaveFormat GetSaveFormatFromExtension(string fileExtension)
        {
            switch (fileExtension.ToLower())
            {
                case "xls":
                    return SaveFormat.Excel97To2003;
                case "xlsx":
                    return SaveFormat.Xlsx;
                case "xlsm":
                    return SaveFormat.Xlsm;
                default:
                    throw new NotSupportedException("Unsupported file format.");
            }
        }

    }
}
