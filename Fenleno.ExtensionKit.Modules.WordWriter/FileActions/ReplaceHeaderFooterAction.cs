/*
 * Replaces the headers and footers of a vault file's Word stream with those of template documents.
 * Each configured entry finds its template file through TemplateSearch, relative to the source
 * object. It passes that file, the current stream and the entry's ReplaceHeaderFooterType to
 * ReplaceHeaderFooter2WordWriter. The writer's first output becomes the stream for the next entry.
 * The final stream is returned; if none is left, the method logs a warning, marks the operation
 * failed and returns null.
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
using Fenleno.ExtensionKit.Modules.WordWriter.Config.ReplaceHeaderAndFooter;
using Fenleno.ExtensionKit.Modules.WordWriter.Helpers;
using Fenleno.VAF.Logging;
using Fenleno.WordIntegration.Word;
using Fenleno.WordIntegration.Word.Configuration;

namespace Fenleno.ExtensionKit.Modules.WordWriter.FileActions
{
    public class ReplaceHeaderFooterAction : FileAction
    {
        /// <summary>
        /// Entries are applied in enumeration order; null counts as no entries.
        /// </summary>
        private IEnumerable<ReplaceHeaderFooterActionConfig> ReplaceHeaderFooterConfigs { get; }
        public ReplaceHeaderFooterAction(IEnumerable<ReplaceHeaderFooterActionConfig> replaceHeaderFooterConfigs, IEnumerable<string> sourceFilenameWildcards, Config.Configuration config) : base(sourceFilenameWildcards, config)
        {
            ReplaceHeaderFooterConfigs = replaceHeaderFooterConfigs;
        }
        protected override Stream ExecuteModifications(Vault vault, ObjVer obj, ObjectFile objFile, Stream objFileStream, CopyModeExt copyMode, ErrorHandlingBehaviour errorHandlingBehaviour, ObjVer sourceObj = null, ObjectFile sourceFile = null)
        {
            var objEx = new ObjVerEx(vault, sourceObj);
            var replaceHeaderFooterConfigs = ReplaceHeaderFooterConfigs?.ToList() ?? new List<ReplaceHeaderFooterActionConfig>();

            // There is nothing to modify without a file and its content, so the method returns
            // null before any logging scope is opened.
            if (objFile == null || objFileStream == null)
                return null;
            using (var ctx = new Operation(Log, $"Executing ReplaceHeaderFooterAction for file {objFile.GetNameForFileSystem()}", LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
            {
                foreach (var replaceHeaderFooter in replaceHeaderFooterConfigs)
                {
                    // The template file is looked up again for every entry, so entries with
                    // different Template settings can take headers and footers from different
                    // objects.
                    ReplaceHeaderFooterConfig replaceHeaderFooterConfig = new ReplaceHeaderFooterConfig(TemplateSearch.GetTemplateFile(objEx, replaceHeaderFooter.Template), objFileStream, replaceHeaderFooter.ReplaceHeaderFooterType);
                    var replaceHeaderFooterWordWriter = new ReplaceHeaderFooter2WordWriter();
                    objFileStream = replaceHeaderFooterWordWriter.WriteData(replaceHeaderFooterConfig).FirstOrDefault();
                }

                if (objFileStream != null)
                {
                    Log.Info("Rule action successfully replaced headers and footers in Word file {FileName}", objFile.GetNameForFileSystem());
                    return objFileStream;
                }
                else
                {
                    Log.Warn("Rule action failed to replace headers and footers in Word file {FileName}", objFile.GetNameForFileSystem());
                    // Marks the traced operation failed; the method still returns null rather than
                    // throwing.
                    ctx.Fail();
                }

                return null;
            }
        }
    }
}
