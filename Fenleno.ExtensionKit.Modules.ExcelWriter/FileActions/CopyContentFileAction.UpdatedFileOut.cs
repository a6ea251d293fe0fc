/*
 * Copies ranges from an Excel file on a source object into an Excel file on the target object.
 * Each configured copy step becomes a CopyContentObjectConfig naming the source and target range
 * and sheet. All steps go to one Excel2ExcelWriter call built from both objects, and a returned
 * stream becomes the target file's new content for the base class to check in.
 */
using Serilog;
using System.Collections.Generic;
using MFiles.VAF.Common;
using MFilesAPI;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExcelIntegration.Excel;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExcelIntegration.Core;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions
{
    public class CopyContentFileAction : FileAction
    {
        public CopyContentFileAction(TargetObject targetObject, CopyModeExt copyMode, IEnumerable<string> targetFilenameWildcards, 
            IEnumerable<CopyContentConfig> copyContentConfig, IEnumerable<string> sourceFilenameWildcards, Configuration config)
            : base(sourceFilenameWildcards, targetFilenameWildcards, config)
        {
            CopyContentConfig = copyContentConfig;
            CopyMode = copyMode;
            TargetObject = targetObject;
        }

        protected override void ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, CopyModeExt copyMode, 
            out ObjectFileForUpdate updatedFile, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            updatedFile = null;
            var objVerEx = new ObjVerEx(vault, obj);
            // sourceObj is the source version that FileAction.ExecuteAction resolved from the
            // source object ID.
            var sourceObjVerEx = new ObjVerEx(vault, sourceObj);
            // Null settings count as an empty list.
            var copyConfig = CopyContentConfig?.ToList() ?? new List<CopyContentConfig>();

            var configs = new List<CopyContentObjectConfig>();
            if (objFile != null)
            {
                foreach (var copySetup in copyConfig)
                {
                    var config = new CopyContentObjectConfig(copySetup.SourceRange, copySetup.TargetRange, copySetup.SourceSheet, copySetup.TargetSheet);
                    configs.Add(config);
                }
                var excelWriter = new Excel2ExcelWriter(sourceObjVerEx,objVerEx);
                // The source file is the first file on the source object matching the source
                // wildcards, picked in FileAction.GetTargetFiles. Exceptions thrown here are
                // caught and logged by ExecuteActionOnFile.
                var resultStream = excelWriter.WriteData(sourceFile.GetNameForFileSystem(), objFile.GetNameForFileSystem(), configs);
                
                if (resultStream != null) 
                {
                    updatedFile = new ObjectFileForUpdate(objFile, resultStream);
                }
                else
                {
                    // No stream means this file is left out of the check-in.
                    Log.Verbose("Rule action failed to set cells in file {FileTitle}", objFile.Title);
                }
            }
        }
    }
}
