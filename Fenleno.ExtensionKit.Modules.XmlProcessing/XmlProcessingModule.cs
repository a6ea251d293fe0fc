/*
 * Runs XML-based rules against M-Files objects and writes the results back to the vault. The
 * action path resolves each configured action into an add-element or remove-element file action
 * and runs it on every target object. Each target is then finished by CheckIn, which replaces
 * collected file contents, saves the rule's static properties and sets modified-by inside a single
 * checkout. The data-extraction path reads the trigger's source file once into bytes, gathers
 * property, file and new-object modifications into an UncommittedModification, and commits them
 * only after all targets are processed. Errors are logged per target, and are rethrown only when
 * the rule's error handling is set to Stop.
 */
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using MFilesAPI.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules.RuleActions;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Exceptions.Errors;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Common.VaultModifications.Common;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Module.Modules.FileBased;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.XmlProcessing.Helpers;
using Fenleno.ExtensionKit.Modules.XmlProcessing.FileActions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.XmlProcessing
{
    /// <summary>
    /// Module that plugs into the file-based module base and supplies the XML-specific action and
    /// extraction steps; the base class decides when these overrides are called.
    /// </summary>
    public class XmlProcessingModule: FileBasedModule<Configuration, XmlProcessingRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// Shared by all instances; also passed to each logging Operation so that start, end and
        /// failure entries go to this class's log.
        /// </summary>
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        public override ushort EventId => 8320;
        public override string Key => "XmlProcessing";
        public override string Name => "Xml Processing";
        public override string Description => "Xml Processing.";

        /// <summary>
        /// Passes every argument unchanged to FileBasedModule; the module keeps no state of its own
        /// beyond what the base holds, such as Config.
        /// </summary>
        public XmlProcessingModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager) 
        { }


        /// <summary>
        /// Single-object form: the trigger object is also the only target, and there are no
        /// preloaded target objects and no vault-search object, so CheckIn receives null for
        /// vaultSearch.
        /// </summary>
        protected override bool RunAction(FileBasedRule rule, FileActionConfig action, ObjID objID, Vault vault) =>
            RunAction(rule, action, objID, vault, new List<ObjID> { objID }, null, null);

        /// <summary>
        /// Runs one action on each target in turn and returns true only when no target raised an
        /// error.
        /// </summary>
        protected override bool RunAction(FileBasedRule rule, FileActionConfig action, ObjID objID, Vault vault, List<ObjID> targetIDs, List<ObjVerEx> targetObjs, ObjVerEx vaultSearch)
        {
            // The settings are resolved once, before the loop, so every target is handled by the
            // same action type; a null action gives null settings, which reaches the default
            // branch and throws for each target.
            ActionSettingsConfig actionConfig = action?.GetActionSettings();
            bool error = false;
            using (var op = new Fenleno.VAF.Logging.Operation(
                     Log,
                     $"Executing XmlProcessingModule.RunAction for rule {rule?.Name} and action {action?.Name}",
                     NLog.LogLevel.Info,
                     TraceActivity.ActivitySource,
                     TraceActivity.InternalOperations))
            {
                // Both the trigger and the target are re-read at the start of each pass, so every
                // target starts from its newest version, including one created by the previous
                // pass's CheckIn when the trigger is itself a target.
                foreach (ObjID targetID in targetIDs)
                {
                    // Get the latest version of triggerObj.
                    ObjVer latestTriggerObjVer = vault?.ObjectOperations?.GetLatestObjVerEx(objID, false, false, false);
                    ObjVerEx latestTriggerObj = new ObjVerEx(vault, latestTriggerObjVer);

                    ObjVer latestTargetObjVer = vault?.ObjectOperations?.GetLatestObjVerEx(targetID, false, false, false);
                    ObjVerEx latestTargetObj = new ObjVerEx(vault, latestTargetObjVer);

                    // Wildcards come from the trigger or from the target, depending on the rule's
                    // ApplyChangesTo; see GetFilenameWildcardsForAction.
                    IEnumerable<string> filenameWildcards = GetFilenameWildcardsForAction(rule, latestTriggerObj, latestTargetObj);
                    // Tracks only this target's failure and is passed to CheckIn, while error
                    // accumulates across all targets for the return value.
                    bool targetError = false;

                    try
                    {
                        // Check type of action config
                        switch (actionConfig)
                        {
                            // Pattern matching on the runtime settings type picks the action
                            // class; only the remove-element and add-element settings are handled
                            // here, and any other type throws into the catch below.
                            case RemoveElementSettingsConfig settings:

                                RemoveElementAction removeElementAction = new RemoveElementAction(settings.RemoveElement, filenameWildcards, Config);

                                // When the rule is null, changes default to the source object.
                                removeElementAction.ExecuteAction(rule, targetID, vault, rule?.ApplyChangesTo ?? CopyModeExt.SourceObject, Name);

                                break;
                            case AddElementSettingsConfig settings:

                                AddElementAction addElementAction = new AddElementAction(settings.AddElement, filenameWildcards, Config);

                                addElementAction.ExecuteAction(rule, targetID, vault, rule?.ApplyChangesTo ?? CopyModeExt.SourceObject, Name);

                                break;
                            default:
                                throw new InvalidOperationException($"Unsupported {Name} action type: settings");
                        }
                    }
                    catch (Exception e)
                    {
                        // Both flags are set before the rethrow check, so under Stop the exception
                        // leaves the method and neither CheckIn for this target nor any later
                        // target runs.
                        error = targetError = true;
                        if (rule != null && rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                            throw;
                        Log.Warn(e, "Error executing action {Action} on object {Obj}.", action?.Name, targetID.TryGetObjIDString());
                    }

                    // CheckIn runs for every target, even after a caught error. This is so the
                    // rule's static properties and the modified-by value are still applied, with
                    // this target's own error state.
                    CheckIn(latestTargetObj, rule, latestTriggerObj, vaultSearch, targetError);
                }
                // Marks the logging operation as failed when at least one target failed, even
                // though the loop itself ran to the end.
                if (error)
                    op.Fail();
            }
            return !error;
        }

        protected ObjVer RunAction(XmlProcessingRule rule, StateActionConfig action, ObjID objID, Vault vault)
        {
            throw new NotImplementedException();
        }

        protected ObjVer RunActions(XmlProcessingRule rule, List<StateActionConfig> actions, ObjID objID, Vault vault)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Multi-action form: for each target every enabled action runs in order, then one CheckIn
        /// commits what they produced; returns false if any action on any target failed.
        /// </summary>
        protected override bool RunActions(FileBasedRule rule, List<FileActionConfig> actions, ObjID objID, Vault vault, List<ObjID> targetIDs, List<ObjVerEx> targetObjs, ObjVerEx vaultSearch)
        {
            bool error = false;
            using (var op = new Fenleno.VAF.Logging.Operation(
                     Log,
                     $"Executing XmlProcessingModule.RunActions for rule {rule?.Name}",
                     NLog.LogLevel.Info,
                     TraceActivity.ActivitySource,
                     TraceActivity.InternalOperations))
            {
                foreach (ObjID targetID in targetIDs)
                {
                    // Created fresh for each target; the actions append the files whose content
                    // they changed, and CheckIn writes them back after all actions for this target
                    // have run.
                    List<ObjectFileForUpdate> modifiedFilesOnTargetObj = new List<ObjectFileForUpdate>();
                    bool targetError = false;

                    // Get the latest version of the target object.
                    ObjVer latestTargetObjVer = vault?.ObjectOperations?.GetLatestObjVerEx(targetID, false, false, false);
                    ObjVerEx latestTargetObj = new ObjVerEx(vault, latestTargetObjVer);

                    // Get the latest version of the trigger object.
                    ObjVer latestTriggerObjVer = vault?.ObjectOperations?.GetLatestObjVerEx(objID, false, false, false);
                    ObjVerEx latestTriggerObj = new ObjVerEx(vault, latestTriggerObjVer);

                    foreach (FileActionConfig action in actions)
                    {
                        // Null or disabled actions are skipped without counting as an error.
                        if (action == null || !action.Enabled)
                        {
                            continue;
                        }

                        ActionSettingsConfig actionConfig = action?.GetActionSettings();

                        try
                        {
                            // An action with no resolvable settings is skipped silently here,
                            // unlike the single-action RunAction, which throws for an unknown
                            // settings type.
                            if (actionConfig != null)
                            {
                                // Get the wildcards
                                IEnumerable<string> filenameWildcards = GetFilenameWildcardsForAction(rule, latestTriggerObj, latestTargetObj);

                                // The factory chooses the concrete file action from the settings,
                                // so this loop handles any action type the factory supports.
                                var fileAction = FileActionFactory.CreateAction(rule, action, actionConfig, Config, filenameWildcards);

                                // Execute the action
                                fileAction.ExecuteSingleAction(rule, targetID, vault, rule?.ApplyChangesTo ?? CopyModeExt.SourceObject, modifiedFilesOnTargetObj, Name, objID);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failing action does not stop the remaining actions for the same
                            // target unless the rule says Stop; the later actions still see the
                            // same list of modified files.
                            error = targetError = true;
                            if (rule != null && rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                                throw;
                            Log.Warn(e, "Error executing action {Action} on object {Obj}.", action?.Name, targetID.TryGetObjIDString());
                        }
                    }
                    // Runs once per target after all its actions, even when one of them failed,
                    // with targetError telling the static properties about that failure.
                    CheckIn(latestTargetObj, rule, latestTriggerObj, vaultSearch, targetError, modifiedFilesOnTargetObj);
                }
                if (error)
                    op.Fail();
            }
            return !error;
        }

        /// <summary>
        /// Extraction reads the trigger object's source file once, builds modifications for every
        /// target plus one shared set of created or updated objects, and commits them all at the
        /// end.
        /// </summary>
        protected override bool ExecuteDataExtraction(FileBasedRule rule, DataExtractionConfig extract, ObjID objID, Vault vault, List<ObjID> targetIDs, List<ObjVerEx> targetObjs, ObjVerEx vaultSearch)
        {
            // Gathers every update and creation across all targets so that nothing is written to
            // the vault until the loop has finished.
            var modifications = new UncommittedModification();
            bool error = false;
            using (var op = new Fenleno.VAF.Logging.Operation(
                     Log,
                     $"Executing Data Extraction for rule {rule?.Name}",
                     NLog.LogLevel.Info,
                     TraceActivity.ActivitySource,
                     TraceActivity.InternalOperations))
            {
                ObjVer objVer = vault?.ObjectOperations?.GetLatestObjVerEx(objID, false, false, false);
                ObjVerEx currObj = new ObjVerEx(vault, objVer);
                // The rule decides which file on the trigger object is the source; without one
                // there is nothing to extract.
                ObjectFile sourceFile = Helpers.Files.GetSourceFile(vault, currObj, rule);

                if (sourceFile == null)
                {
                    Log.Trace("There are no files for Data extraction on object version {ObjVer}.", objID.TryGetObjIDString());

                    // Returns before anything is committed and without marking the operation as
                    // failed, so a missing file is treated as a quiet no-op.
                    return false;
                }

                // The file is downloaded to a unique temporary location that is disposed with its
                // directory when this block ends.
                using (UniqueTmpFileDownloadLocation tempFile = new UniqueTmpFileDownloadLocation())
                {
                    tempFile.CleanDirectoryOnDisposal = true;

                    // The file is opened read-only with shared read access, and only for as long
                    // as it takes to copy it into memory.
                    using (FileStream fileStream = tempFile.DownloadFile(sourceFile, vault).TargetFile.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Rewinds to the start so that the copy below always takes the whole file.
                        fileStream.Position = 0;
                        // Copying into memory lets the temporary file be closed right after this
                        // block, while the bytes stay usable for every target.
                        fileStream.CopyTo(memoryStream);
                        // The memory stream to byte array convertion is necessary because of using XmlDocument in the 'CreateOrUpdateObjects' function
                        byte[] fileBytesArray = memoryStream.ToArray();

                        // Reused as the out target of both collection calls below; each call
                        // assigns a new list before it is added to the modifications.
                        List<ObjectForUpdate> updatePropsAndFiles;
                        // Guards the object creation and update step so it runs on the first
                        // target that reaches it; if that step throws for a target, the next
                        // target tries again.
                        bool objectsCollected = false;

                        foreach (ObjID targetID in targetIDs)
                        {
                            try
                            {
                                ObjVer latestTargetObjVer = vault?.ObjectOperations?.GetLatestObjVerEx(targetID, false, false, false);
                                ObjVerEx targetObj = new ObjVerEx(vault, latestTargetObjVer);

                                // Property and file changes are optional in the configuration;
                                // when absent, only objects are created or updated.
                                if (extract?.SetPropertiesAndFiles != null)
                                {
                                    // Logs at Info for business-critical rules and at Debug
                                    // otherwise; the using declaration ends this operation at the
                                    // close of the if block.
                                    using var opPropFiles = new Fenleno.VAF.Logging.Operation(
                                         Log,
                                         $"Get property and file modifications for rule {rule?.Name}",
                                         rule != null && rule.BusinessCritical ? NLog.LogLevel.Info : NLog.LogLevel.Debug,
                                         TraceActivity.ActivitySource,
                                         TraceActivity.InternalOperations);
                                    // Produces at most one ObjectForUpdate for this target, built
                                    // from values read out of the file bytes.
                                    SetPropertiesAndFilesOnSource(currObj, targetObj, vaultSearch, fileBytesArray, rule, extract, out updatePropsAndFiles);
                                    modifications.ObjectsForUpdate.AddRange(updatePropsAndFiles);
                                }

                                // The objects come from the trigger's file alone, so they are
                                // collected once, not again for each further target.
                                if (!objectsCollected)
                                {
                                    XmlProcessingHelpers.CreateOrUpdateObjects(vault, vaultSearch, fileBytesArray, rule, extract, out updatePropsAndFiles, out List<ObjectForCreation> createObjs, currObj);

                                    modifications.ObjectsForUpdate.AddRange(updatePropsAndFiles);
                                    modifications.ObjectsForCreation.AddRange(createObjs);
                                    objectsCollected = true;
                                }

                                // The counts are running totals over every target processed so
                                // far, not the numbers for this target alone.
                                Log.Info("Xml processing rule will try to create {NumCreate} object(s) and update {NumUpdate} object(s).", modifications.ObjectsForCreation?.Count, modifications.ObjectsForUpdate?.Count);
                            }
                            catch (Exception e)
                            {
                                // A failing target is logged and skipped, and the modifications
                                // already gathered for earlier targets are still committed below.
                                error = true;
                                if (rule != null && rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                                    throw;
                                Log.Warn(e, "Error executing Data Extraction on object {Obj}.", targetID.TryGetObjIDString());
                            }
                        }
                    }
                }
                // Commits after the temporary file has been disposed; the bytes needed have
                // already been turned into modifications.
                CommitModifications(vault, currObj, rule, vaultSearch, modifications);
                if (error)
                    op.Fail();
            }
            return !error;
        }

        /// <summary>
        /// Collects the property and file modifications for a target object from the content of the source file,
        /// based on the data extraction configuration.
        /// </summary>
        /// <param name="source">The source object whose vault is used to resolve the properties.</param>
        /// <param name="target">The target object to modify.</param>
        /// <param name="vaultSearch">The vault search object.</param>
        /// <param name="fileBytesArray">The source file as byte array.</param>
        /// <param name="rule">The fileBased rule for the operation.</param>
        /// <param name="extract">The data extraction configuration.</param>
        /// <param name="updateObjects">The list of properties and files to update for the target object.</param>
        private static void SetPropertiesAndFilesOnSource(ObjVerEx source, ObjVerEx target, ObjVerEx vaultSearch, byte[] fileBytesArray, FileBasedRule rule, DataExtractionConfig extract, out List<ObjectForUpdate> updateObjects)
        {
            // Always assigned, so the caller gets an empty list when nothing changed.
            updateObjects = new List<ObjectForUpdate>();
            List<PropertyValue> propsForUpdate = new List<PropertyValue>();
            List<ObjectFileToAdd> filesForAdd = new List<ObjectFileToAdd>();
            List<ObjectFileForUpdate> fileForUpdate = new List<ObjectFileForUpdate>();


            // A missing configuration yields an empty loop rather than an exception.
            foreach (var targetProp in extract?.SetPropertiesAndFiles?.SetProperties ?? Array.Empty<ExtensionKit.Common.Config.Xml.TargetProperty>())
            {
                // A property definition is looked up only for properties set from the XML; for
                // other entries it stays null, and SetPropertyValue receives the entry with a null
                // definition.
                PropertyDef targetPropDef = targetProp.SetFromXml ? source?.Vault?.GetPropertyDef(targetProp?.Property) : null;
                // For only set static properties or only runsearch.
                if (targetProp == null && targetPropDef == null && targetProp?.StaticProperty?.Property == null)
                    continue;

                // Adds any resulting values to propsForUpdate; the values are resolved through the
                // source object's vault.
                XmlProperties.SetPropertyValue(source?.Vault, vaultSearch, fileBytesArray, rule, extract, propsForUpdate, targetProp, targetPropDef, source);
            }

            foreach (var fileToAdd in extract?.SetPropertiesAndFiles?.SaveFiles ?? new List<ExtensionKit.Common.Config.Xml.File>())
            {
                // Each file entry extracted from the XML goes either into fileForUpdate or into
                // filesForAdd, decided by the helper from the target's files.
                Files.GetFileFromXml(target, fileBytesArray, fileToAdd, fileForUpdate, filesForAdd);
            }

            // Changed properties produce one update carrying the properties together with any
            // files.
            if (target != null && ObjectHelpers.WasAnyPropertyModifiedOrDeleted(target.ObjVer, target.Properties, propsForUpdate, null))
            {
                updateObjects.Add(new ObjectForUpdate(target.TryGetObjIDString(), updatedProperties: propsForUpdate, filesForUpdate: fileForUpdate, filesToAdd: filesForAdd, sfd: extract?.SetPropertiesAndFiles?.ConvertToSfd));
            }
            else if (target != null && !ObjectHelpers.WasAnyPropertyModifiedOrDeleted(target.ObjVer, target.Properties, propsForUpdate, null) && (fileForUpdate.Any() || filesForAdd.Any()))
            {
                updateObjects.Add(new ObjectForUpdate(target.TryGetObjIDString(), filesForUpdate: fileForUpdate, filesToAdd: filesForAdd, sfd: extract?.SetPropertiesAndFiles?.ConvertToSfd));
            }
        }

        /// <summary>
        /// Applies the collected modifications: every update first, each on the newest version of
        /// its object, and then every creation.
        /// </summary>
        protected void CommitModifications(Vault vault, ObjVerEx triggerObj, FileBasedRule rule, ObjVerEx vaultSearch, UncommittedModification modifications)
        {
            foreach (ObjectForUpdate update in modifications?.ObjectsForUpdate ?? new List<ObjectForUpdate>())
            {
                if (update == null)
                    continue;

                // Updates carry their object as a string; entries whose string does not parse to
                // an ObjID are skipped.
                ObjID objId = MFUtils.ParseObjIDString(update.ObjIdString);
                if (objId == null)
                    continue;

                // The ObjVerEx is built from type and ID alone and then refreshed, so the update
                // is applied to the object as it is now, not to the version seen while collecting.
                ObjVerEx obj = new ObjVerEx(vault, objId.Type, objId.ID);

                obj.Refresh();
                CommitPropertiesOnObjectDirectly(rule, obj, update);
                Log.Info("Rule updated object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }

            foreach (ObjectForCreation createObj in modifications?.ObjectsForCreation ?? new List<ObjectForCreation>())
            {
                using UniqueTmpFileDownloadLocation tmpLocation = new UniqueTmpFileDownloadLocation();
                // Have the temp directory cleaned up automatically.
                tmpLocation.CleanDirectoryOnDisposal = true;
                // Streams of the new object's files are written into the temporary directory,
                // which is removed when this iteration's using ends, after the object has been
                // created.
                SourceObjectFiles sourceObjectFiles = createObj.FilesToAdd.Any() ? createObj.ConvertStreamsToObjectFiles(tmpLocation.Directory) : new SourceObjectFilesClass();
                // Single-file is requested only when all three hold: the SFD flag, exactly one
                // file and the document type; for example, a document with two files is created as
                // multi-file even with SFD set.
                bool sfd = createObj.SFD && sourceObjectFiles.Count == 1 && createObj.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument;
                vault?.ObjectOperations?.CreateNewObjectExQuick(createObj.Type, createObj.Properties, sourceObjectFiles, sfd, true);
            }
        }

        /// <summary>
        /// Applies one update to one object inside a checkout that is undone if any step fails;
        /// returns without action for a null object or rule.
        /// </summary>
        private void CommitPropertiesOnObjectDirectly(FileBasedRule rule, ObjVerEx obj, ObjectForUpdate update)
        {
            if (obj == null || rule == null)
                return;

            // Nothing to apply at all: no property changes, no removals, no files and no ACL.
            if (!update.UpdatedProperties.Any() && !update.RemovedProperties.Any() && !update.FilesForUpdate.Any() && !update.FilesToAdd.Any() && update.UpdatedAcl.Acl == null)
            {
                return;
            }

            // This check also applies the property changes and removals to obj in memory; the
            // method goes on only when something changed or files need writing.
            if (!UpdatePropertiesOnObjectIfChanged(rule, obj, update.UpdatedProperties, update.RemovedProperties, update.UpdatedAcl) && !update.FilesForUpdate.Any() && !update.FilesToAdd.Any())
            {
                return;
            }

            bool checkout = false;
            try
            {
                // Returns whether this call did the checkout, so that only such a checkout is
                // ended or undone here.
                checkout = obj.StartRequireCheckedOut();
                ModifyObjectDirectly(rule, obj, update, checkout);
            }
            catch (Exception e)
            {
                // Attempt to undo any checkout if it's required
                if (checkout)
                {
                    try
                    {
                        // Undo failures are only logged so that the original error is the one that
                        // propagates.
                        obj.ForceUndoCheckout();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex, "Error undoing checkout of object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    }
                }

                // Every failure comes out as an XmlException that wraps the original exception.
                throw new XmlException($"Error updating properties on object {obj.TryGetObjVerString()}.", e);
            }
        }

        /// <summary>
        /// Reports whether anything would change, and applies removals and new values to obj in
        /// memory as a side effect; nothing is saved here.
        /// </summary>
        private bool UpdatePropertiesOnObjectIfChanged(FileBasedRule rule, ObjVerEx obj, IEnumerable<PropertyValue> newProps, IEnumerable<PropertyValue> deletedProps, AclForUpdate aclForUpdate)
        {
            // Both scope properties stay on every log entry written inside these usings, including
            // those from the helper calls.
            using (NLog.ScopeContext.PushProperty("Rules", new string[] { rule?.Name })) // This will add list of Rules to the logger context.
            using (NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (obj == null)
                    return false;
                bool deletedPropsChanged = RemoveDeletedPropertiesFromObject(obj, deletedProps);
                bool newPropsChanged = UpdateModifiedPropertiesOnObject(obj, newProps);
                // Any ACL present counts as a change; it is not compared with the object's current
                // permissions.
                bool aclChanged = aclForUpdate.Acl != null;
                return deletedPropsChanged || newPropsChanged || aclChanged;
            }
        }

        /// <summary>
        /// Sets only the properties whose values really differ and returns true if at least one was
        /// set.
        /// </summary>
        protected virtual bool UpdateModifiedPropertiesOnObject(ObjVerEx obj, IEnumerable<PropertyValue> newProps)
        {
            bool newPropsChanged = false;
            foreach (PropertyValue newProp in (newProps?.ToList() ?? new List<PropertyValue>()))
            {
                if (newProp == null)
                    continue;

                // A property the object doesn't have gives null here, so a value for it counts as
                // a change.
                TypedValue currValue = obj?.GetProperty(newProp.PropertyDef)?.Value;
                TypedValue newValue = newProp.Value;
                if (currValue == null && newValue == null)
                {
                    Log.Trace("Property {Prop} value hasn't changed on object {Obj}, version {ObjVer}.", newProp.PropertyDef, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    continue;
                }

                // The comparison rules are in ShouldPropertyBeChanged; a derived class can
                // override them.
                if (!ShouldPropertyBeChanged(newProp, currValue, newValue))
                {
                    Log.Trace("Property {Prop} value hasn't changed on object {Obj}, version {ObjVer}.", newProp.PropertyDef, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                    continue;
                }

                newPropsChanged = true;
                obj?.SetProperty(newProp);
            }

            return newPropsChanged;
        }

        /// <summary>
        /// Decides per data type whether newValue differs from currValue; the order of checks
        /// matters because the version-label rule must run before the null checks.
        /// </summary>
        protected virtual bool ShouldPropertyBeChanged(PropertyValue newProp, TypedValue currValue, TypedValue newValue)
        {
            if (currValue == null && newValue == null) return false; // Return early if both are null.

            // Returns true even for equal values, so these two properties are always written once
            // one side is not null.
            if (newProp.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionComment || newProp.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionLabel) // Always update version comment and version label properties
                return true;

            if (currValue == null || newValue == null) return true; // If one is null and the other isn't, they are different.

            // Lookups compare only the referenced item's ID: current 5 and new 5 means no change,
            // whatever else differs in the lookup.
            if (currValue.DataType == MFDataType.MFDatatypeLookup && newValue.DataType == MFDataType.MFDatatypeLookup) // Unset is compared by Lookup's Item field, which holds the destination's ID.
                return currValue.GetValueAsLookup()?.Item != newValue.GetValueAsLookup()?.Item;

            if (currValue.DataType == MFDataType.MFDatatypeMultiSelectLookup && newValue.DataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                // Compare Multi-Select Lookups as sets by equating their items by count and equality.
                MFilesAPI.Lookups currLookups = currValue.GetValueAsLookups(), newLookups = newValue.GetValueAsLookups();
                // Multi-select lookups compare as sets: {1, 2} against {2, 1} is equal and not
                // changed, while {1, 2} against {1} is changed.
                return !MFiles.VAF.Common.LookupsExtensionMethods.IsEqual(currLookups, newLookups, MFiles.VAF.Common.EqualityCompareOptions.IgnoreOrdering);
            }

            // A nonzero result from the comparer means the values differ.
            return MFilesHelpers.Compare(newValue, currValue) != 0; // Treat all other data types as simple comparables as a fallback.
        }

        /// <summary>
        /// Removes only the properties the object actually has, and returns true if at least one
        /// was removed.
        /// </summary>
        protected static bool RemoveDeletedPropertiesFromObject(ObjVerEx obj, IEnumerable<PropertyValue> deletedProps)
        {
            bool deletedPropToRemove = false;
            foreach (PropertyValue deletedProp in (deletedProps?.ToList() ?? new List<PropertyValue>()))
            {
                if (obj != null && deletedProp != null && obj.HasProperty(deletedProp.PropertyDef))
                {
                    deletedPropToRemove = true;
                    obj.RemoveProperty(deletedProp.PropertyDef);
                }
            }
            return deletedPropToRemove;
        }

        /// <summary>
        /// Runs inside the checkout opened by CommitPropertiesOnObjectDirectly; files go first,
        /// then properties, label, save, ACL, metadata in files and modified-by, and finally the
        /// check-in.
        /// </summary>
        private void ModifyObjectDirectly(FileBasedRule rule, ObjVerEx obj, ObjectForUpdate update, bool checkout)
        {
            // The update's collections are copied into lists before any vault call is made.
            List<PropertyValue> modified = update.UpdatedProperties.ToList();
            List<ObjectFileForUpdate> modifiedFiles = update.FilesForUpdate.ToList();
            List<ObjectFileToAdd> newFiles = update.FilesToAdd.ToList();
            AclForUpdate acl = update.UpdatedAcl;

            if (checkout)
            {
                Log.Trace("Checked out object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            // Files are changed before properties are saved, so the single-file flag changes made
            // in ModifyFiles happen before SaveProperties.
            ModifyFiles(modifiedFiles, newFiles, obj, update);
            // Sets the updated values again on top of those applied during the change check.
            ModifyProperties(obj, modified);

            // The version label is set unless the module's advanced settings turn it off.
            if (!Config.AdvancedSettings.DisableVersionLabel)
            {
                ObjectHelpers.TrySetLabel(obj);
            }

            // Writes all property changes made in memory in one save, before permissions and file
            // metadata are touched.
            obj.SaveProperties();

            // Set ACL
            if (acl?.Acl != null)
            {
                Log.Trace("The following ACL will be set on object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());

                // Works on the version that exists after the save; AllVersions decides whether
                // earlier versions get the ACL too.
                obj.Vault?.ObjectOperations.ChangePermissionsToACL(obj.ObjVer, acl.Acl, acl.AllVersions);
            }

            // Update metadata in file
            if (rule.UpdateMetadataInFiles)
            {
                // Runs after the save so the metadata written into the files reflects the new
                // property values.
                obj.Vault?.ObjectFileOperations?.UpdateMetadataInFile(obj.ObjVer);
            }

            SetModifiedBy(rule, obj);
            // Checks in only when this code did the checkout, as passed in by the caller.
            obj.EndRequireCheckedOut(checkout);
            if (checkout)
            {
                Log.Trace("Checked in object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
        }

        private static void ModifyProperties(ObjVerEx obj, List<PropertyValue> modified)
        {
            // The list is formatted as PropertyDef=DisplayValue pairs, for example "100=Invoice".
            Log.Trace("The following properties will be updated on object {Obj}, version {ObjVer}: {ModifiedProperties}.", obj.TryGetObjIDString(), obj.TryGetObjVerString(), modified.Select(p => string.Format("{0}={1}", p?.PropertyDef, p?.TypedValue?.DisplayValue)));

            foreach (PropertyValue p in modified)
            {
                obj.SetProperty(p);
            }
        }

        /// <summary>
        /// Replaces changed file contents, adds new files and then may switch the document back to
        /// single-file; nothing happens when both lists are empty.
        /// </summary>
        private static void ModifyFiles(List<ObjectFileForUpdate> modifiedFiles, List<ObjectFileToAdd> newFiles, ObjVerEx obj, ObjectForUpdate update)
        {
            // Files to update
            if (modifiedFiles.Any() || newFiles.Any())
            {
                Log.Trace("The following files will be updated on object {Obj}, version {ObjVer}: {ModifiedFiles}.", obj.TryGetObjIDString(), obj.TryGetObjVerString(), modifiedFiles.Select(p => p?.Title + "." + p?.Extension));
                foreach (ObjectFileForUpdate p in modifiedFiles)
                {
                    ReplaceFileContent(obj, p);
                }

                // Files to add
                Log.Trace("The following files will be added to object {Obj}, version {ObjVer}: {NewFiles}.", obj.TryGetObjIDString(), obj.TryGetObjVerString(), newFiles.Select(p => p?.Title + "." + p?.Extension));

                // Only documents flagged as single-file need this step; other object types add
                // files directly.
                if (newFiles.Any() && obj.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument && obj.Info.SingleFile)
                {
                    // AddFile can't add a 2nd file to a single-file doc, so set it as multi-file first.
                    obj.SaveProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, false);
                }
                foreach (var p in newFiles)
                {
                    obj.Vault.ObjectFileOperations.AddFile(obj.ObjVer, obj.Vault, p.Title, p.Extension, p.File);
                }

                // Convert to single file document
                ConvertToSfd(obj, update);
            }
        }

        /// <summary>
        /// Turns a document back into single-file only when the update asks for it and the object
        /// has exactly one file; with two or more files it stays multi-file.
        /// </summary>
        private static void ConvertToSfd(ObjVerEx obj, ObjectForUpdate update)
        {
            if (update.SFD && obj.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument)
            {
                var numFiles = (obj.Vault.ObjectFileOperations.GetFiles(obj.ObjVer) as ObjectFiles)?.Cast<ObjectFile>().ToList() ?? new List<ObjectFile>();

                if (numFiles.Count == 1)
                {
                    obj.SaveProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, true);
                }
            }
        }

        /// <summary>
        /// Completes a target after its actions in one checkout: replaces the collected file
        /// contents, saves the rule's static properties and sets modified-by, then checks in if
        /// this call checked out.
        /// </summary>
        protected void CheckIn(ObjVerEx targetObj, FileBasedRule rule, ObjVerEx triggerObj, ObjVerEx vaultSearch, bool isError, List<ObjectFileForUpdate> filesForUpdate = null)
        {
            bool checkoutRequired = false;
            try
            {
                checkoutRequired = targetObj.StartRequireCheckedOut();

                // Null for the single-action path, where the actions write their own files; the
                // multi-action path passes the files its actions collected.
                if (filesForUpdate != null)
                {
                    foreach (ObjectFileForUpdate file in filesForUpdate)
                    {
                        ReplaceFileContent(targetObj, file);
                    }
                }

                if (rule.SetProperties != null)
                {
                    // The static properties are built from the trigger, the vault search and the
                    // target, with isError passed through so they can reflect this target's
                    // failure.
                    foreach (PropertyValue prop in AddStaticProperties(rule, triggerObj, vaultSearch, targetObj, isError))
                    {
                        targetObj.SaveProperty(prop);
                    }
                }

                SetModifiedBy(rule, targetObj);
                targetObj.EndRequireCheckedOut(checkoutRequired);

                if (checkoutRequired)
                    Log.Trace("All actions executed on object " + targetObj.TryGetObjVerString());
            }
            catch (Exception e)
            {
                // Failures are logged and the checkout is undone, then the exception is rethrown
                // only under Stop; otherwise the caller carries on with the next target.
                Log.Warn(e, "Failed to commit changes for rule {Rule} on object {Obj}.", rule?.Name, targetObj.TryGetObjVerString());

                if (checkoutRequired)
                {
                    try
                    {
                        targetObj.ForceUndoCheckout();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex, "Error undoing checkout of object {Obj}.", targetObj.TryGetObjVerString());
                    }
                }

                if (rule != null && rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                    throw;
            }
        }

        /// <summary>
        /// Finds the object's file whose title and extension match and replaces its content; with
        /// no files, nothing happens.
        /// </summary>
        private static void ReplaceFileContent(ObjVerEx obj, ObjectFileForUpdate file)
        {
            List<ObjectFile> objFiles = ObjectHelpers.GetFilesFromObject(obj).ToList();

            if (objFiles.Any())
            {
                // First throws when files exist but none matches the title and extension; the
                // caller's catch then handles it.
                objFiles.First(m => m?.Title == file.Title && m?.Extension == file?.Extension).ReplaceFileContent(obj.Vault, file.UpdatedFile, 81920);
            }
        }

        /// <summary>
        /// Chooses which object's files the wildcards are taken from.
        /// </summary>
        private static IEnumerable<string> GetFilenameWildcardsForAction(FileBasedRule rule, ObjVerEx triggerObj, ObjVerEx targetObj)
        {
            // ApplyChangesTo set to SourceObject uses the trigger object, and every other value
            // uses the target; a null rule also means the target.
            ObjVerEx toApplyTo = rule != null && rule.ApplyChangesTo == CopyModeExt.SourceObject ? triggerObj : targetObj;

            // Falls back to the single wildcard "*" when the rule is null or gives no wildcards,
            // so every file name matches.
            return rule?.GetFilenameWildcards(toApplyTo) ?? new[] { "*" };
        }
    }
}
