/*
 * Writes configured values into cells of Excel files on an object. The placeholders in each cell
 * setting's text are expanded against the object being modified, and SetCellConfig turns the
 * setting into a CellObjectConfig. The whole list goes to one MFiles2ExcelWriter call for the
 * file, and a returned stream becomes the replacement content that the base class checks in.
 */
using Serilog;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExcelIntegration.Core;
using Fenleno.ExcelIntegration.Excel;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Cells;
using MFiles.VAF.Common;
using MFilesAPI;
using System.Linq;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions
{
    public class CellFileAction : FileAction
    {
        public CellFileAction(TargetObject targetObject, CopyModeExt copyMode, IEnumerable<string> targetFilenameWildcards, 
            IEnumerable<CellConfig> cellConfig, IEnumerable<string> sourceFilenameWildcards, Configuration config)
            : base(sourceFilenameWildcards, targetFilenameWildcards, config)
        {
            CellConfig = cellConfig;
            CopyMode = copyMode;
            TargetObject = targetObject;
        }



        protected override void ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, CopyModeExt copyMode, 
            out ObjectFileForUpdate updatedFile, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            updatedFile = null;
            var objVerEx = new ObjVerEx(vault, obj);
            // A null cell list is treated as empty, so the writer is still called, just with no
            // cells.
            var cellConfig = CellConfig?.ToList() ?? new List<CellConfig>();

            var configs = new List<CellObjectConfig>();
            // With no file, updatedFile stays null and nothing is written.
            if (objFile != null)
            {
                foreach (var cell in cellConfig)
                {
                    var value = objVerEx.ExpandPlaceholderText(cell.CellValue, true, false);
                    var config = SetCellConfig(cell, value);
                    configs.Add(config);
                }
                var excelWriter = new MFiles2ExcelWriter(objVerEx);
                // The writer gets the file's file-system name rather than its title.
                var resultStream = excelWriter.WriteData(objFile.GetNameForFileSystem(), configs);
                if (resultStream != null)
                {
                    updatedFile = new ObjectFileForUpdate(objFile, resultStream);
                }
                else
                {
                    // A null stream leaves updatedFile null, so this file is dropped from the
                    // check-in without raising an error.
                    Log.Verbose("Rule action failed to set cells in file {FileTitle}", objFile.Title);
                }
            }
        }

        /// <summary>
        /// Plain cell settings address a position or an alias; every other action type is passed on
        /// by name together with its HeaderFooterPosition, with alias, row and column left null.
        /// </summary>
        private CellObjectConfig SetCellConfig(CellConfig config, string value)
        {
            if (config.CellActionType == CellActionType.Cell)
            {
                // Row is made zero-based while Column is passed unchanged, so a configured Row 1
                // becomes 0. The alias is passed only when SetValueByAlias is set.
                return new CellObjectConfig(value, config.Sheet, null, null, config.SetValueByAlias ? config.CellAlias : null, config.Row - 1, config.Column);
            }
            return new CellObjectConfig(value, config.Sheet, config.CellActionType.ToString(), (int?)config.HeaderFooterPosition, null, null, null);
        }
    }
}
