/*
 * Runs Excel file actions for file-based rules: writing values into cells, headers or footers, and
 * copying ranges from one workbook into another. RunAction handles one action at a time: it
 * resolves the target object, works out the source and target filename wildcards from the target's
 * latest version, and builds a CellFileAction or CopyContentFileAction to do the writing.
 * RunActions, in SingleVersion mode, runs every enabled action on a target through
 * ExcelFileActionFactory and gathers the changed files in a per-target list. CheckIn then writes
 * that list, re-applies the rule's properties and checks the target in once, so each target gets a
 * single new version. In every other mode the base class runs the actions one by one.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;

using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenleno.ExcelIntegration.Core;
using Fenleno.ExcelIntegration.Excel;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Integrations;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.FileBased;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.CopyContent;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Cells;
using Fenleno.ExtensionKit.Modules.ExcelWriter.FileActions;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Logging;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.VAF.Helpers.Helpers;
using MFilesAPI.Extensions;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Common.Config.Environments;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter
{
    public class ExcelWriterModule : FileBasedModule<Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Configuration, Fenleno.ExtensionKit.Modules.ExcelWriter.Config.ExcelWriterRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8250;
        public override string Key => "ExcelWriter";
        public override string Name => "Excel Writer";

        public override string Description => "Excel Writer.";
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public ExcelWriterModule(IApplicationLicense license, Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Configuration config,
            EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config,
            env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        #region Excel Actions
        #region File Based Rule Support
        protected override bool RunAction(FileBasedRule rule, FileActionConfig? action, ObjID objID, Vault vault)
        {
            // If action is null, the settings are null too. No type pattern below matches null, so
            // that case falls to the default branch and throws.
            var actionSettings = action?.GetActionSettings();

            switch (actionSettings)
            {
                case CopyContentSettingsConfig settings:
                    using (var operation = new Operation(Log, $"Executing ExcelWriter CopyContent rule {rule?.Name}", LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
                    {
                        // Only ExcelWriterFileActionConfig carries TargetObj and the target
                        // filename wildcards, so any other config type ends the action with false.
                        var actionConfig = action as ExcelWriterFileActionConfig;

                        if (actionConfig == null) return false;

                        // The search timeout falls back to 60 when there is no rule. A null target
                        // ends the action with false.
                        var target = GetTargetObject(objID, actionConfig, vault, rule?.SearchTimeout ?? 60);
                        if (target == null) return false;

                        // Both wildcard lists below are evaluated against this latest version of
                        // the target, not against the trigger object.
                        var targetObjVer = vault.ObjectOperations?.GetLatestObjVerEx(target, false, false, false);
                        var obj = new ObjVerEx(vault, targetObjVer);

                        //Get trigger source, source and target filenames when action is called for file based rule.
                        var sourceFilenameWildcards = (rule as ExcelWriterRule)?.GetFilenameWildcards(obj) ?? ["*"];
                        var targetFilenameWildcards = actionConfig.GetTargetFilenameWildcards(obj);
                        // The action counts as successful whenever ExecuteAction returns any
                        // non-null result. The trigger objID is passed as the final argument.
                        return new FileActions.CopyContentFileAction(actionConfig.TargetObj!, actionConfig.MapMode,
                                targetFilenameWildcards, settings.CopyContent!,
                                sourceFilenameWildcards, Config).ExecuteAction(rule, target, vault,
                                actionConfig.MapMode, objID) != null;
                    }

                // The steps are the same as in the copy branch, but the cell list is used and null
                // is passed as the final argument of ExecuteAction.
                case CellSettingsConfig settings:
                    using (var operation = new Operation(Log, $"Executing ExcelWriter Cell rule {rule?.Name}", LogLevel.Info, TraceActivity.ActivitySource, TraceActivity.InternalOperations))
                    {
                        var actionConfig = action as ExcelWriterFileActionConfig;

                        if (actionConfig == null) return false;

                        var target = GetTargetObject(objID, actionConfig, vault, rule?.SearchTimeout ?? 60);
                        if (target == null) return false;

                        var targetObjVer = vault.ObjectOperations?.GetLatestObjVerEx(target, false, false, false);
                        var obj = new ObjVerEx(vault, targetObjVer);

                        //Get trigger source, source and target filenames when action is called for file based rule.
                        var sourceFilenameWildcards = (rule as ExcelWriterRule)?.GetFilenameWildcards(obj) ?? ["*"];

                        var targetFilenameWildcards = actionConfig.GetTargetFilenameWildcards(obj);
                        return new CellFileAction(actionConfig.TargetObj!, actionConfig.MapMode,
                                targetFilenameWildcards, settings.Cell!,
                                sourceFilenameWildcards, Config).ExecuteAction(rule, target, vault,
                                actionConfig.MapMode, null) != null;
                    }

                // This branch is also reached when the settings are null or of a type this module
                // does not handle.
                default:
                    throw new InvalidOperationException($"Unsupported {Name} action type: settings");
            }
        }
        #endregion
        protected override bool RunActions(FileBasedRule rule, List<FileActionConfig> actions, ObjID objID, Vault vault, List<ObjID> targetIDs, List<ObjVerEx> targetObjs, ObjVerEx vaultSearch)
        {
            // MultiVersion (the default): each action through RunAction, one version each.
            if ((rule as ExcelWriterRule)?.ActionExecutionMode != ActionExecutionMode.SingleVersion) return base.RunActions(rule, actions, objID, vault, targetIDs, targetObjs, vaultSearch);
            // Set by any failed action or check-in on any target, and never cleared, so one
            // failure makes the whole call return false.
            var anyActionFailed = false;
            using (var operation = new Operation(Log, $"Executing ExcelWriterModule.RunActions for rule {rule?.Name}", LogLevel.Info,
                TraceActivity.ActivitySource, TraceActivity.InternalOperations))
            {
                // Each target is handled and checked in on its own, so a failure on one target
                // does not stop the others unless the rule says Stop.
                foreach (ObjID targetObjId in targetIDs)
                {
                    // A new list for each target keeps files changed on one object from being
                    // written to another.
                    List<ObjectFileForUpdate> filesForUpdate = new();
                    var targetObjVer = vault.ObjectOperations?.GetLatestObjVerEx(targetObjId, false, false, false);
                    var targetObj = new ObjVerEx(vault, targetObjVer);

                    // The trigger object is read again for each target and is used only by CheckIn
                    // for the property values.
                    var triggerObjVer = vault.ObjectOperations?.GetLatestObjVerEx(objID, false, false, false);
                    var triggerObj = new ObjVerEx(vault, triggerObjVer);

                    foreach (var action in actions)
                    {
                        // Null and disabled actions are skipped without counting as failures.
                        if (action != null && action.Enabled)
                        {
                            var actionSettings = action?.GetActionSettings();
                            try
                            {
                                if (actionSettings != null)
                                {
                                    // Source wildcards are evaluated against the target object.
                                    // Each list falls back to "*" when the rule or action is not
                                    // an ExcelWriter type.
                                    var sourceFilenameWildcards = (rule as ExcelWriterRule)?.GetFilenameWildcards(targetObj) ?? ["*"];
                                    var targetFilenameWildcards = (action as ExcelWriterFileActionConfig)?.GetTargetFilenameWildcards(targetObj) ?? ["*"];
                                    // ExecuteSingleAction is given the per-target list, and
                                    // whatever it collects there is written by CheckIn below.
                                    // Without an ExcelWriterRule, changes go to the source object.
                                    ExcelFileActionFactory.CreateAction(rule, action, actionSettings, Config, sourceFilenameWildcards, targetFilenameWildcards).ExecuteSingleAction(rule, targetObjId, vault, (rule as ExcelWriterRule)?.ApplyChangesTo ?? CopyModeExt.SourceObject,
                                        filesForUpdate, Name, objID);
                                }
                            }
                            catch (Exception e)
                            {
                                anyActionFailed = true;
                                // With Stop, the exception leaves the loops before CheckIn runs,
                                // so files collected for this target are not written and later
                                // targets are not processed.
                                if (rule != null && rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                                {
                                    throw;
                                }

                                Log.Warn(e, "Error executing action {Action} on object {Obj}.", action?.Name, targetObjId.TryGetObjIDString());
                            }
                        }
                    }

                    // Check-in runs even after some actions failed, so the files from the actions
                    // that succeeded are still saved.
                    try
                    {
                        CheckIn(targetObj, rule, triggerObj, vaultSearch, filesForUpdate);
                    }
                    catch (Exception)
                    {
                        // CheckIn has already logged the error, so it is only recorded here and
                        // the loop moves on to the next target.
                        anyActionFailed = true;
                    }
                }
                if (anyActionFailed)
                {
                    // Marks the traced operation as failed. The result is still returned normally
                    // below instead of being thrown.
                    operation.Fail();
                }
            }

            return !anyActionFailed;
        }

        /// <summary>
        /// Writes the collected files, re-applies the rule's properties and checks the object in.
        /// Errors are logged and rethrown, so callers see a check-in failure.
        /// </summary>
        protected void CheckIn(ObjVerEx targetObj, FileBasedRule rule, ObjVerEx triggerObj, ObjVerEx vaultSearch, List<ObjectFileForUpdate>? filesForUpdate = null)
        {
            // Stays false if StartRequireCheckedOut throws, so the catch block then does not try
            // to undo a checkout.
            var checkedOutAlready = false;
            try
            {
                // The flag returned here is handed back to EndRequireCheckedOut and also decides
                // whether a failure undoes the checkout.
                checkedOutAlready = targetObj.StartRequireCheckedOut();

                //Save the updated file
                if (filesForUpdate != null)
                {
                    // Files are replaced in list order. If two entries name the same title and
                    // extension, the later one's content wins.
                    foreach (var file in filesForUpdate)
                    {
                        ReplaceFileContent(targetObj, file);
                    }
                }

                //Then re-apply the property values (which will update the default values with any placeholders applied)
                if ((rule as ExcelWriterRule)?.SetProperties != null && (rule as ExcelWriterRule).SetProperties.Any())
                {
                    // The values are built from the trigger, the vault search and the target
                    // object, and each one is saved to the checked-out target.
                    foreach (var property in AddStaticProperties(rule, triggerObj, vaultSearch, targetObj, false))
                    {
                        targetObj.SaveProperty(property);
                    }
                }

                // Runs before the check-in so that the modified-by value lands in the same version
                // as the file and property changes.
                SetModifiedBy(rule, targetObj, -1);

                //Then we check it in - we don't wrap this in a transaction because we want it to always either succeed or have no changes made.
                targetObj.EndRequireCheckedOut(checkedOutAlready);
                if (checkedOutAlready)
                {
                    Log.Trace("All actions executed on object " + targetObj.TryGetObjVerString());
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving changes to object " + targetObj.TryGetObjVerString() + ".");
                // The checkout is undone only when the flag says so. A failed undo is only logged,
                // so the original exception is the one rethrown.
                if (checkedOutAlready)
                {
                    try
                    {
                        targetObj.ForceUndoCheckout();
                    }
                    catch (Exception e)
                    {
                        Log.Warn(e, "Error undoing checkout of object " + targetObj.TryGetObjVerString() + ".");
                    }
                }

                // Rethrown with its stack intact. RunActions catches it and counts the target as
                // failed.
                throw;
            }
        }

        /// <summary>
        /// Returns the source ID itself in SourceObject mode. Otherwise it searches for targets
        /// from the source's latest version within the timeout and returns the first one that
        /// passes TargetObj's filter conditions, or null. For example, if the search finds three
        /// objects and only the second passes the filter, its ID is returned. A null source,
        /// action, target setting or search result gives null.
        /// </summary>
        private static ObjID? GetTargetObject(ObjID? sourceObjID, ExcelWriterFileActionConfig? action, Vault vault, int timeout)
        {
            if (sourceObjID == null || action == null)
            {
                return null;
            }
            if (action.MapMode == CopyModeExt.SourceObject)
            {
                return sourceObjID;
            }
            var objVer = vault.ObjectOperations?.GetLatestObjVerEx(sourceObjID, false, false, false);
            var obj = new ObjVerEx(vault, objVer);

            var targetObj = action.TargetObj;
            if (targetObj == null)
            {
                return null;
            }
            var targets = TargetSearch.GetTargets(targetObj, obj, timeout);
            if (targets == null)
            {
                return null;
            }
            return targets
                .Where(t => action.TargetObj != null && action.TargetObj.MatchesFilterConditions(t))
                .Select(t => t.ObjID)
                .FirstOrDefault();
        }

        /// <summary>
        /// Finds the object's file whose title and extension match the file that was read, and
        /// replaces that file's content with the updated one.
        /// </summary>
        private static void ReplaceFileContent(ObjVerEx obj, ObjectFileForUpdate file)
        {
            // "*" lists every file on the object. If the object has no files, nothing is replaced.
            var files = obj.GetFilesFromObject("*");
            if (files.Any())
            {
                files.FirstOrDefault(m => m?.Title == file.CurrentFile?.Title && m?.Extension == file.CurrentFile?.Extension) //can't use GetNameForFileSystem as we need the title
                    .ReplaceFileContent(obj.Vault, file.UpdatedFile);
            }
        }

        #endregion
    }
}
