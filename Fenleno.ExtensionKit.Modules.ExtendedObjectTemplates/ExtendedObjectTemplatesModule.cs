using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Constants;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates
{
    /// <summary>
    /// Object templates.
    /// </summary>
    public class ExtendedObjectTemplatesModule : BaseModule<Config.Configuration, AdvancedModuleSettings>
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #region Properties
        public override ushort EventId => 8080;

        public override string Key => "AdvancedTemplates";

        public override string Name => "Object Templates";

        public override string Description => "Define rules for extended templates behaviour.";
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor implementation.
        /// </summary>
        /// <param name="license">Information about the registered app licence.</param>
        /// <param name="config">Module configuration.</param>
        /// <param name="env">Environment configuration.</param>
        /// <param name="vaultApplicationClassName">Name of the vault application class that is initiating this module.</param>
        /// <param name="permanentVault">Vault with context that runs as long as the vault application is running.</param>
        /// <param name="taskManager">Task manager for executing work asynchronously.</param>
        public ExtendedObjectTemplatesModule(IApplicationLicense license, Config.Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager)
            : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        { }
        #endregion

        #region General
        /// <summary>
        /// Modify objects when they are checked-in into a vault.
        /// </summary>
        /// <param name="vault">Vault context.</param>
        /// <param name="obj">Identifier of the checked-in object.</param>
        /// <param name="currentUserID">ID of the logged-in user.</param>
        public void ExecuteInBackground(Vault vault, ObjID obj, int currentUserID)
        {
            if (vault == null || obj == null || !Enabled)
                return;

            // Get latest version.
            ObjVerEx check = null;
            try
            {
                // The latest version is fetched with retries. If fetching keeps failing, the whole
                // check-in handling is skipped.
                Retry(obj, () => check = new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVer(obj, false, false)));
            }
            catch (Exception ex)
            {
                _logger.Warn("Error checking {ModuleName} rules. Unable to fetch latest version of object {Obj}.", Name, obj.TryGetObjIDString());
                return;
            }

            // Is template?
            if (IsTemplateObject(check))
                return;

            // Get rules.
            foreach (var rule in Config?.Rules ?? new ExtendedObjectTemplatesRule[0])
            {
                using (ScopeContext.PushProperty("Rules", new string[] { rule?.Name }))
                using (ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
                {
                    // Check rule.
                    if (!(rule?.Enabled ?? false))
                        continue;

                    // Check match.
                    try
                    {
                        // Only matching is retried; execution runs once after a match. One rule
                        // failing is logged and does not stop the other rules.
                        var matches = false;
                        Retry(check?.ObjID, () => matches = rule.ObjectMatches(check));
                        if (matches)
                            ExecuteMatchedRule(rule, check, currentUserID);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "Error creating object from template {Obj}, version {ObjVer}.", check?.TryGetObjIDString(), check.TryGetObjVerString());
                    }
                }
            }
        }

        /// <summary>
        /// Modify objects when they are checked-in into a vault.
        /// </summary>
        /// <param name="rule">Matched rule.</param>
        /// <param name="obj">Identifier of the checked-in object.</param>
        /// <param name="currentUserID">ID of the logged-in user.</param>
        public void ExecuteMatchedRule(ExtendedObjectTemplatesRule rule, ObjVerEx obj, int currentUserID)
        {
            if (rule == null)
                return;

            using (ScopeContext.PushProperty("Rules", new string[] { rule.Name }))
            using (ScopeContext.PushProperty("BusinessCritical", rule.BusinessCritical))
            {
                if (obj == null)
                    throw new ArgumentNullException(nameof(obj));

                // This check can never be reached, because a null rule already returned above.
                if (rule == null)
                    throw new ArgumentNullException(nameof(rule));

                // Just make sure we check the object out to create 
                _logger.Trace("Creating object {Obj}, version {ObjVer}, and references from template using rule.", obj.TryGetObjIDString(), obj.TryGetObjVerString());

                // Make sure we don't loose control of the object (if using Start New Revision, the checkin status may not conserve as expected).
                var originalTemplate = obj.GetDirectReference(rule.OriginalTemplatePropertyDef);
                // The returned status must be handed back to EndRequireCheckedOut, so the object
                // ends in the check-out state it started in.
                var checkedOutStatus = obj.StartRequireCheckedOut();
                try
                {
                    // Clean all specified props.
                    foreach (var p in rule.PropsToRemove ?? new List<MFIdentifier>())
                        obj.RemoveProperty(p);

                    // Save properties (otherwise the CloneTemplateReferences will not be able to replace the correct references).
                    obj.SaveProperties();

                    // Clone templates. Both rounds share one map, so the copies of the indirect
                    // references link to the copies of the direct ones.
                    var clones = new Dictionary<ObjVerEx, ObjVerEx>();
                    CloneTemplateReferences(obj, originalTemplate, true, rule.SearchTimeout, rule.ClassesToClone?.Where(c => c != null)?.Select(c => c.ID), clones, rule.PropsToRemove?.Where(p => p != null)?.Select(p => p.ID), rule.PropsToOverride?.Where(p => p != null)?.Select(p => p.ID));
                    _logger.Trace("Cloned direct references of object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());

                    // Clone other references.
                    CloneTemplateReferences(obj, originalTemplate, false, rule.SearchTimeout, rule.ClassesToClone?.Where(c => c != null)?.Select(c => c.ID), clones, rule.PropsToRemove?.Where(p => p != null)?.Select(p => p.ID), rule.PropsToOverride?.Where(p => p != null)?.Select(p => p.ID));
                    _logger.Trace("Cloned indirect references of object {Obj}, version {ObjVer}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                }
                finally
                {
                    // Cleanup.
                    obj.EndRequireCheckedOut(checkedOutStatus, currentUserID);
                }
                _logger.Info("Created object {Obj}, version {ObjVer}, and references from template using rule.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Is template object?
        /// </summary>
        /// <param name="obj">Object to check.</param>
        /// <returns>True, if object has "Is Template" property.</returns>
        private bool IsTemplateObject(ObjVerEx obj)
        {
            if (obj == null)
            {
                _logger.Trace("Unable to determine if object is template because it is null.");
                return false;
            }

            try
            {
                var isTemplatePropDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefIsTemplate;
                // Only a set boolean value counts as a template. Empty, NULL, uninitialized or
                // non-boolean values are treated as not a template.
                var isTemplate = obj.Properties?.SearchForPropertyEx(isTemplatePropDef, true)?.Value?.IsEmpty() == false && obj.Properties?.SearchForPropertyEx(isTemplatePropDef, true)?.Value?.IsNULL() == false && obj.Properties?.SearchForPropertyEx(isTemplatePropDef, true)?.Value?.IsUninitialized() == false ? obj.Properties?.SearchForPropertyEx(isTemplatePropDef, true)?.Value?.Value is bool ? (bool)obj.Properties?.SearchForPropertyEx(isTemplatePropDef, true)?.Value?.Value : false : false;
                _logger.Trace("Object {Obj}, version {ObjVer}, is template: {IsTemplate}.", obj.TryGetObjIDString(), obj.TryGetObjVerString(), isTemplate);

                return isTemplate;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error checking if object {Obj}, version {ObjVer}, is template.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            // Errors are logged and treated as "not a template", so rules still run on the object.
            return false;
        }

        private void CloneTemplateReferences(ObjVerEx instance, ObjVerEx template, bool direct, int searchTimeoutInSeconds, IEnumerable<int> classesFilter, Dictionary<ObjVerEx, ObjVerEx> clones, IEnumerable<int> removeProperties = null, IEnumerable<int> overrideProperties = null)
        {
            // Init filter.
            classesFilter = classesFilter ?? new int[0];
            var removeProps = removeProperties?.ToList() ?? new List<int>();
            var overrideProps = overrideProperties?.ToList() ?? new List<int>();

            // Get references. References already cloned in the direct round are not cloned again.
            var refs = (direct ? template?.GetDirectReferences(null, null, null, true) : template?.GetIndirectReferences(null, null, null, searchTimeoutInSeconds))
                ?.Where(r => r.TryGetObjIDString() != template.TryGetObjIDString() && classesFilter.Any(c => c == r?.Class) && !clones.Keys.Any(k => k.TryGetObjIDString() == r.TryGetObjIDString()))
                ?.ToList() ?? new List<ObjVerEx>();

            _logger.Trace("Cloning {RefCount} references...", refs.Count);

            // Clone objects. The map already holds the copies of the direct round, which are not
            // counted for this round.
            var clonedBefore = clones.Count;
            // Each pass clones every reference whose own references to other template references
            // are already cloned, so chains resolve in dependency order over several passes. For
            // example, with A referring to B, pass one clones B and pass two clones A.
            while (clones.Count - clonedBefore < refs.Count)
            {
                var hasCreatedOnce = false;

                // Clone all possible references for which all prerequisites are met.
                foreach (var reference in refs)
                {
                    // Clone.
                    var objID = CloneReference(reference, instance, template, refs, clones, removeProps, overrideProps);
                    if (objID != null)
                    {
                        hasCreatedOnce = true;

                        // Replace references, if direct.
                        if (direct)
                        {
                            // The instance is pointed at the new copy, which is always version 1.
                            // Properties are saved after each replacement, so later passes and the
                            // indirect round read the updated references.
                            instance.Properties.ReplaceObjReferences(reference, new ObjVerEx(reference.Vault, reference.Type, objID.Value, 1));
                            instance.SaveProperties();
                        }
                    }
                }

                // Have we created at least one object in this round? If not --> stop to avoid infinite loops.
                if (!hasCreatedOnce)
                    break;
            }

            // All references cloned.
            if (clones.Count - clonedBefore >= refs.Count)
                return;

            _logger.Warn("Created {CreatedCount} of {RefCount} templates.", clones.Count - clonedBefore, refs.Count);

            // Check fail cases.
            var createdFor = clones?.Keys?.Select(k => k?.TryGetObjIDString()) ?? new string[0];
            // The templates that were not cloned are compared by ID string, consistent with how
            // clones are matched.
            var notCreatedFor = refs?.Where(r => !createdFor.Any(c => r?.TryGetObjIDString() == c))?.Select(k => k?.TryGetObjIDString()) ?? new string[0];

            if (createdFor.Any())
                _logger.Trace("Created objects from the following templates: {TemplateIDs}.", createdFor);

            if (notCreatedFor.Any())
                _logger.Trace("Objects were not created from the following templates: {TemplateIDs}.", notCreatedFor);
        }

        private int? CloneReference(ObjVerEx reference, ObjVerEx instance, ObjVerEx template, List<ObjVerEx> allRefs, Dictionary<ObjVerEx, ObjVerEx> clonedRefs, IEnumerable<int> removeProps, IEnumerable<int> overrideProps)
        {
            // Validate.
            if (reference == null || instance == null || template == null)
                return null; // Function is recursive; instead of throwing exception, handle gracefully.

            // Init.
            allRefs = allRefs ?? new List<ObjVerEx>();
            clonedRefs = clonedRefs ?? new Dictionary<ObjVerEx, ObjVerEx>();
            removeProps = removeProps ?? new int[0];
            overrideProps = overrideProps ?? new int[0];

            // Check if already cloned.
            if (clonedRefs.Keys.Any(k => k.TryGetObjIDString() == reference.TryGetObjIDString()))
            {
                // Returning null here keeps an object that is already cloned from counting as
                // progress in the outer loop.
                return null;
            }

            // Check status.
            if (!CheckPrerequisitesExistForCreation(reference, allRefs, clonedRefs.Keys))
                return null;

            // Get properties.
            var props = CloneProperties(reference.Properties, template, instance, clonedRefs, removeProps, overrideProps);
            var sourceFiles = MFFileHelper.ObjectFilesToSourceFiles(reference.Vault, reference);
            // The files are passed as source files only for a document with exactly one file.
            // Otherwise the creation call gets false here.
            var hasSourceFiles = sourceFiles != null && sourceFiles.Count == 1 && reference.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument;

            // Create object.
            var objID = template.Vault?.ObjectOperations?.CreateNewObjectExQuick(reference.Type, props, sourceFiles, hasSourceFiles, true, null);
            // If creation yields no ID, -1 is still recorded and returned. The reference counts as
            // cloned, so the outer loop cannot retry it forever.
            var objIDValue = objID ?? -1;
            // The key is the template reference and the value is its new copy at version 1.
            // CloneProperties later uses this map to redirect references in the objects cloned
            // after it.
            clonedRefs[reference] = new ObjVerEx(reference.Vault, reference.Type, objIDValue, 1);

            // Log.
            _logger.Trace("Cloned reference {Obj}, version {ObjVer}, as new object with ID {ID}.", reference.TryGetObjIDString(), reference.TryGetObjVerString(), objIDValue);

            return objIDValue;
        }

        private bool CheckPrerequisitesExistForCreation(ObjVerEx source, IEnumerable<ObjVerEx> mustExist, IEnumerable<ObjVerEx> exist)
        {
            // Validate.
            if (source == null)
                return false;

            // Init.
            var mustExistInit = mustExist?.ToList() ?? new List<ObjVerEx>();
            var existInit = exist?.ToList() ?? new List<ObjVerEx>();

            // Check.
            var ret = true;
            foreach (var r in source.GetDirectReferences(null, null, null, true) ?? new List<ObjVerEx>())
            {
                if (r == null)
                    continue;

                // Only references that are themselves being cloned act as prerequisites.
                // References to objects outside the cloned set never block creation.
                if (mustExistInit.Any(o => o.TryGetObjIDString() == r.TryGetObjIDString()))
                {
                    if (existInit.FirstOrDefault(o => o.TryGetObjIDString() == r.TryGetObjIDString()) == null)
                    {
                        _logger.Trace("Prerequisites for cloning of reference {Obj}, version {ObjVer}, ({ObjTitle}) are not met. The following reference is not yet cloned: {RefObj}.", source.TryGetObjIDString(), source.TryGetObjVerString(), source.Title, r.TryGetObjIDString());
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }

        private static PropertyValues CloneProperties(PropertyValues cloneFrom, ObjVerEx template, ObjVerEx instance, Dictionary<ObjVerEx, ObjVerEx> clones, IEnumerable<int> removeProperties = null, IEnumerable<int> overrideProperties = null)
        {
            // Validate input.
            if (cloneFrom == null || template == null || instance == null)
                return null;

            // Init.
            var props = cloneFrom.Clone();
            var removeProps = removeProperties?.ToList() ?? new List<int>();
            // Properties that must never be carried onto a newly created object are always
            // removed, on top of the rule's own removal list.
            removeProps.AddRange(Common.Constants.Properties.RemoveOnObjectCreation ?? new int[0]);

            // Remove properties.
#pragma warning disable CS0612 // Type or member is obsolete
            props.Remove(new HashSet<int>(removeProps));
#pragma warning restore CS0612 // Type or member is obsolete

            // Replace current template with instance.
            props.ReplaceObjReferences(template, instance);

            // Replace clones.
            foreach (var k in clones ?? new Dictionary<ObjVerEx, ObjVerEx>())
                props.ReplaceObjReferences(k.Key, k.Value);

            // Override props.
            props.OverrideWithPropsFromObject(overrideProperties, instance);

            // Set forced workflow of the class.
            if (props.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, out var classProp))
            {
                // The class of the copy decides which forced workflow is applied. If there is no
                // class lookup, no workflow is set.
                var classID = classProp?.TypedValue?.GetLookupID();
                if (classID != null)
                    props.SetForcedWorkflow((int)classID, instance?.Vault);
            }

            return props;
        }
        #endregion
    }
}
