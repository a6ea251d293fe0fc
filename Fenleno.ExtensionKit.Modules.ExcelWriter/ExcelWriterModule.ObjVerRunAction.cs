/*
 * Turns one configured Excel writer action into a file action on an object and returns the
 * resulting object version. RunAction picks the file action from the runtime type of the action's
 * settings. Before that, it resolves which object to write into through GetTargetObject, which
 * either keeps the triggering object or searches for related objects. Copy-content actions also
 * pass the triggering object along as the source of the data, while cell actions only receive the
 * resolved target.
 */
using System;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Integrations;
using Fenleno.ExtensionKit.Module.Modules.FileBased;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter
{
    public class ExcelWriterModule : FileBasedModule<Configuration, ExcelWriterRule, Common.Config.Common.AdvancedModuleSettings>
    {
        public override ushort EventId => 8250;

        public override string Key => "ExcelWriter";

        public override string Name => "Excel Writer";

        public override string Description => "Excel Writer.";

        public ExcelWriterModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) :
            base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        /// <summary>
        /// Settings of any other type, or a null action, end in InvalidOperationException.
        /// </summary>
        protected override ObjVer RunAction(FileBasedRule rule, Common.Config.Common.Rules.FileActionConfig action, ObjID objID, Vault vault)
        {
            var actionSettings = action?.GetActionSettings();
            if (actionSettings is CopyContentSettingsConfig copyContentSettings)
            {
                var excelWriterAction = action as ExcelWriterFileActionConfig;
                // The search timeout falls back to 60 when the rule gives none. If no target is
                // found, targetObjID is null and ExecuteAction returns null without touching any
                // file.
                var targetObjID = GetTargetObject(objID, excelWriterAction, vault, rule?.SearchTimeout ?? 60);
                // The original objID is passed as the last argument, so the file action reads from
                // the triggering object and writes into the target.
                return new CopyContentFileAction(excelWriterAction.TargetObj, excelWriterAction.MapMode, excelWriterAction.TargetFilenameWildcardsConfig,
                    copyContentSettings.CopyContent, rule.FilenameWildcards, Config).ExecuteAction(rule, targetObjID, vault, excelWriterAction.MapMode, objID);
            }
            else if (actionSettings is CellSettingsConfig cellSettings)
            {
                var excelWriterAction = action as ExcelWriterFileActionConfig;
                // Unlike the copy branch, objID itself is replaced, so the cell action sees only
                // the target and gets no source object.
                objID = GetTargetObject(objID, excelWriterAction, vault, rule?.SearchTimeout ?? 60);
                return new CellFileAction(excelWriterAction.TargetObj, excelWriterAction.MapMode, excelWriterAction.TargetFilenameWildcardsConfig,
                        cellSettings.Cell, rule.FilenameWildcards, Config).ExecuteAction(rule, objID, vault, excelWriterAction.MapMode);
            }
            else
            {
                throw new InvalidOperationException($"Unsupported {Name} action type: settings");
            }
        }

        /// <summary>
        /// Returns null on missing input or when no found object passes the filter.
        /// </summary>
        private static ObjID GetTargetObject(ObjID sourceObjID, ExcelWriterFileActionConfig action, Vault vault, int timeout)
        {
            if (sourceObjID == null || action == null)
            {
                return null;
            }
            else if (action.MapMode == Common.Config.Common.Target.CopyModeExt.SameObject)
            {
                return sourceObjID;
            }
            // The search starts from the latest version of the source object.
            ObjVer objVer = (vault.ObjectOperations as IVaultObjectOperations)?.GetLatestObjVerEx(sourceObjID, false);
            var objVerEx = new ObjVerEx(vault, objVer);

            var targetObjs = TargetSearch.GetTargets(objVerEx, action.TargetObj, timeout);
            // Only search results that satisfy the TargetObj filter conditions count, and the
            // first one wins, so with several matches the order returned by TargetSearch decides.
            return targetObjs?.Where(t => action.TargetObj != null && action.TargetObj.MatchesFilterConditions(t)).Select(t => t.ObjID).FirstOrDefault();
        }
    }
}
