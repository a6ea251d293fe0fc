/*
 * Copies ranges between Excel sheets for an object's file. ExecuteModifications reads from a
 * separate source file when one is given, and otherwise from the target file's own stream. Each
 * CopyContentConfig becomes a source and target range and sheet pair. Excel2ExcelWriter then
 * copies all of these pairs into the target stream, and the resulting stream is returned, or null
 * on failure.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using NLog;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExcelIntegration.Core;
using Fenleno.ExcelIntegration.Excel;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Logging;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.CopyContent;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExcelIntegration.Core;
using System.IO;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions
{
    public class CopyContentFileAction : FileAction
    {
        public IEnumerable<CopyContentConfig>? CopyContentConfig { get; }
        public TargetObject? TargetObject { get; }
        public CopyModeExt CopyMode { get; }

        public CopyContentFileAction(TargetObject? targetObject, CopyModeExt copyMode,
            IEnumerable<string>? targetFilenameWildcards, IEnumerable<CopyContentConfig>? copyContentConfig, IEnumerable<string>? sourceFilenameWildcards, Configuration config) :
            base(sourceFilenameWildcards, targetFilenameWildcards, config)
        {
            CopyContentConfig = copyContentConfig;
            CopyMode = copyMode;
            TargetObject = targetObject;
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        protected override Stream? ExecuteModifications(Vault vault, ObjVer obj, ObjectFile? objFile, Stream? objFileStream, CopyModeExt copyMode, ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer? sourceObj = null, ObjectFile? sourceFile = null)
        {
            using (var operation = new Operation(Log, $"Copying content between Excel files for object {(obj == null ? null : obj.TryGetObjIDString())}", LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
            {
                var objVerEx = new ObjVerEx(vault, obj);
                // Built even when sourceObj is null; it gives the writer the source side's object
                // context.
                var sourceObjVerEx = new ObjVerEx(vault, sourceObj);
                // A null config list becomes an empty one, so the writer is called with no ranges
                // to copy.
                List<CopyContentConfig> copyContentConfigList = CopyContentConfig?.ToList() ?? new List<CopyContentConfig>();

                List<CopyContentObjectConfig> copyContentObjConfig = new List<CopyContentObjectConfig>();

                if (objFile == null || objFileStream == null)
                    return null;

                // Without a separate source file, the source and target share one stream, so
                // ranges are copied within the same workbook.
                var sourceStream = objFileStream;
                if (sourceFile != null)
                {
                    // Opens the source file in its native format for reading.
                    sourceStream = vault.ObjectFileOperations.OpenFileForReading(sourceFile, vault, MFFileFormat.MFFileFormatNative);
                }

                foreach (CopyContentConfig config in copyContentConfigList)
                {
                    // Ranges and sheets are passed through unchanged. Any checks on them are left
                    // to the writer.
                    CopyContentObjectConfig copyContentObjectConfig = 
                        new CopyContentObjectConfig(config.SourceRange, config.TargetRange, config.SourceSheet, config.TargetSheet);
                    copyContentObjConfig.Add(copyContentObjectConfig);
                }

                // When there is no separate source file, its name is passed as null.
                objFileStream = new Excel2ExcelWriter(sourceObjVerEx, objVerEx).WriteData(sourceStream, objFileStream, sourceFile?.GetNameForFileSystem(), objFile.GetNameForFileSystem(), copyContentObjConfig);

                if (objFileStream != null)
                {
                    Log.Debug("Successfully copied content to {FileName}", objFile.GetNameForFileSystem());
                    return objFileStream; // Return the written stream for checkin
                }
                else
                {
                    Log.Warn("Failed to copy content to {FileName}", objFile.GetNameForFileSystem());
                    // The operation is marked failed without an exception, so the caller sees only
                    // the null result.
                    operation.Fail();
                    return null;
                }
            }
        }
    }
}
