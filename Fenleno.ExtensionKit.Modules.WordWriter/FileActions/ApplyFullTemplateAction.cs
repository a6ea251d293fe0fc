/*
 * Applies one or more full Word templates to a vault file's stream, one after another. Each
 * configured entry finds its template file through TemplateSearch, relative to the source object.
 * ApplyFullTemplate2WordWriter then applies that template to the current stream, and the writer's
 * first output becomes the input of the next entry. The whole run is logged and traced as one
 * operation, which is marked failed when no stream is left at the end.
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
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ApplyFullTemplate;
using Fenleno.ExtensionKit.Modules.WordWriter.Helpers;
using Fenleno.VAF.Logging;
using Fenleno.WordIntegration.Word;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.ExtensionKit.Modules.WordWriter.FileActions
{
    public class ApplyFullTemplateAction : FileAction
    {
        /// <summary>
        /// Configured entries, applied in their enumeration order; a null value is treated as an
        /// empty list.
        /// </summary>
        private IEnumerable<ApplyFullTemplateActionConfig> ApplyFullTemplateConfigs { get; }
        public ApplyFullTemplateAction(IEnumerable<ApplyFullTemplateActionConfig> applyFullTemplateActionConfig, IEnumerable<string> sourceFilenameWildcards, Config.Configuration config) : base(sourceFilenameWildcards, config)
        {
            ApplyFullTemplateConfigs = applyFullTemplateActionConfig;
        }
        protected override Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream objFileStream, CopyModeExt copyMode, ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            var objEx = new ObjVerEx(vault, sourceObj);
            // Materialized once so the loop runs over a fixed list; with no entries the loop is
            // skipped and the unchanged input stream is returned as a success.
            var applyFullTemplateConfigs = ApplyFullTemplateConfigs?.ToList() ?? new List<ApplyFullTemplateActionConfig>();

            if (objFile == null || objFileStream == null)
                return null;
            using (var ctx = new Operation(Log, $"Executing ApplyFullTemplateAction for file {objFile.GetNameForFileSystem()}", LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
            {
                foreach (var applyFullTemplate in applyFullTemplateConfigs)
                {
                    ApplyFullTemplateConfig applyFullTemplateConfig = new ApplyFullTemplateConfig(TemplateSearch.GetTemplateFile(objEx, applyFullTemplate.Template), objFileStream, errorHandlingBehaviour);
                    var word2WordWriter = new ApplyFullTemplate2WordWriter();
                    // This step's output replaces objFileStream, so a later entry works on the
                    // document the earlier entries already changed; an empty writer result yields
                    // null.
                    objFileStream = word2WordWriter.WriteData(applyFullTemplateConfig).FirstOrDefault();
                }

                if (objFileStream != null)
                {
                    Log.Info("Rule action successfully applyed full template updates in word file {FileName}.", objFile.GetNameForFileSystem());
                    return objFileStream;
                }
                else
                {
                    Log.Warn("Rule action failed to apply full template updates in word file {FileName}.", objFile.GetNameForFileSystem());
                    ctx.Fail();
                }

                return null;
            }
        }
    }
}
