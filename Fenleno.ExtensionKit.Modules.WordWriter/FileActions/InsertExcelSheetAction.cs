/*
 * Inserts pictures of Excel worksheets into a Word file attached to an object.
 * ExecuteModifications runs the configured insertions in order, threading one Word stream through
 * them, and reports that stream as the updated file only when it is non-null.
 * InsertWorksheetImageToWord renders the sheet as images with Excel2ExcelWriter and writes each
 * image at the configured bookmark with Image2WordWriter. SheetPicture is the only insertion mode
 * accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExcelIntegration.Excel;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertExcelObject;
using Fenleno.WordIntegration.Word;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.ExtensionKit.Modules.WordWriter.FileActions
{
    public class InsertExcelSheetAction : FileAction
    {
        private readonly IEnumerable<InsertExcelSheetConfig> _insertExcelSheetConfigs;

        private IEnumerable<InsertExcelSheetConfig> InsertExcelSheetConfigs => _insertExcelSheetConfigs;

        public InsertExcelSheetAction(IEnumerable<InsertExcelSheetConfig> insertExcelSheetConfigs, IEnumerable<string> sourceFilenameWildcards,
                                     Configuration config) : base(sourceFilenameWildcards, config)
        {
            _insertExcelSheetConfigs = insertExcelSheetConfigs;
        }

        protected override void ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, CopyModeExt copyMode, out ObjectFileForUpdate updatedFile,
                                                     ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            // Cleared first so that every early return leaves no file to update.
            updatedFile = null;
            
            var objVer = new MFiles.VAF.Common.ObjVerEx(vault, obj);
            
            // check if some configurations, otherwise return
            var insertExcelSheetConfigs = InsertExcelSheetConfigs?.ToList();
            // A null config list becomes empty; the loop then does nothing, docStream stays null
            // and only the warning below is logged.
            insertExcelSheetConfigs ??= new List<InsertExcelSheetConfig>();
            
            if (objFile == null)
                return;

            Stream docStream = null;

            // actions
            foreach (var action in insertExcelSheetConfigs)
            {
                // Any other mode throws and stops the remaining configs; streams produced by
                // earlier configs are not returned.
                if (action.InsertAs != InsertExcelSheetBehaviour.SheetPicture)
                    throw new ArgumentOutOfRangeException($"Word file config action {action.InsertAs} is not recognized");
                // Each config continues from the result of the previous config.
                docStream = InsertWorksheetImageToWord(action, vault, objVer, objFile, docStream);
            }
            // Null when there were no configs or when the last write returned no stream.
            if (docStream == null)
            {
                Log.Warn("Rule action failed to insert excel object in word file {FileName}", objFile.GetNameForFileSystem());
                return;
            }
            
            Log.Info("Rule action sucesfully inserted excel object in word file {FileName}", objFile.GetNameForFileSystem());
            // return file if method InsertWorksheetImageToWord was executed correctly
            updatedFile = new ObjectFileForUpdate(objFile, docStream);
        }

        /// <summary>
        /// Returns the Word stream after inserting every rendered sheet picture, or null when the
        /// last write yields nothing. It starts from the current stream, or from the stored file
        /// when that is null.
        /// </summary>
        private static Stream InsertWorksheetImageToWord(InsertExcelSheetConfig config, Vault vault, ObjVerEx source, ObjectFile objFile, Stream current)
        {
            // The download directory is removed when this method returns.
            using var tmpDest = new UniqueTmpFileDownloadLocation { CleanDirectoryOnDisposal = true };
            // A null config or a missing ExcelSheet gives a null sourceFile, which is passed on to
            // the converter as-is.
            var sourceFile = config?.ExcelSheet?.GetFile(source);
            var excel2Excel = new Excel2ExcelWriter(source, source);
            var sheetImages = excel2Excel.ConvertWorksheetToImage(sourceFile, config?.ExcelSheet?.ExcelSheetName);
            // On the first config current is null, so the stored file is downloaded and opened
            // read-write; each later config continues from the previous stream; a null TargetFile
            // leaves docStream null.
            Stream docStream = current ?? tmpDest.DownloadFile(objFile, vault).TargetFile
                                      ?.Open(FileMode.Open, FileAccess.ReadWrite);

            foreach (var image in sheetImages)
            {
                // Each image gets its own write config, with Stop error handling and a final flag
                // of true, the same flag the image action sets only for its Replace behaviour.
                var insertImageObjectConfig =
                    new InsertImageObjectConfig(docStream, config?.WordBookmark, new List<Stream> { image },
                                                config?.MaxWidth, config?.MaxHeight, Common.Config.Common.Rules.ErrorHandlingBehaviour.Stop, true);
                // The writer's first output replaces docStream: with two images, the first write
                // yields S1 and the second writes into S1 and yields S2; with no images the
                // incoming stream is returned unchanged.
                docStream = new Image2WordWriter().WriteData(insertImageObjectConfig).FirstOrDefault();
            }

            
            return docStream;
        }
    }
}
