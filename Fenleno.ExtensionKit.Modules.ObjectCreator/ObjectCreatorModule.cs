/*
 * Builds in-memory descriptions of objects to create or overwrite when a create-object rule fires,
 * and after the base class commits them it links the new objects back to the trigger and
 * search-result objects. ExecuteRuleInMemory walks each configured NewObject.
 * CreateObjectsInMemory asks CreateObject for candidates, either built manually or copied from
 * templates, optionally once per lookup of an iterator property. Duplicate detection then sorts
 * each candidate into a created list or an updated list. CommitRuleModifications runs the base
 * commit first and only then adds the configured reference properties, so references are written
 * only for objects the commit reports as created.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using NLog;
using System;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.VaultModifications;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using static Fenleno.ExtensionKit.Common.ExecutionContext;
using Fenleno.ExtensionKit.Common.ExtensionMethods;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Exceptions;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFiles.VAF.Core;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Exceptions.ModuleExceptions;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DuplicateDetection;
using MFiles.VAF.MultiserverMode;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator
{
    public class ObjectCreatorModule: Module.Modules.TriggerBased.TriggerBasedModuleHybrid<
        Config.Configuration, 
        Config.CreateObjectRuleGroup, 
        Config.CreateObjectRule,
        Common.Config.Common.AdvancedModuleSettings>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public override ushort EventId => 8010;

        public override string Key => "ObjectCreator";

        public override string Name => "Object Creation";

        public override string Description => "Define rules for automatic object creation.";

        public ObjectCreatorModule(IApplicationLicense license, Config.Configuration config, Common.Config.Environments.EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, MFiles.VAF.AppTasks.TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
        }

        /// <summary>
        /// Pushes the rule name and BusinessCritical flag into the NLog scope, so every log line
        /// written during this call carries them. Each NewObject is handled by
        /// CreateObjectsInMemory and the non-null results are gathered into one
        /// UncommittedRuleModifications.
        /// </summary>
        protected override UncommittedRuleModifications ExecuteRuleInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, CreateObjectRule rule, TriggerMatchType matchType, Common.ExecutionContext executionContext, int currentUserID = -1)
        {
            using var rulePropContext = NLog.ScopeContext.PushProperty("Rules", new string[] { rule?.Name });
            using var businessCriticalContext = NLog.ScopeContext.PushProperty(nameof(CreateObjectRule.BusinessCritical), rule?.BusinessCritical);

            // Built before the guards, so a null trigger, null rule or disabled rule still returns
            // an empty but non-null modification set that carries the IDs.
            var modifications = new UncommittedRuleModifications(rule, triggerObj?.ObjID, vaultSearch?.ObjID);

            if (triggerObj == null || rule == null || !rule.Enabled)
                return modifications;
            // A null NewObjects list is treated the same as an empty one.
            var newObjects = rule.NewObjects?.ToArray() ?? new NewObject[0];
            if (!newObjects.Any())
            {
                // With no new objects, only Stop fails the rule; every other behaviour
                // logs a warning and returns the empty modification set.
                switch(rule.ErrorHandlingBehaviour)
                {
                    case ErrorHandlingBehaviour.Stop:
                        throw new ObjectCreatorRuleException(rule, $"Error creating objects using rule '{rule.Name}'. No new objects configured.");
                    default:
                        logger.Warn("Error creating objects using rule on source {Obj}, version {ObjVer}. No new objects configured.", triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString());
                        return modifications;
                }
            }
            // Each NewObject index is processed on its own. A null result means that entry failed
            // under a non-Stop behaviour and is simply left out. For example, with three
            // NewObjects where the second throws under a non-Stop behaviour, two modifications are
            // returned.
            for (var i = 0; i < newObjects.Length; i++)
            {
                UncommittedModification object_for_create = CreateObjectsInMemory(triggerObj, vaultSearch, rule, newObjects, i);
                if (object_for_create != null)
                    modifications?.Modifications?.Add(object_for_create);
            }
            return modifications;
        }

        /// <summary>
        /// Builds the created and updated lists for the NewObject at position idx. It uses the
        /// iterator path when an iterator property is configured and resolved, and a single
        /// CreateObject call otherwise. Any exception is logged with the 1-based position. It is
        /// rethrown as ObjectCreatorRuleException only when the rule's behaviour is Stop; otherwise
        /// null is returned so the caller skips this entry.
        /// </summary>
        private UncommittedModification CreateObjectsInMemory(ObjVerEx triggerObj, ObjVerEx vaultSearch, CreateObjectRule rule, NewObject[] newObjects, int idx)
        {
            UncommittedModification object_for_create;
            try
            {
                List<ObjectForCreation> created = new List<ObjectForCreation>();
                List<ObjectForUpdate> updated = new List<ObjectForUpdate>();

                if (newObjects?[idx]?.AdvancedSettings?.IteratorProperty != null
                    && newObjects[idx]?.AdvancedSettings?.IteratorProperty.IsResolved == true)
                {
                    int counter = 0;
                    // Missing lookups or a null trigger give zero items, so the iterator path then
                    // returns an empty modification. The counter is pre-incremented, so lookups A,
                    // B and C get iterator indices 1, 2 and 3.
                    var items = triggerObj?.GetLookups(newObjects[idx].AdvancedSettings.IteratorProperty)?.Cast<Lookup>() ?? new Lookup[0];
                    foreach (var item in items)
                    {
                        // A null rule falls back to a 60 search timeout and to Stop for property
                        // errors.
                        var object_to_create = CreateObject(
                            triggerObj,
                            vaultSearch,
                            newObjects[idx],
                            rule?.SearchTimeout ?? 60,
                            rule?.PropertyErrorHandlingBehaviour ?? ErrorHandlingBehaviour.Stop,
                            item,
                            ++counter);

                        // CreateObjectManually returns a single null when it bails out, and
                        // template creation can yield null entries. A batch containing any null is
                        // dropped whole for this item instead of being partly queued.
                        if (object_to_create != null && !object_to_create.Any(co => co == null))
                        {
                            HandleDuplicatedObjects(triggerObj, newObjects, idx, created, updated, item, object_to_create);
                        }
                    }
                    // Returns from inside the try, so the iterator path never reaches the
                    // single-call code below, while its exceptions still go to the catch.
                    return new UncommittedModification(updated, created);
                }

                IEnumerable<ObjectForCreation> objects_to_create = CreateObject(triggerObj, vaultSearch, newObjects != null ? newObjects[idx] : null, rule?.SearchTimeout ?? 60, rule?.PropertyErrorHandlingBehaviour ?? ErrorHandlingBehaviour.Stop);

                // With duplicate checking, candidates are matched against existing objects.
                // Without it, every candidate is queued for creation as is.
                if (newObjects[idx]?.CheckForDuplicates == true)
                {
                    CreateOrUpdateObjects(triggerObj, newObjects, idx, created, updated, objects_to_create);
                }
                else
                {
                    created.AddRange(objects_to_create);
                    // The position is logged 1-based, matching the error messages.
                    logger.Info("Creating {Idx}. object using rule on source {Obj}, version {ObjVer}.", idx + 1, triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString());
                }
                object_for_create = new UncommittedModification(updated, created);
            }
            catch (Exception ex)
            {
                logger.Warn("Error creating {Idx}. object using rule on source {Obj}, version {ObjVer}. " + OtherHelpers.GetAllExceptionMessages(ex), idx + 1, triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString());
                // With a null rule nothing is rethrown and the entry is always skipped.
                if(rule != null)
                    if (rule.ErrorHandlingBehaviour == ErrorHandlingBehaviour.Stop)
                        throw new ObjectCreatorRuleException(rule, $"Error creating {idx + 1}. object using rule '{rule.Name}'.", ex);
                return null;
            }
            return object_for_create;
        }

        /// <summary>
        /// Used only on the iterator path. When CheckForDuplicates is set, it hands the candidates
        /// to CreateOrUpdateObjects and returns before logging. Otherwise all candidates go
        /// straight to created and the iterator item's display value is logged. The item is used
        /// only for that log line.
        /// </summary>
        private void HandleDuplicatedObjects(ObjVerEx triggerObj, NewObject[] newObjects, int idx, List<ObjectForCreation> created, List<ObjectForUpdate> updated, Lookup item, IEnumerable<ObjectForCreation> createdObject)
        {
            bool check_for_duplicates = newObjects[idx].CheckForDuplicates;
            if (check_for_duplicates)
            {
                CreateOrUpdateObjects(triggerObj, newObjects, idx, created, updated, createdObject);
                return;
            }
            else
            {
                created.AddRange(createdObject);
            }
            logger.Info("Creating {Idx}. object for iterator item {Item} using rule on source {Obj}, version {ObjVer}.", idx + 1, item?.DisplayValue, triggerObj.TryGetObjIDString(), triggerObj.TryGetObjVerString());
        }

        /// <summary>
        /// Goes through the candidates one by one, so each can land in created, in updated, or
        /// nowhere (Skip). The duplicate query for a candidate uses the candidate's own property
        /// values, the detection rule's object type and the trigger's vault.
        /// </summary>
        private void CreateOrUpdateObjects(ObjVerEx triggerObj, NewObject[] newObjects, int idx, List<ObjectForCreation> created, List<ObjectForUpdate> updated, IEnumerable<ObjectForCreation> createdObject)
        {
            foreach (var obj in createdObject)
            {
                // Settings are rebuilt from the NewObject for every candidate and handed on to
                // ProcessDuplicateDetection together with the matched rule.
                var duplicateDetectionSettings = new DuplicateDetectionSettings(newObjects[idx]);
                // The duplicate rules are checked in order and the first rule that finds an
                // original decides; an object with no original under any rule is added once.
                ObjVerEx duplicateOriginalObject = null;
                DuplicateDetectionRule matchedRule = null;
                foreach(var duplicateRule in newObjects[idx].DuplicateDetectionRules)
                {
                    duplicateOriginalObject = duplicateDetectionSettings?.GetOriginalOfDuplicate(triggerObj.Vault, duplicateRule.ObjType, obj.Properties);
                    if(duplicateOriginalObject != null)
                    {
                        matchedRule = duplicateRule;
                        break;
                    }
                }
                if(duplicateOriginalObject != null)
                    ProcessDuplicateDetection(
                        duplicateOriginalObject,
                        matchedRule, 
                        duplicateDetectionSettings, 
                        obj, 
                        created, 
                        updated);
                else
                    created.Add(obj);
            }
        }

        /// <summary>
        /// Applies the behaviour configured for the matched rule's object type ID. Skip adds
        /// nothing, Overwrite queues an update of the original instead of a creation, and CreateNew
        /// falls through to the final created.Add. Any other value throws
        /// ObjectCreatorNewObjectException.
        /// </summary>
        private void ProcessDuplicateDetection(ObjVerEx duplicate, DuplicateDetectionRule duplicateRule, DuplicateDetectionSettings duplicateDetectionSettings, ObjectForCreation obj, List<ObjectForCreation> created, List<ObjectForUpdate> updated)
        {
            ObjectForUpdate object_for_update;

            var setting = duplicateDetectionSettings?.Settings?.ContainsKey(duplicateRule.ObjType.ID) == true ?
                    duplicateDetectionSettings?.Settings[duplicateRule.ObjType.ID] : null;
            switch (setting.Behavior)
            {
                case DuplicateObjectBehavior.Skip:
                    logger.Info("Skipping creating new object, because it is a duplicate of object {DuplicateOriginalObject}.", duplicate.ObjVer.TryGetObjVerString());
                    return;
                // The return keeps the candidate out of created, so the original is changed
                // instead of a new object being made.
                case DuplicateObjectBehavior.Overwrite:
                    logger.Info("Overwriting object {DuplicateOriginalObject}.", duplicate.ObjVer.TryGetObjVerString());
                    object_for_update = GetObjectForUpdate(duplicate, obj);
                    updated.Add(object_for_update);

                    return;
                case DuplicateObjectBehavior.CreateNew:
                    logger.Info("Creating new object, although it is a duplicate of object {DuplicateOriginalObject}.", duplicate.ObjVer.TryGetObjVerString());
                    break;
                default:
                    throw new ObjectCreatorNewObjectException(string.Format("Unrecognized duplicate object behavior {0}", setting?.Behavior));
            }
            created.Add(obj);
        }

        /// <summary>
        /// Carries every property of the candidate over unchanged, each cast to PropertyValue. The
        /// original is therefore overwritten with exactly the values that would have been used for
        /// creation. The target is identified by the duplicate's ObjID string.
        /// </summary>
        public ObjectForUpdate GetObjectForUpdate(ObjVerEx duplicate, ObjectForCreation obj)
        {
            List<PropertyValue> props_for_update = new List<PropertyValue>();
            foreach (var prop_for_creation in obj.Properties)
            {
                props_for_update.Add((PropertyValue)prop_for_creation);
            }

            return new ObjectForUpdate(duplicate.TryGetObjIDString(), props_for_update);
        }

        /// <summary>
        /// Delegates the write to the base class and returns null if it does. Afterwards, for every
        /// committed created object whose Configuration is a NewObject, it sets the reference
        /// properties that NewObject configures. Each object is handled in its own call, so a
        /// source referenced by three new objects is updated three times. An AggregateException
        /// from AddCreatedObjectReferences propagates out of this method.
        /// </summary>
        public override CommittedRuleVaultModifications CommitRuleModifications(UncommittedRuleModifications modifications, Vault vault, Common.ExecutionContext executionContext, MFEventHandlerType eventType, int currentUserID = -1)
        {
            var result = base.CommitRuleModifications(modifications, vault, executionContext, eventType, currentUserID);

            if (result == null)
                return null;
            // Source and search result are rebuilt from the stored type and ID against the vault
            // passed to the commit, since the modification set holds only IDs.
            var source = modifications?.Source != null ? new ObjVerEx(vault, modifications.Source.Type, modifications.Source.ID) : null;
            var searchResult = modifications?.VaultSearchResult != null ? new ObjVerEx(vault, modifications.VaultSearchResult.Type, modifications.VaultSearchResult.ID) : null;
            // A null Modifications list yields no objects, and null entries are skipped before
            // flattening their CreatedObjects.
            foreach (var newObject in result.Modifications?.Where(m => m != null).SelectMany(m => m.CreatedObjects) ?? new CommittedObject[0])
            {
                var configuration = newObject?.Configuration as NewObject;
                if (configuration != null)
                    AddCreatedObjectReferences(new ObjVerEx[] { new ObjVerEx(vault, newObject.Type, newObject.ID) }, 
                        configuration, source, searchResult);
            }
            return result;
        }

        /// <summary>
        /// Dispatches on CreateType. Manual returns a one-element array, and FromTemplate returns
        /// one candidate per template found, possibly none. A null NewObject or an unknown
        /// CreateType throws ObjectCreatorNewObjectException.
        /// </summary>
        private IEnumerable<ObjectForCreation> CreateObject(ObjVerEx source, ObjVerEx searchResult, NewObject newObject, int searchTimeout, ErrorHandlingBehaviour propertyErrorHandlingBehaviour, Lookup iteratorItem = null, int? i = default)
        {
            switch (newObject)
            {
                case null:
                    throw new ObjectCreatorNewObjectException("Rule not configured properly. New object is not configured.");

                case NewObject n_obj when n_obj.CreateType == CreateType.Manual:
                    return new ObjectForCreation[] { CreateObjectManually(source, searchResult, newObject, propertyErrorHandlingBehaviour, iteratorItem, i) };
                case NewObject n_obj when n_obj.CreateType == CreateType.FromTemplate:
                    return CreateObjectFromTemplates(source, searchResult, newObject, searchTimeout, propertyErrorHandlingBehaviour, iteratorItem, i);

                default:
                    throw new ObjectCreatorNewObjectException(newObject, "Rule not configured properly. New object is not configured.");
            }
        }

        /// <summary>
        /// Writes references to the created objects onto the source and onto the search result,
        /// each only when its Reference is configured and the list is non-empty. The two updates
        /// sit in separate try blocks, so a failure on the source does not stop the search-result
        /// update. Both failures are collected and thrown together as one AggregateException.
        /// </summary>
        private void AddCreatedObjectReferences(IEnumerable<ObjVerEx> created, NewObject rule, ObjVerEx source, ObjVerEx searchResult, int currentUserID = -1)
        {
            List<Exception> exceptions = new List<Exception>();
            List<ObjVerEx> created_l = created?.ToList() ?? new List<ObjVerEx>();

            try
            {
                if (rule?.NewObjectRefOnSource != null)
                {
                    if (created_l.Any())
                    {
                        UpdateReferencePropertyOnObject(source, rule.NewObjectRefOnSource, created_l, currentUserID);
                    }
                }
            }
            catch (Exception ex)
            {
                exceptions.Add(new ObjectCreatorNewObjectException(rule, $"Error adding created object(s) reference to object {source?.TryGetObjVerString()}.", ex));
            }
            try
            {
                if(rule?.NewObjectRefOnSearchResult != null)
                {
                    if(created_l.Any())
                    {
                        // The search-result update always passes -1, so the modified-by user is
                        // never set there, unlike the source update.
                        UpdateReferencePropertyOnObject(searchResult, rule.NewObjectRefOnSearchResult, created_l, -1);
                    }
                }
            }
            catch(Exception ex)
            {
                exceptions.Add(new ObjectCreatorNewObjectException(rule, $"Error adding created object(s) reference to object {searchResult?.TryGetObjVerString()}.", ex));
            }

            if (exceptions.Any())
            {
                throw new AggregateException(exceptions.ToArray());
            }
        }

        /// <summary>
        /// Chooses where the templates come from and builds one candidate from each. Source uses
        /// the trigger itself, while the others read a reference on the source, a fixed object or a
        /// search. A TemplateType not listed yields null, which is read as an empty list, so no
        /// candidates are built. A TemplateType that does not match the outer pattern is reported
        /// as not configured.
        /// </summary>
        private IEnumerable<ObjectForCreation> CreateObjectFromTemplates(ObjVerEx source, ObjVerEx searchResult, NewObject rule, int searchTimeout, ErrorHandlingBehaviour propertyErrorHandlingBehaviour, Lookup iteratorItem = null, int? i = default)
        {
            var object_for_creation = new List<ObjectForCreation>();
            switch (rule)
            {
                case NewObject ro when ro.TemplateType is TemplateType tt:

                    List<ObjVerEx> templates;
                    switch (rule.TemplateType)
                    {
                        case TemplateType.Source:
                            templates = new List<ObjVerEx>() { source };
                            break;
                        case TemplateType.ReferenceOnSource:
                            templates = GetTemplatesFromReference(source, rule);
                            break;
                        case TemplateType.StaticObject:
                            templates = GetStaticTemplates(source, rule);
                            break;
                        case TemplateType.SearchResult:
                            templates = SearchForTemplates(source, rule, searchTimeout);
                            break;
                        default:
                            templates = null;
                            break;
                    }
                    foreach (var template in templates ?? new List<ObjVerEx>())
                    {
                        object_for_creation.Add(CreateObjectFromTemplate(source, template, searchResult, rule, propertyErrorHandlingBehaviour, iteratorItem, i));
                    }
                    break;

                default:
                    throw new ObjectCreatorNewObjectException(rule, "Rule not configured properly. Template type is not configured.");
            }

            return object_for_creation;
        }

        /// <summary>
        /// Returns null, meaning no templates, when the rule or source is null. Throws when search
        /// conditions are missing or empty. Otherwise it runs SearchForObject.Find in the source's
        /// vault with the given timeout.
        /// </summary>
        private static List<ObjVerEx> SearchForTemplates(ObjVerEx source, NewObject rule, int searchTimeout)
        {
            switch (rule)
            {
                case null:
                    return null;
                case var _ when source == null:
                    return null;
                case NewObject _ when rule.SearchForObject?.SearchConditions == null || !rule.SearchForObject.SearchConditions.Any():
                    throw new ObjectCreatorNewObjectException(rule, "Rule not configured properly. Template search conditions are not set.");
                default:
                    return rule.SearchForObject.Find(source.Vault, searchTimeout);
            }
        }

        /// <summary>
        /// Requires a non-empty template type and an ID. It then loads the latest version of that
        /// one object from the source's vault and wraps it in a single-element list.
        /// </summary>
        private static List<ObjVerEx> GetStaticTemplates(ObjVerEx source, NewObject rule)
        {
            switch (rule)
            {
                case null:
                    return null;
                case var _ when source == null:
                    return null;
                case var _ when !(rule.TemplateObject?.Type is MFIdentifier mfid) || mfid.IsEmpty || !rule.TemplateObject.ID.HasValue:
                    throw new ObjectCreatorNewObjectException(rule, "Rule not configured properly. Template object is not selected.");
            }

            var template_objver = source.Vault?.ObjectOperations?.GetLatestObjVerEx(new ObjID() { ID = rule.TemplateObject.ID.Value, Type = (int)rule.TemplateObject.Type }, true, false, false);
            var result = new List<ObjVerEx>();
            result.Add(new ObjVerEx(source.Vault, template_objver));
            return result;
        }

        /// <summary>
        /// The property check runs before the null-source check, so a missing or empty
        /// TemplateProperty throws even when there is no source. Otherwise the templates are the
        /// objects the source directly references through that property.
        /// </summary>
        private static List<ObjVerEx> GetTemplatesFromReference(ObjVerEx source, NewObject rule)
        {
            switch (rule)
            {
                case var _ when !(rule?.TemplateProperty is MFIdentifier p) || p.IsEmpty:
                    throw new ObjectCreatorNewObjectException(rule, "Rule not configured properly. Template property is not selected.");
                case var _ when source == null:
                    return null;
                default:
                    return source.GetDirectReferences(rule.TemplateProperty, false, true);
            }
        }

        /// <summary>
        /// Returns null when source or template is null. Property values and files are gathered
        /// first under one error message. The template's properties are then reworked under a
        /// second message, so failures name the phase they came from.
        /// </summary>
        private ObjectForCreation CreateObjectFromTemplate(ObjVerEx source, ObjVerEx template, ObjVerEx searchResult, NewObject rule, ErrorHandlingBehaviour propertyErrorHandlingBehaviour, Lookup iteratorItem = null, int? i = default)
        {
            switch (source)
            {
                case ObjVerEx _ when template != null:
                    break;
                default:
                    return null;
            }
            List<PropertyValue> properties_to_set;
            SourceObjectFiles files;
            try
            {
                properties_to_set = GetPropertiesToSet(source, searchResult, rule, propertyErrorHandlingBehaviour, iteratorItem, i);

                files = GetFilesFromTemplate(source, template, properties_to_set, rule);
            }
            catch(Exception ex)
            {
                throw new ObjectCreatorNewObjectException(rule, $"Error getting template {template.TryGetObjVerString()} for object creation.",ex);
            }
            try
            {
                MFilesAPI.PropertyValues props = template.Properties.Clone();
                // True only for a document template with exactly one file and SingleFile set. For
                // example, a document template with two files gives false even with SingleFile on.
                var single_file_object = files != null && files.Count == 1 && template.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument && rule.SingleFile;
                // The existing single-file entry is removed before the computed one is added, so
                // the collection holds just one value for it.
                props.RemoveProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject);
                PropertyValue single_file_property = new PropertyValueClass
                {
                    PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject
                };
                single_file_property?.Value?.SetValue(MFDataType.MFDatatypeBoolean, single_file_object);
                if (props != null)
                {
                    props.Add(-1, single_file_property);
                }

                // The rule's values are overlaid before PropertiesForRemoval runs, so a configured
                // removal also strips a value the rule itself set.
                UpdatePropertyCollectionFromSource(props, source, rule, properties_to_set);
                
                if (props != null)
                {
                    // The forced workflow is chosen from the template's class, not from any class
                    // value the rule may have overlaid.
                    MFilesHelpers.SetForcedWorkflow(props, template.Class, source.Vault);
                }
                RemovePropertiesForRemoval(rule, props);
                return new ObjectForCreation(template.Type, props, files, rule, single_file_object);
            }
            catch(Exception ex)
            {
                throw new ObjectCreatorNewObjectException(rule, "Error creating new object from template " + template.TryGetObjVerString() + ".", ex);
            }
        }

        /// <summary>
        /// Removes each configured property that is non-empty, has an ID and exists in the
        /// collection. Entries that fail any of these tests are ignored without error.
        /// </summary>
        private static void RemovePropertiesForRemoval(NewObject rule, MFilesAPI.PropertyValues collection)
        {
            switch(rule) 
            {
                case var _ when rule?.PropertiesForRemoval?.Any() == true:
                    break;
                default:
                    return;
            }
            foreach (var property in rule.PropertiesForRemoval)
            {
                switch (property)
                {
                    case MFIdentifier p when !p.IsEmpty && p.IsIDAvailable && collection.Exists(p.ID):
                        collection.RemoveProperty(p.ID);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns null, meaning no files, when any input is null or the template has no file
        /// collection. Otherwise the template version's files are turned into source files. With
        /// RenameFiles on, a file titled exactly like the template's name value gets the new
        /// object's name instead. For example, the title "Offer Template" becomes "Offer 42" when
        /// the rule sets the name to "Offer 42".
        /// </summary>
        private MFilesAPI.SourceObjectFiles GetFilesFromTemplate(ObjVerEx source, ObjVerEx template, IEnumerable<PropertyValue> properties, NewObject rule)
        {
            switch (source)
            {
                case var _ when source == null:
                case var _ when template == null:
                case var _ when rule == null:
                    return null;
            }
            var currfiles = source.Vault?.ObjectFileOperations?.GetFiles(template.ObjVer);
            switch (currfiles)
            {
                case var _ when currfiles == null:
                    return null;
            }
            var files = MFiles.VAF.Common.MFFileHelper.ObjectFilesToSourceFiles(source.Vault, currfiles);

            switch (rule.RenameFiles)
            {
                case false:
                    return files;
            }

            // Without the template's class the name property is unknown, so the files are kept
            // unrenamed.
            var template_class = source.Vault?.ClassOperations?.GetObjectClass(template.Class);
            switch (template_class)
            {
                case var _ when template_class == null:
                    return files;
            }
            var folder_name = template?.GetPropertyText((MFIdentifier)template_class.NamePropertyDef)?.ToValidFileName();
            // The new name comes only from the values the rule sets. If the rule does not set the
            // name property, the file_name is blank and nothing is renamed.
            var file_name = properties?.FirstOrDefault(p => p?.PropertyDef == template_class?.NamePropertyDef)?.GetValueAsUnlocalizedText()?.ToValidFileName();
            if (string.IsNullOrWhiteSpace(file_name))
                return files;
            foreach (var file in files ?? new SourceObjectFilesClass())
            {
                switch (file)
                {
                    // Only titles that match the template's name are renamed; other files keep
                    // their titles.
                    case SourceObjectFile ofile when ofile != null && ofile?.Title == folder_name:
                        ofile.Title = file_name;
                        break;
                    default:
                        break;
                }

            }
            return files;
        }

        /// <summary>
        /// Builds a candidate from scratch, with no files. It returns null when source is null or
        /// rule is not a NewObject, and it requires an object type. The class comes from
        /// rule.Class, or else from a class value among the rule's properties; with neither it
        /// throws. All failures are wrapped as ObjectCreatorNewObjectException.
        /// </summary>
        private ObjectForCreation CreateObjectManually(ObjVerEx source, ObjVerEx searchResult, NewObject rule, ErrorHandlingBehaviour propertyErrorHandlingBehaviour, Lookup iteratorItem = null, int? i = default)
        {
            ObjectForCreation object_for_creation;
            try
            {
                List<PropertyValue> properties_to_set;
                switch (source)
                {
                    case ObjVerEx _ when rule is NewObject:
                        break;
                    default:
                        return null;
                }
                switch (rule.ObjType)
                {
                    case MFIdentifier ot:
                        break;
                    default:
                        throw new ObjectCreatorNewObjectException(rule, "Rule not configured properly. New object's type must be set.");
                }
                properties_to_set = GetPropertiesToSet(source, searchResult, rule, propertyErrorHandlingBehaviour, iteratorItem, i);

                int? object_class = rule.Class != null ? rule.Class.ID : properties_to_set?.Where(p => p?.PropertyDef == (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass)?.FirstOrDefault()?.TypedValue?.GetLookupID();
                if (object_class is null)
                {
                    throw new ObjectCreatorNewObjectException(rule, "Rule not configured properly. New object's class must be set.");
                }

                PropertyValues props = new PropertyValuesClass();
                PropertyValue class_property = new PropertyValueClass
                {
                    PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass
                };
                // The class entry is added first and can be replaced by the overlay when the
                // rule's properties also set the class, while the forced workflow still uses
                // object_class.
                class_property.TypedValue?.SetValue(MFDataType.MFDatatypeLookup, object_class.Value);
                props.Add(-1, class_property);
                UpdatePropertyCollectionFromSource(props, source, rule, properties_to_set);
                MFilesHelpers.SetForcedWorkflow(props, object_class.Value, source.Vault);

                // Single-file is decided from the configured type and flag alone, because manual
                // objects carry no files here.
                var single_file_object = (int)rule.ObjType == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument && rule.SingleFile;
                object_for_creation = new ObjectForCreation(rule.ObjType.ID, props, null, rule, single_file_object);
            }
            catch (Exception ex)
            {
                throw new ObjectCreatorNewObjectException(rule, "Error creating new object.", ex);
            }

            return object_for_creation;
        }

        /// <summary>
        /// Removes all property values in <paramref name="propsToUpdate"/> that are included in the <see cref="Common.Constants.Properties.RemoveOnObjectCreation"/> set,
        /// and updates the collection of properties (<paramref name="propsToUpdate"/>) using the <paramref name="newValues"/> collection and a reference to <paramref name="source"/>.
        /// </summary>
        /// <param name="propsToUpdate">Collection of properties to update.</param>
        /// <param name="source">Optional <see cref="ObjVerEx"/> source object.</param>
        /// <param name="rule">Optional (<c>null</c>) supplemental configuration data.</param>
        /// <param name="newValues">Optional collection of new <see cref="PropertyValue"/> values.</param>
        private void UpdatePropertyCollectionFromSource(MFilesAPI.PropertyValues propsToUpdate, ObjVerEx source, NewObject rule, List<PropertyValue> newValues)
        {
            // Built-in properties listed in RemoveOnObjectCreation are stripped first, so values
            // carried over from a template do not survive unless the rule sets them again.
            var remove_on_creation_properties = Common.Constants.Properties.RemoveOnObjectCreation ?? new int[0];
            for (int i = 0; i < remove_on_creation_properties.Length; i++)
            {
                int prop_to_remove = remove_on_creation_properties[i];
                propsToUpdate.RemoveProperty(prop_to_remove);
            }

            // Each non-null value replaces any entry with the same PropertyDef. If newValues holds
            // two values for one definition, the later one is what remains.
            foreach (var prop_val in newValues ?? new List<PropertyValue>())
            {
                switch (prop_val)
                {
                    case PropertyValue p when p != null:
                        propsToUpdate.RemoveProperty(((PropertyValue) prop_val).PropertyDef);
                        propsToUpdate?.Add(-1, prop_val);
                        break;
                    default:
                        break;
                }
            }

            // Runs last, so the reference to the source is merged into whatever value the steps
            // above left for that property.
            switch (rule)
            {
                case var _ 
                    when rule?.SourceObjectRefOnNew?.Property is MFIdentifier:
                    UpdateSourceReferenceInNewObject(propsToUpdate, source?.Vault, rule.SourceObjectRefOnNew, source);
                    break;
            }

        }
        /// <summary>
        /// Returns an empty list when source or rule is null. Otherwise it combines the rule's
        /// configured values, resolved against the source and search result, with the iterator item
        /// and iterator index when an iterator item is given.
        /// </summary>
        private List<PropertyValue> GetPropertiesToSet(ObjVerEx source, ObjVerEx searchResult, NewObject rule, ErrorHandlingBehaviour propertyErrorHandlingBehaviour, Lookup iteratorItem, int? i)
        {
            switch (rule)
            {
                case var _ when source == null:
                case var _ when rule == null:
                    return new List<PropertyValue>();
            }
            var result = new List<PropertyValue>();

            if (rule.Properties?.Any() == true)
            {
                var properties = PropertySetterWithValueFrom.CreatePropertyValues(rule.Properties, source, searchResult, null, propertyErrorHandlingBehaviour);
                if (properties != null)
                {
                    result.AddRange(properties);
                }
            }

            if(iteratorItem != null && rule?.AdvancedSettings?.IteratorItemProperty is MFIdentifier iterProp)
            {
                if(rule.AdvancedSettings.IteratorItemProperty.IsResolved)
                {
                    var iterPropDef = source?.Vault?.PropertyDefOperations?.GetPropertyDef((int)rule.AdvancedSettings.IteratorItemProperty);
                    MFilesAPI.TypedValue lookup_tv = new TypedValueClass();
                    // A lookup-typed definition gets a single lookup. Any other type, including a
                    // definition that could not be loaded, gets a multi-select list holding just
                    // the item.
                    if (iterPropDef != null && iterPropDef.DataType == MFilesAPI.MFDataType.MFDatatypeLookup)
                    {
                        lookup_tv.SetValueToLookup(iteratorItem);
                    }
                    else
                    {
                        MFilesAPI.Lookups value = new LookupsClass();
                        value.Add(-1, iteratorItem);
                        lookup_tv.SetValueToMultiSelectLookup(value);
                    }
                    result.Add(Fenleno.VAF.Helpers.Extensions.PropertyValue.PropertyValueCreation.CreateProperty(iterPropDef, lookup_tv));
                }
            }
            // The index is the 1-based counter from CreateObjectsInMemory; the third lookup, for
            // example, writes 3.
            if (iteratorItem != null && rule?.AdvancedSettings?.IteratorIndexProperty is MFIdentifier indexProp && rule?.AdvancedSettings?.IteratorIndexProperty.IsResolved == true)
            {
                var indexPropDef = source?.Vault?.PropertyDefOperations?.GetPropertyDef((int)rule.AdvancedSettings.IteratorIndexProperty);
                MFilesAPI.TypedValue value_tv = new TypedValueClass();
                value_tv.SetValue(MFilesAPI.MFDataType.MFDatatypeInteger, i);
                result.Add(Fenleno.VAF.Helpers.Extensions.PropertyValue.PropertyValueCreation.CreateProperty(indexPropDef, value_tv));
            }

            return result;
        }

        /// <summary>
        /// Replaces the reference property in the host collection with a merge of its current value
        /// and the IDs of newPropValues, using the configured multi-select behaviour. A null vault
        /// or any other failure is rethrown as PropertySetException naming the property.
        /// </summary>
        private void UpdateSourceReferenceInNewObject(MFilesAPI.PropertyValues host, Vault vault, Reference reference, params ObjVerEx[] newPropValues)
        {
            try
            {
                if (host is MFilesAPI.PropertyValues _ && reference is Reference && reference.Property is MFIdentifier propId)
                {
                    if(vault == null)
                        throw new PropertySetException("Vault reference was null.");
                    
                    var property = host.GetProperty((int)reference.Property);
                    var newProp = UpdateReferenceProperty(vault, reference.Property, property, newPropValues, reference.MultiSelectLookupBehaviour);
                    
                    host.RemoveProperty((int)reference.Property);
                    host.Add(-1, newProp);
                }
            }
            catch (Exception ex)
            {
                throw new PropertySetException(reference?.Property, $"Error setting property {reference?.Property}.", ex);
            }
        }

        /// <summary>
        /// Updates a reference property on an object.
        /// </summary>
        /// <param name="host">The object on which to change the properties.</param>
        /// <param name="reference">The <see cref="Config.Reference"/> to handle.</param>
        /// <param name="newValues">The collection of new values.</param>
        private void UpdateReferencePropertyOnObject(ObjVerEx host, Reference reference, IEnumerable<ObjVerEx> newValues, int currentUserID = -1)
        {
            try
            {
                switch (host)
                {
                    case var _ when host != null:
                        break;
                    default:
                        return;
                }
                if (!(reference is Reference && reference.Property is MFIdentifier propId))
                    return;
                Vault vault = host.Vault;
                if (vault == null)
                    throw new PropertySetException("Vault reference was null.");
                var object_with_latest_version = new ObjVerEx(vault, vault?.ObjectOperations?.GetLatestObjVerEx(host.ObjID, true, false, false));
                var property_value = object_with_latest_version.GetProperty(reference.Property);
                PropertyValue updated_property_value = UpdateReferenceProperty(vault, reference.Property, property_value, newValues, reference.MultiSelectLookupBehaviour);
                bool checked_out = object_with_latest_version.StartRequireCheckedOut();
                object_with_latest_version.SaveProperty(updated_property_value);
                if (currentUserID >= 0 && !checked_out)
                    object_with_latest_version?.TrySetModifiedBy(currentUserID);
                object_with_latest_version.EndRequireCheckedOut(checked_out);
            }
            catch (Exception ex)
            {
                throw new PropertySetException(reference?.Property, $"Error updating property {reference?.Property} on object {host?.TryGetObjVerString()}.", ex);
            }
        }

        /// <summary>
        /// Turns the new objects into their IDs, skipping nulls, and the old value into its lookup
        /// item IDs, with a null on either side becoming an empty list.
        /// ApplyMultiSelectLookupBehaviour then decides the combined value. For example, old items
        /// 5 and 7 with a new object 9 are passed as [5, 7] and [9].
        /// </summary>
        private MFilesAPI.PropertyValue UpdateReferenceProperty(Vault vault, MFIdentifier prop, MFilesAPI.PropertyValue oldValue, IEnumerable<ObjVerEx> newValues, MultiSelectLookupAndTextBehaviour multiSelectLookupBehaviour)
        {
            switch (vault)
            {
                case var _ when vault == null:
                    throw new PropertySetException("Vault reference was null.");
            }
            IEnumerable<int> new_lookups;
            switch (newValues)
            {
                case var _ when newValues != null:
                    new_lookups = from o in newValues
                                  where o != null
                                  select o.ID;
                    break;
                default:
                    new_lookups = null;
                    break;
            }
            if (new_lookups == null)
            {
                new_lookups = new List<int>();
            }
            List<int> old_lookups = oldValue?.TypedValue?.GetValueAsLookups()?.Cast<Lookup>()
                .Where(l => l != null)
                .Select(l => l.Item)
                .ToList();
            if (old_lookups == null)
            {
                old_lookups = new List<int>();
            }
            return multiSelectLookupBehaviour.ApplyMultiSelectLookupBehaviour(prop, vault, old_lookups, new_lookups);
        }
    }
}
