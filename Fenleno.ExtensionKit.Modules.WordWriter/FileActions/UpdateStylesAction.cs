/*
 * Updates styles in a vault file's Word stream from template documents. Each configured entry
 * finds its template file via TemplateSearch, relative to the source object. It hands that file,
 * the current stream and the entry's StyleType to UpdateStyles2WordWriter. Entries run in order,
 * and each one works on the stream produced by the one before. The stream left at the end is
 * returned on success; otherwise the method logs a warning, marks the operation failed and returns
 * null.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Modules.WordWriter.Config.UpdateStyles;
using Fenleno.ExtensionKit.Modules.WordWriter.Helpers;
using Fenleno.VAF.Logging;
using Fenleno.WordIntegration.Word;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.ExtensionKit.Modules.WordWriter.FileActions
{
    public class UpdateStylesAction : FileAction
    {
        private IEnumerable<UpdateStylesActionConfig> UpdateStylesConfigs { get; }
        public UpdateStylesAction(IEnumerable<UpdateStylesActionConfig> updateStylesActionConfig, IEnumerable<string> sourceFilenameWildcards, Config.Configuration config) : base(sourceFilenameWildcards, config)
        {
            UpdateStylesConfigs = updateStylesActionConfig;
        }
        protected override Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream objFileStream, CopyModeExt copyMode, ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            var objEx = new ObjVerEx(vault, sourceObj);
            // A null configuration is read as an empty list, which skips the loop and returns the
            // input stream as updated.
            var updateStylesConfigs = UpdateStylesConfigs?.ToList() ?? new List<UpdateStylesActionConfig>();

            if (objFile == null || objFileStream == null)
                return null;
            using (var ctx = new Operation(Log, $"Executing UpdateStylesAction for file {objFile.GetNameForFileSystem()}", LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
            {
                foreach (var updateStyles in updateStylesConfigs)
                {

                    UpdateStylesConfig updateStylesConfig = new UpdateStylesConfig(TemplateSearch.GetTemplateFile(objEx, updateStyles.Template), objFileStream, updateStyles.StyleType);
                    var updateStyles2WordWriter = new UpdateStyles2WordWriter();
                    // Example: with two entries, the second writer's input is the first writer's
                    // first output rather than the original file.
                    objFileStream = updateStyles2WordWriter.WriteData(updateStylesConfig).FirstOrDefault();
                }

                if (objFileStream != null)
                {
                    Log.Info("Rule action successfully updated styles in Word file {FileName}", objFile.GetNameForFileSystem());
                    return objFileStream;
                }
                else
                {
                    Log.Warn("Rule action failed to update styles in Word file {FileName}", objFile.GetNameForFileSystem());
                    // Fail flags the operation before the using block ends; the caller then gets
                    // null.
                    ctx.Fail();
                }

                return null;
            }
        }
    }
}
