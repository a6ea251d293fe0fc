using System;
using System.Collections.Generic;
using System.Linq;

using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;

using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

using Polly;

using Serilog;
using Serilog.Context;
using Serilog.Events;

using SerilogTimings;

using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.VAF.Config.ExtendedObjectTemplates;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Common.ExtensionMethods;
using Fenleno.ExtensionKit.VAF.Common.Helpers;

using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

using Configuration = Fenleno.ExtensionKit.VAF.Config.ExtendedObjectTemplates.Configuration;

namespace Fenleno.ExtensionKit.VAF.ExtendedObjectTemplates
{
    public class AdvancedTemplatesModule : BaseModule<Configuration, AdvancedModuleSettings>
    {
        public override ushort EventId => 8080;
        public override string Key => "AdvancedTemplates";
        public override string Name => "Extended object templates";
        public override string Description => "Define rules for extended templates behaviour.";

        public AdvancedTemplatesModule(IApplicationLicense license, Config.Configuration config)
            : base(license, config)
        {
        }
        public sealed override Configuration GetConfigFromAppConfig(Config.Configuration appConfig) => appConfig?.AdvancedTemplates;
        
        public void ExecuteInBackground(Vault vault, ObjID obj, int currentUserID)
        {
            // Missing vault or object, or a disabled module, exits without logging.
            if (vault == null || obj == null || !Enabled) return;

            using (var timer = Operation.At(LogEventLevel.Debug)
                ?.Begin("Executing {ModuleName} event-triggered action for object {Obj}", Name, obj.UniqueObjectID()))
            {
                ObjVerEx objVer = null;
                try
                {
                    // Get latest version of object. Previous version may not has been updated with all the info.
                    Retry(obj, () => objVer = new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVer(obj, false, false)));
                }
                catch (Exception)
                {
                    Log.Warning("Error checking {ModuleName} rules. Unable to fetch latest version of object {Obj}.", Name, obj.UniqueObjectID());
                    return;
                }

                // A null rule list runs no rules. Disabled or null rules are skipped one by one.
                foreach (var rule in this.Config?.Rules ?? new ExtendedObjectTemplatesRule[0])
                {
                    if (rule is null || rule.Enabled == false) continue;

                    ExecuteRuleTransaction(rule, objVer);
                }

                timer?.Complete();
            }
        }

        private void ExecuteRuleTransaction(ExtendedObjectTemplatesRule rule, ObjVerEx source)
        {
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                try
                {
                    Retry(source?.ObjID, () =>
                    {
                        // Evaluated inside the retry so every attempt re-reads the template flag.
                        bool isTemplate = IsTemplateObject(source);
                        if (!isTemplate && rule != null && rule.ObjectMatches(source))
                        {
                            // The clone work is queued through the extension method, passing rule
                            // name, object and -1, instead of calling ExecuteMatchedRule directly.
                            this.ExecuteExtMethod(
                                "AdvancedTemplatesRule",
                                new AdvancedTemplatesModuleExtMethodInput(rule.Name, source, -1),
                                source?.ObjID, source?.Vault);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error creating object from template {Obj} for rule.", source?.UniqueObjectID());
                }
            }
        }

        /// <summary>
        /// Create new object and references from template & rule
        /// </summary>
        public void ExecuteMatchedRule(ExtendedObjectTemplatesRule rule, ObjVerEx obj, int currentUserID)
        {
            using (LogContext.PushProperty("Rule", rule?.Name))
            using (LogContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (obj is null) throw new ArgumentNullException(nameof(obj));
                if (rule is null) throw new ArgumentNullException(nameof(rule));

                Log.Verbose("Creating object {Obj} and references from template using rule.", obj.UniqueObjectID());

                // Clone references of template to instance.
                var template = obj.GetDirectReference(rule.OriginalTemplatePropertyDef);
                // The returned flag is passed back to EndRequireCheckedOut so the checkout state
                // is restored after all clones are linked.
                bool canChangeState = obj.StartRequireCheckedOut();

                // Remove non-cloneable props
                foreach(var prop in (rule.PropsToRemove ?? new List<MFIdentifier>()))
                    obj.RemoveProperty(prop);

                // Saved before cloning so the instance no longer carries the removed properties
                // when its references are replaced.
                obj.SaveProperties();
                
                var cloneClasses = rule.ClassesToClone?.Where(c => !(c is null)).Select(c => c.ID);
                var removeProps = rule.PropsToRemove?.Where(p => !(p is null)).Select(p => p.ID);
                var overrideProps = rule.PropsToOverride?.Where(p => !(p is null)).Select(p => p.ID);
                // Direct references run first. Each copy is written back into the instance, so the
                // indirect pass then sees an instance that already links to the new copies. Both
                // passes share one clone map, so indirect copies link to the direct copies too.
                var createdRefs = new Dictionary<ObjVerEx, ObjVerEx>();
                CloneTemplateReferences(obj, template, true, rule.SearchTimeout, cloneClasses, createdRefs, removeProps, overrideProps);

                Log.Verbose("Cloned direct references of object {Obj}.", obj.UniqueObjectID());

                CloneTemplateReferences(obj, template, false, rule.SearchTimeout, 
                    rule.ClassesToClone?.Where(c => !(c is null)).Select(c => c.ID), createdRefs,
                    rule.PropsToRemove?.Where(p => !(p is null)).Select(p => p.ID), 
                    rule.PropsToOverride?.Where(p => !(p is null)).Select(p => p.ID));

                Log.Verbose("Cloned indirect references of object {Obj}.", obj.UniqueObjectID());

                // Restore created status
                obj.EndRequireCheckedOut(canChangeState, currentUserID);

                Log.Information("Created object {Obj} and references from template using rule.", obj.UniqueObjectID());
            }
        }

        private bool IsTemplateObject(ObjVerEx obj)
        {
            if (obj is null) { Log.Verbose("Unable to determine if object is template because it is null."); return false;  }
            try
            {
                var props = obj.Properties;
                var tProp = props?.SearchForPropertyEx((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefIsTemplate, true);
                var tVal = tProp?.Value;
                // True only when the built-in is-template property holds a real boolean true.
                // Empty, null, uninitialized or non-boolean values count as not a template.
                bool val = (tVal?.IsEmpty() == false && tVal?.IsNULL() == false && tVal?.IsUninitialized() == false
                    && tVal?.Value is bool isTemplate && isTemplate);

                Log.Verbose("Object {Obj} is template: {IsTemplate}.", obj.UniqueObjectID(), val);
                return val;
            }
            catch (Exception ex)
            {
                // Any read error counts as not a template, so the rule is skipped instead of
                // failing the whole event.
                Log.Warning(ex, "Error checking if object {Obj} is template.", obj.UniqueObjectID());
                return false;
            }
        }

        private void CloneTemplateReferences(ObjVerEx instance, ObjVerEx template, bool direct, int searchTimeoutInSeconds, IEnumerable<int> classesFilter, Dictionary<ObjVerEx, ObjVerEx> createdRefs, IEnumerable<int> removeProperties = null, IEnumerable<int> overrideProperties = null)
        {
            // Materialized once so the lazy queries from the caller are not re-run on each use.
            removeProperties = removeProperties?.ToList() ?? new List<int>();
            overrideProperties = overrideProperties?.ToList() ?? new List<int>();
            // Direct references come from the template's own properties. Indirect ones come from a
            // search limited by searchTimeoutInSeconds, and a null template gives an empty list.
            List<ObjVerEx> linkedRefs = (direct ? template?.GetDirectReferences() : template?.GetIndirectReferences(null, null, null, searchTimeoutInSeconds))?
                // Sort out the template itself, references not matching any class from the rule and
                // references already cloned by the direct pass.
                .Where(r => r.UniqueObjectID() != template.UniqueObjectID() && (classesFilter ?? new int[0]).Any(c => c == r?.Class) &&
                            !createdRefs.Keys.Any(k => k.UniqueObjectID() == r.UniqueObjectID()))
                .ToList() ?? new List<ObjVerEx>();

            Log.Verbose("Cloning {RefCount} references...", linkedRefs.Count);

            // Keyed by the template reference; a key is added only after a clone attempt, so the
            // while loop ends once every filtered reference of this pass has one entry.
            var createdBefore = createdRefs.Count;
            // Loop until all references have been planned for creation. If a reference has any missing deps, it can't be created at this point.
            while (createdRefs.Count - createdBefore < linkedRefs.Count)
            {
                bool hasAnyCreated = false;
                foreach (var r in linkedRefs)
                {
                    int? createdObjID = CloneReference(r, instance, template, linkedRefs, createdRefs, removeProperties, overrideProperties);
                    if (createdObjID != null)
                    {
                        hasAnyCreated = true;
                        if (direct)
                        {
                            // Sync instance with references.
                            instance.Properties.ReplaceObjReferences(r, new ObjVerEx(r.Vault, r.Type, createdObjID.Value, 1));
                            instance.SaveProperties();
                        }
                    }
                }

                if (hasAnyCreated) continue;

                // Unable to resolve issues with missing dependencies for given references.
                Log.Warning("Created {CreatedCount} of {RefCount} templates.", createdRefs.Count - createdBefore, linkedRefs.Count);

                // Logging
                var createdTemplates = createdRefs?.Keys?.Select(k => k?.UniqueObjectID()) ?? new string[0];
                var notCreatedTemplates = linkedRefs?.Where(r => !createdTemplates.Any(c => r?.UniqueObjectID() == c))?.Select(r => r?.UniqueObjectID()) ?? new string[0];
                Log.Verbose("Created objects from the following templates: {TemplateIDs}.", createdTemplates);
                Log.Verbose("Objects were not created from the following templates: {TemplateIDs}.", notCreatedTemplates);
                return;
            }
        }

        private int? CloneReference(
            ObjVerEx reference,
            ObjVerEx instance,
            ObjVerEx template,
            List<ObjVerEx> allRefs,
            Dictionary<ObjVerEx, ObjVerEx> clonedRefs,
            IEnumerable<int> removeProps,
            IEnumerable<int> overrideProps)
        {
            if (reference == null || instance == null || template == null)
                return null;

            allRefs = allRefs ?? new List<ObjVerEx>();
            clonedRefs = clonedRefs ?? new Dictionary<ObjVerEx, ObjVerEx>();
            removeProps = removeProps ?? new int[0];
            overrideProps = overrideProps ?? new int[0];

            // A reference cloned in an earlier pass yields null here, so it does not count as
            // progress and cannot be cloned twice.
            if (clonedRefs.Keys.Any(k => k.UniqueObjectID() == reference.UniqueObjectID())) return null;

            // Abort attempted clone in case some indirecet/direct references that match the rule filter have not yet been processed, as some clones might reference already cloned objects.
            // Some referenced objects could have one level more of depth, and thus it's important that they get cloned before the current reference.
            if (!CheckPrerequisitesExistForCreation(reference, allRefs, clonedRefs.Keys))
                return null;

            var newProps = CloneProperties(reference.Properties, template, instance, clonedRefs, removeProps, overrideProps);
            var relatedFiles = MFFileHelper.ObjectFilesToSourceFiles(reference.Vault, reference);
            // The single-file flag is set only for a document with exactly one source file; every
            // other case is created as a multi-file object.
            var singleFile = (relatedFiles != null && relatedFiles.Count == 1 && reference.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument);

            int? createdRefObjID = template.Vault?.ObjectOperations?.CreateNewObjectExQuick(reference.Type, newProps, relatedFiles, singleFile, true, null);
            // A failed or missing create result is recorded as ID -1, which still counts as cloned
            // and ends the retries for this reference.
            int cloneID = createdRefObjID ?? -1;

            Log.Verbose("Cloned reference {Obj} as new object with ID {ID}.", reference.UniqueObjectID(), cloneID);
            // New objects are tracked as version 1, the first version of the object
            // CreateNewObjectExQuick just made.
            clonedRefs[reference] = new ObjVerEx(reference.Vault, reference.Type, cloneID, 1);

            return cloneID;
        }

        /// <param name="mustExist">Acts as matcher, looking for references that match clone rules, so that we can check if all references were resolved before cloning current object</param>
        private bool CheckPrerequisitesExistForCreation(ObjVerEx source, IEnumerable<ObjVerEx> mustExist, IEnumerable<ObjVerEx> exist)
        {
            if (source is null) return false;

            List<ObjVerEx> refsMustExist = mustExist?.ToList() ?? new List<ObjVerEx>();
            List<ObjVerEx> refsExist = exist?.ToList() ?? new List<ObjVerEx>();

            bool value = true;

            // Abort attempted clone in case some indirecet/direct references that match the rule filter have not yet been processed, as some clones might reference already cloned objects.
            // Some referenced objects could have one level more of depth, and thus it's important that they get cloned before the current reference.
            foreach (var d in (source.GetDirectReferences() ?? new List<ObjVerEx>()))
            {
                if(d != null)
                {
                    // A dependency blocks cloning only when it is also in the filtered reference
                    // list and has no clone yet. References outside the rule's classes never
                    // block.
                    if (
                        refsMustExist.Any(o => o.UniqueObjectID() == d.UniqueObjectID())
                        &&
                        refsExist.FirstOrDefault(o => o.UniqueObjectID() == d.UniqueObjectID()) == null
                       )
                    {
                        Log.Verbose("Prerequisites for cloning of reference {Obj} - {ObjTitle} are not met. The following reference is not yet cloned: {RefObj}.", source.UniqueObjectID(), source.Title, d.UniqueObjectID());
                        value = false;
                        break;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Clones properties, removes non-cloneable ones and replaces references to the template and cloned objects.
        /// </summary>
        private static PropertyValues CloneProperties(
            PropertyValues cloneFrom,
            ObjVerEx template, 
            ObjVerEx instance, 
            Dictionary<ObjVerEx, ObjVerEx> clones, 
            IEnumerable<int> removeProperties = null, 
            IEnumerable<int> overrideProperties = null)
        {
            if (cloneFrom == null || template == null || instance == null) return null;

            // Works on a copy so the source reference's properties are left unchanged.
            var newValue = cloneFrom.Clone();

            // Clone as new, so that references are created based on properties too.
            var removeProps = removeProperties?.ToList() ?? new List<int>();
            // The rule's own removals are combined with the fixed creation-time removals before
            // the single Remove call.
            removeProps.AddRange(Constants.PropertiesToRemoveOnObjectCreation ?? new int[0]);

            newValue.Remove(new HashSet<int>(removeProps));

            // Need to handle references to template to match the instance. Match old/new props for given rule to ensure.
            newValue.ReplaceObjReferences(template, instance);

            // Handle loose direct cloned references for props that cannot not be replaced by using MFParentChildBehaviorReferenceChildWhenManaging.
            foreach (var clone in (clones ?? new Dictionary<ObjVerEx, ObjVerEx>()))
                newValue.ReplaceObjReferences(clone.Key, clone.Value);

            // Override any props explicitly
            newValue.OverrideWithPropsFromObject(overrideProperties, instance);
            
            // Set workflow according to the object class
            if (newValue.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, out PropertyValue classProp) == false) return newValue;

            int? classID = classProp?.TypedValue?.GetLookupID();

            if (classID != null)
                MFilesHelpers.SetForcedWorkflow(newValue, classID.Value, instance.Vault);
         
            return newValue;
        }
    }
}
