/*
 * Writes configured values into an Excel file's cells, headers or footers. ExecuteModifications
 * expands each CellConfig's value against the object and turns it into a CellObjectConfig through
 * SetCellConfig. It then passes the whole list and the file stream to MFiles2ExcelWriter. The
 * stream that comes back is the result, and null means either that nothing could be written or
 * that the writer failed.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using NLog;
using Fenleno.ExcelIntegration.Core;
using Fenleno.ExcelIntegration.Excel;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Logging;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Cells;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExcelIntegration.Core;
using Fenleno.ExtensionKit.Common.Placeholders.Processors.String;
using Fenleno.ExtensionKit.Common.Placeholders.Processors.String.Resolvers;
using Fenleno.ExtensionKit.Common.Placeholders.Processors.String.Resolvers.Providers;
using MFilesAPI;
using System.IO;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions
{
    public class CellFileAction : FileAction
    {
        public IEnumerable<CellConfig>? CellConfig { get; }
        public TargetObject? TargetObject { get; }
        public CopyModeExt CopyMode { get; }

        public CellFileAction(TargetObject? targetObject, CopyModeExt copyMode,
            IEnumerable<string>? targetFilenameWildcards, IEnumerable<CellConfig>? cellConfig, IEnumerable<string>? sourceFilenameWildcards, Configuration config) :
            base(sourceFilenameWildcards, targetFilenameWildcards, config)
        {
            CellConfig = cellConfig;
            CopyMode = copyMode;
            TargetObject = targetObject;
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns null without touching the file when the file or its stream is missing. This
        /// check comes after the object wrapper is built but before any value is expanded.
        /// </summary>
        protected override Stream? ExecuteModifications(Vault vault, ObjVer obj, ObjectFile? objFile, Stream? objFileStream, CopyModeExt copyMode, ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer? sourceObj = null, ObjectFile? sourceFile = null)
        {
            using (var operation = new Operation(Log, $"Writing Excel cell values for object {(obj == null ? null : obj.TryGetObjIDString())}", LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
            {
                var objVerEx = new ObjVerEx(vault, obj);
                // A null cell list becomes an empty one, so the writer is still called, just with
                // no cells.
                List<CellConfig> cellConfigList = CellConfig?.ToList() ?? new List<CellConfig>();

                List<CellObjectConfig> cellObjConfig = new List<CellObjectConfig>();

                if (objFile == null || objFileStream == null)
                    return null;
                foreach (CellConfig config in cellConfigList)
                {
                    // Placeholders in CellValue are resolved against the object's version that is
                    // being written.
                    string value = config.CellValue.ExpandTextSafe(objVerEx);
                    CellObjectConfig cellData = SetCellConfig(config, value);
                    cellObjConfig.Add(cellData);
                }

                // The writer works on the open stream and is also given the file's file-system
                // name. Its returned stream replaces the one passed in.
                objFileStream = new MFiles2ExcelWriter(objVerEx).WriteData(objFileStream, objFile.GetNameForFileSystem(), cellObjConfig);

                if (objFileStream != null)
                {
                    Log.Debug("Successfully wrote cell values to {FileName}", objFile.GetNameForFileSystem());
                    return objFileStream; // Return the written stream for checkin
                }
                else
                {
                    Log.Warn("Failed to write cell values to {FileName}", objFile.GetNameForFileSystem());
                    // The operation is marked failed but no exception is thrown, so the caller
                    // only sees the null result.
                    operation.Fail();
                    return null;
                }
            }
        }

        private static CellObjectConfig SetCellConfig(CellConfig config, string value)
        {
            // For a plain cell, the alias is passed only when SetValueByAlias is on, and the row
            // is shifted down by one while the column is passed as is. For example, Row 5 and
            // Column 3 reach the writer as 4 and 3.
            if (config.CellActionType == CellActionType.Cell)
            {
                return new CellObjectConfig(value, config.Sheet, null, null, config.SetValueByAlias ? config.CellAlias : null, config.Row - 1,  config.Column);
            }
            else
            {
                // Every other action type is sent by its enum name, with HeaderFooterPosition as
                // an int and no alias, row or column.
                return new CellObjectConfig(value, config.Sheet, config.CellActionType.ToString(), (int)config.HeaderFooterPosition, null, null, null);
            }
        }
    }
}
