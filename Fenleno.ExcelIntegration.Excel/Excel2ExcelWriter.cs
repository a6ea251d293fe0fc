/*
 * Copies Excel content between workbooks with Aspose.Cells and returns the changed target as a new
 * MemoryStream rewound to position 0. WriteData checks its inputs and passes a list of configs to
 * CopyContentFromSourceToTarget. For each config, that method either copies a named range, after
 * resizing the target range through ResizeTargetRange, or copies a whole worksheet.
 * CopyRangeFromSourceToTarget and CopySheetFromSourceToTarget instead open both files from M-Files
 * object versions through OpenFileForReading and GetObjectFile, and take the save format from the
 * name of the file actually found. GetSaveFormatFromExtension maps the target extension to an
 * Aspose save format and rejects any other extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Aspose.Cells;
using Fenleno.VAF.Helpers.Extensions;
using System.Drawing.Drawing2D;
using Fenleno.VAF.Helpers.Helpers;
using MFilesAPI.Extensions;
using Fenleno.ExcelIntegration.Core;

namespace Fenleno.ExcelIntegration.Excel
{
    /// <summary>
    /// Used to copy content from Excel to Excel file
    /// </summary>
    public class Excel2ExcelWriter : IExcelContentWriter<Stream>
    {
        /// <summary>
        /// Shared logger used only by OpenFileForReading, to report a missing file or a file about
        /// to be opened.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Object versions that WriteData passes to CopyContentFromSourceToTarget; the copy itself
        /// works only on the given streams.
        /// </summary>
        public ObjVerEx SourceObject { get; set; }
        public ObjVerEx TargetObject { get; set; }

        public Excel2ExcelWriter(ObjVerEx sourceObject, ObjVerEx targetObject)
        { 
            this.SourceObject = sourceObject;
            this.TargetObject = targetObject;
        }

        /// <summary>
        /// Returns null instead of throwing when either stream is null, either file name is null or
        /// empty, or the config list is empty, so a null result means no copy was attempted.
        /// </summary>
        public Stream WriteData(Stream sourceFile, Stream targetFile, string sourceFilename, string targetFilename, List<CopyContentObjectConfig> copyContentConfigs)
        {
            if (sourceFile == null || targetFile == null || string.IsNullOrEmpty(sourceFilename) || string.IsNullOrEmpty(targetFilename) || !copyContentConfigs.Any())
                return null;

            return CopyContentFromSourceToTarget(SourceObject, TargetObject, sourceFile, targetFile, sourceFilename, targetFilename, copyContentConfigs);
        }

        /// <summary>
        /// Both workbooks are loaded once, and every config is applied in list order to the same
        /// target workbook, so a later config sees the rows that an earlier one inserted or
        /// deleted. A missing range or sheet throws and nothing is saved. The result goes to a
        /// fresh MemoryStream rather than back into targetFile.
        /// </summary>
        public Stream CopyContentFromSourceToTarget(ObjVerEx sourceObj, ObjVerEx targetObj, Stream sourceFile, Stream targetFile, string sourceFilename, string targetFilename, List<CopyContentObjectConfig> configs)
        {
            var sourceWorkbook = new Workbook(sourceFile);
            var targetWorkbook = new Workbook(targetFile);

            foreach (var config in configs)
            {
                // A non-empty RangeName selects named-range mode; otherwise the config is a
                // whole-sheet copy keyed by Sheet.
                if (!string.IsNullOrEmpty(config.RangeName))
                {
                    var sourceRange = sourceWorkbook.Worksheets?.GetRangeByName(config.RangeName);
                    if (sourceRange == null)
                    {
                        throw new ArgumentException("Source range does not exist.");
                    }

                    // The ?? falls back only when TargetRangeName is null; an empty string is
                    // passed on unchanged.
                    var targetRangeName = config.TargetRangeName ?? config.RangeName;
                    var targetRange = targetWorkbook.Worksheets?.GetRangeByName(targetRangeName);
                    if (targetRange == null)
                    {
                        throw new ArgumentException("Target range does not exist.");
                    }

                    // Sheets are fetched again by name from each workbook so that their cell
                    // collections can be null-checked before anything is changed.
                    var sourceSheet = sourceWorkbook.Worksheets?[sourceRange.Worksheet.Name];
                    var targetSheet = targetWorkbook.Worksheets?[targetRange.Worksheet.Name];

                    if (sourceSheet?.Cells == null || targetSheet?.Cells == null)
                    {
                        throw new InvalidOperationException("Failed to access source or target worksheet cells.");
                    }

                    // Resizing before Copy gives the target the same row and column count as the
                    // source; Copy then fills it with the source content.
                    targetRange = ResizeTargetRange(sourceRange, targetRangeName, targetRange, targetSheet);

                    targetRange.Copy(sourceRange);
                }
                else
                {
                    var sourceSheet = sourceWorkbook.Worksheets?[config.Sheet];
                    // As with ranges, TargetSheet falls back to Sheet only when it is null, so by
                    // default the sheet is copied onto the sheet of the same name in the target.
                    var targetSheetName = config.TargetSheet ?? config.Sheet;
                    var targetSheet = targetWorkbook.Worksheets?[targetSheetName];

                    if (sourceSheet?.Cells == null || targetSheet?.Cells == null)
                    {
                        throw new InvalidOperationException("Failed to access source or target worksheet cells.");
                    }

                    targetSheet.Copy(sourceSheet);
                }
            }

            var memoryStream = new MemoryStream();
            // Path.GetExtension keeps the dot, so the dot is trimmed: "Budget.XLSX" gives "XLSX",
            // which GetSaveFormatFromExtension lower-cases to choose Xlsx.
            var fileExtension = Path.GetExtension(targetFilename).TrimStart('.');
            var saveFormat = GetSaveFormatFromExtension(fileExtension);
            targetWorkbook.Save(memoryStream, saveFormat);
            // Rewound so the caller reads the saved workbook from the start.
            memoryStream.Position = 0;

            return memoryStream;
        }

        /// <summary>
        /// Resizes the target range to match the source range, considering only the number of rows and columns.
        /// </summary>
        private static Range ResizeTargetRange(Range sourceRange, string targetRangeName, Range targetRange, Worksheet targetSheet)
        {
            // Example with 3 columns on both sides: a 5-row target and an 8-row source give
            // targetRows 8, so 3 rows are inserted just below the target and the range is rebuilt
            // as 8x3; the second block then finds equal counts and does nothing. A 5-row target
            // and a 3-row source skip the first block, and the second deletes 2 rows starting at
            // FirstRow + 3.
            var targetRows = Math.Max(targetRange.RowCount, sourceRange.RowCount); 

            // If target range is shorter, insert additional rows
            if (targetRange.RowCount < sourceRange.RowCount || 
                targetRange.ColumnCount < sourceRange.ColumnCount)
            {
                // Only rows are ever inserted; a column shortfall alone gives 0 here and just
                // widens the range over existing cells. If columns trigger this block while the
                // target has more rows, the range is rebuilt at the source row count, so the
                // second block finds equal counts and deletes no rows.
                int rowsToInsert = targetRows - targetRange.RowCount;
                if (rowsToInsert > 0)
                {
                    // Inserting directly after the last row of the range pushes the cells below it
                    // down instead of overwriting them.
                    targetSheet.Cells.InsertRows(targetRange.FirstRow + targetRange.RowCount, rowsToInsert);
                }

                // Recreate the target range to ensure it covers the required rows and columns
                targetRange = targetSheet.Cells.CreateRange(
                    targetRange.FirstRow, targetRange.FirstColumn,
                    sourceRange.RowCount, sourceRange.ColumnCount);

                // Reaasign the name to the new range
                targetRange.Name = targetRangeName;
            }

            if (targetRange.RowCount > sourceRange.RowCount || 
                targetRange.ColumnCount > sourceRange.ColumnCount)
            {
                int rowsToDelete = targetRange.RowCount - sourceRange.RowCount;
                if (rowsToDelete > 0)
                {
                    // Deletion starts at the first row past the source height, so the top rows of
                    // the target stay in place and content below the range moves up.
                    targetSheet.Cells.DeleteRows(targetRange.FirstRow + sourceRange.RowCount, rowsToDelete);
                }

                // Recreate the target range
                targetRange = targetSheet.Cells.CreateRange(
                    targetRange.FirstRow, targetRange.FirstColumn,
                    sourceRange.RowCount, sourceRange.ColumnCount
                );

                // Reaasign the name to the new range
                targetRange.Name = targetRangeName;
            }

            // The returned range may be a new object, and the caller replaces its own reference
            // with it.
            return targetRange;
        }


        /// <summary>
        /// Unlike CopyContentFromSourceToTarget, this method clears the target range's content
        /// while keeping its styles, and only enlarges the range. It never shrinks the range or
        /// inserts rows, so a larger source just spans more of the existing cells.
        /// </summary>
        public Stream CopyRangeFromSourceToTarget(ObjVerEx sourceObj, ObjVerEx targetObj, string sourceFilename, string targetFilename, string sourceRangeName, string targetRangeName)
        {
            // File names may be wildcards; the out parameters receive the names of the files
            // actually matched, and those names decide the save format. Both vault streams are
            // disposed at the end of the using block, after the workbook has been saved into
            // memory.
            using (var sourceFile = OpenFileForReading(sourceObj, sourceFilename, out var sourceDummyFileName))
            using (var targetFile = OpenFileForReading(targetObj, targetFilename, out var targetDummyFileName))
            {
                var sourceWorkbook = new Workbook(sourceFile);
                var targetWorkbook = new Workbook(targetFile);

                var sourceRange = sourceWorkbook.Worksheets?.GetRangeByName(sourceRangeName);
                if (sourceRange == null)
                {
                    throw new ArgumentException("Source range does not exist.");
                }

                var targetRange = targetWorkbook.Worksheets?.GetRangeByName(targetRangeName);
                if (targetRange == null)
                {
                    throw new ArgumentException("Target range does not exist.");
                }

                var sourceSheet = sourceWorkbook.Worksheets?[sourceRange.Worksheet.Name];
                var targetSheet = targetWorkbook.Worksheets?[targetRange.Worksheet.Name];

                if (sourceSheet?.Cells == null || targetSheet?.Cells == null)
                {
                    throw new InvalidOperationException("Failed to access source or target worksheet cells.");
                }

                // Clearing before the copy leaves any cells of a larger target that the source
                // does not reach empty rather than holding their old values.
                ClearRange(targetRange);

                // Automatically enlarge the target range if needed
                if (targetRange.RowCount < sourceRange.RowCount || targetRange.ColumnCount < sourceRange.ColumnCount)
                {
                    targetRange = targetSheet.Cells.CreateRange(
                        targetRange.FirstRow, targetRange.FirstColumn,
                        sourceRange.RowCount, sourceRange.ColumnCount
                    );
                }

                targetRange.Copy(sourceRange);

                var memoryStream = new MemoryStream();
                var fileExtension = Path.GetExtension(targetDummyFileName).TrimStart('.');
                var saveFormat = GetSaveFormatFromExtension(fileExtension);
                // targetRange.Worksheet.Workbook is the target workbook loaded above, so this
                // saves the same object that was changed.
                targetRange.Worksheet.Workbook.Save(memoryStream, saveFormat);
                memoryStream.Position = 0;

                return memoryStream;
            }
        }

        /// <summary>
        /// Sheets are looked up directly on the vault streams through TryGetWorksheet. The target
        /// sheet's cells are cleared before the copy, and the workbook that owns the target sheet
        /// is the one saved.
        /// </summary>
        public Stream CopySheetFromSourceToTarget(ObjVerEx sourceObj, ObjVerEx targetObj, string sourceFilename, string targetFilename, string sourceSheetName, string targetSheetName)
        {
            using (var sourceFile = OpenFileForReading(sourceObj, sourceFilename, out var sourceDummyFileName))
            using (var targetFile = OpenFileForReading(targetObj, targetFilename, out var targetDummyFileName))
            {
                var sourceSheet = sourceFile.TryGetWorksheet(sourceSheetName);
                var targetSheet = targetFile.TryGetWorksheet(targetSheetName);

                if (sourceSheet?.Cells == null || targetSheet?.Cells == null)
                {
                    throw new InvalidOperationException("Failed to access source or target worksheet cells.");
                }

                targetSheet.Cells.Clear();

                targetSheet.Copy(sourceSheet);

                var memoryStream = new MemoryStream();
                var fileExtension = Path.GetExtension(targetDummyFileName).TrimStart('.');
                var saveFormat = GetSaveFormatFromExtension(fileExtension);
                targetSheet.Workbook.Save(memoryStream, saveFormat);
                memoryStream.Position = 0;

                return memoryStream;
            }
        }


        /// <summary>
        /// OnePagePerSheet asks for the whole sheet on one page, with all columns included. One
        /// MemoryStream is created for each rendered page, in page order.
        /// </summary>
        public List<Stream> ConvertWorksheetToImage(Stream sourceFile, string sourceSheetName)
        {
            var sourceSheet = sourceFile.TryGetWorksheet(sourceSheetName);

            // Set image or print options
            Aspose.Cells.Rendering.ImageOrPrintOptions opts = new Aspose.Cells.Rendering.ImageOrPrintOptions();
            opts.AllColumnsInOnePagePerSheet = true;
            opts.OnePagePerSheet = true;
            opts.GridlineType = GridlineType.Hairline;
            opts.SmoothingMode = SmoothingMode.Default;

            // Create SheetRender object and then convert each page into Image object
            var sr = new Aspose.Cells.Rendering.SheetRender(sourceSheet, opts);
            var newStreamList = new List<Stream>();
            for (int i = 0; i < sr.PageCount; i++)
            {
                var ms = new MemoryStream();
                sr.ToImage(i, ms);
                newStreamList.Add(ms);
            }

            return newStreamList;
        }

        /// <summary>
        /// Builds an inclusive CellArea from the range: a range starting at row 2, column 1 with 3
        /// rows and 2 columns covers rows 2 to 4 and columns 1 to 2.
        /// </summary>
        private void ClearRange(Range range)
        {
            Worksheet worksheet = range.Worksheet;
            int firstRow = range.FirstRow;
            int firstColumn = range.FirstColumn;
            int rowCount = range.RowCount;
            int columnCount = range.ColumnCount;

            CellArea cellArea = CellArea.CreateCellArea(firstRow, firstColumn, firstRow + rowCount - 1, firstColumn + columnCount - 1);

            // Clears contents, but keeps styles
            worksheet?.Cells?.ClearContents(cellArea);
        }

        /// <summary>
        /// Returns null, after a debug log, when no file on the object version matches; otherwise
        /// it opens the matched file through the vault's file operations. fileName is set before
        /// the null check, so it holds either the matched name or null.
        /// </summary>
        private Stream OpenFileForReading(ObjVerEx obj, string filenameOrWildcard, out string fileName)
        {
            var objFile = GetObjectFile(obj, filenameOrWildcard);
            fileName = objFile?.GetNameForFileSystem();
            if (objFile == null)
            {
                Logger.Debug("No file matching wildcard {FileNameWildcard} was found on object {Obj}, version {ObjVer}.", filenameOrWildcard, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                return null;
            }

            Logger.Trace("Excel file {File}, found on object {Obj}, version {ObjVer}, will be opened for reading.", objFile.GetNameForFileSystem(), obj.TryGetObjIDString(), obj.TryGetObjVerString());
            return obj.Vault?.ObjectFileOperations.OpenFileForReading(objFile, obj.Vault);
        }

        /// <summary>
        /// Picks the first file of the object version, in the order the vault returns them, that
        /// ObjectHelpers.FilenameMatchesWildcard accepts for the single pattern; a null object or
        /// vault gives null.
        /// </summary>
        private ObjectFile GetObjectFile(ObjVerEx obj, string filenameOrWildcard) =>
            obj?.Vault?.ObjectFileOperations.GetFiles(obj.ObjVer)?.Cast<ObjectFile>().FirstOrDefault(f => ObjectHelpers.FilenameMatchesWildcard(obj, f, new[] { filenameOrWildcard }));

        /// <summary>
        /// Accepts only xls, xlsx and xlsm, in any letter case; any other extension, including an
        /// empty one, throws NotSupportedException, and in the copy methods this happens after all
        /// changes have been made in memory.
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
