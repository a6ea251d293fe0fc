/*
 * Checks a saved object against the configured rules and, when it points to an original template
 * through the rule's configured property, copies that template's related objects and links the
 * copies to the object. Run fetches the latest version, with one retry, skips template objects,
 * and hands each enabled, matching rule to TryCreateFromTemplate, which undoes the checkout if
 * creation throws. CreateFromTemplate strips configured properties, then calls
 * CloneTemplateReferences twice, first for direct and then for indirect references, sharing one
 * map from template objects to their copies. CloneReference creates a copy only once its
 * same-round prerequisites exist, and CloneProperties rewrites the copy's lookups through that
 * map.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using Serilog.Events;
using SerilogTimings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Fenleno.ExtensionKit.VAF.AdvancedTemplates.Config;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.VAF.Logging;
using Fenleno.ExtensionKit.VAF.Logging.Extensions;

namespace Fenleno.ExtensionKit.VAF.AdvancedTemplates
{
    public class AdvancedTemplatesModule : BaseModule<Configuration>
	{
        public AdvancedTemplatesModule
        (
            ushort eventId,
            string name,
            string prettyName,
            string description,
            MFiles.VAF.IApplicationLicense license,
            Configuration config
        )
            : base(eventId, name, prettyName, description, license, config)
        {

        }

        /// <summary>
        /// Executes the event-triggered action
        /// </summary>
        /// <param name="vault">The current vault.</param>
        /// <param name="obj">The object acted on.</param>
        public void Run(MFilesAPI.Vault vault, MFilesAPI.ObjID obj, int currentUserID)
        {
            // The timed operation is cancelled when the module is disabled and completed only
            // after all rules have run.
            using var op = Operation.At(LogEventLevel.Debug).Begin("Executing {Module} event-triggered action for object {Obj}", Name, obj?.UniqueObjectID()).EnrichWith("ModuleName", Name);

            if (!this.Enabled)
            {
                op.Cancel();
                return;
            }

            // A null result means both fetch attempts failed and the warning with the exception
            // was already logged, so no rule is evaluated.
            var objVer = GetLatestObjectVersion(vault, obj);

            if (objVer == null)
            {
                Log.Warning("Error cheecking {Module} rules. Unable to fetch latest version of object {Obj}.", Name, obj?.UniqueObjectID());
                return;
            }

            // A missing configuration or rule list gives an empty array, so the loop simply does
            // nothing.
            var rules = this.Config?.Rules ?? new AdvancedTemplateRule[] { };

            foreach (var rule in rules)
            {
                if (rule == null || !rule.Enabled)
                    continue;

                // Template objects are never expanded, so saving a template itself does not clone
                // its references.
                if (!IsTemplateObject(objVer))
                {
                    if (rule.ObjectMatches(objVer))
                        TryCreateFromTemplate(objVer, rule, currentUserID);
                }
            }

            op.Complete();
        }

        private ObjVerEx GetLatestObjectVersion(MFilesAPI.Vault vault, MFilesAPI.ObjID obj)
        {
            // get the ID of the just-saved document
            try
            {
                MFilesAPI.ObjVer objVer;

                // The first failure is absorbed by waiting three seconds and retrying once; a
                // second failure escapes to the outer catch, which logs it and returns null.
                try
                {
                    objVer = vault.ObjectOperations.GetLatestObjVer(obj, false, false);
                }
                catch (Exception)
                {
                    // rarely, object version is not found. do 1 retry.
                    Thread.Sleep(millisecondsTimeout: 3000);
                    objVer = vault.ObjectOperations.GetLatestObjVer(obj, false, false);
                }

                // wrap with VAF objects for easy access
                return new ObjVerEx(vault, objVer);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error fetching latest version of object {Obj}.", obj?.UniqueObjectID());
                return null;
            }
        }

        private bool IsTemplateObject(ObjVerEx obj)
        {
            if (obj == null)
                return false;

            try
            {
                var isTemplateProperty = obj.Properties.SearchForPropertyEx((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefIsTemplate, true);

                // Only a present, non-empty, non-null, initialized value that casts to true
                // counts; a missing property or any exception gives false.
                return isTemplateProperty?.Value != null && !isTemplateProperty.Value.IsEmpty() && !isTemplateProperty.Value.IsNULL() && !isTemplateProperty.Value.IsUninitialized() && (bool)isTemplateProperty.Value.Value;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error checking if object {Obj} is template.", obj?.UniqueObjectID());
                return false;
            }
        }

        private void TryCreateFromTemplate(ObjVerEx obj, AdvancedTemplateRule config, int currentUserID)
        {
            if (obj == null || config == null)
                return;

            try
            {
                CreateFromTemplate(obj, config, currentUserID);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error creating object {Obj} from template.", obj?.UniqueObjectID());

                // undo checkout on error to avoid locked object
                try
                {
                    // The undo runs only if the assertion passes, and failures of either call are
                    // swallowed so the original error stays the one reported.
                    obj.AssertCheckedOut();
                    obj.ForceUndoCheckout();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        private void CreateFromTemplate(ObjVerEx obj, AdvancedTemplateRule rule, int currentUserID)
        {
            Log.Verbose("Creating object {Obj} and references from template using rule {Rule}.", obj?.UniqueObjectID(), rule?.Name);

            // fetch parent obj if object inherits from a template and set/override props
            var originalTemplate = obj.GetDirectReference(rule.OriginalTemplatePropertyDef);

            if (originalTemplate != null)
            {
                // The returned flag records whether the object was already checked out and is
                // handed to EndRequireCheckedOut so the prior state can be restored for the given
                // user.
                var isObjectCheckedOut = obj.StartRequireCheckedOut();

                // Configured properties are removed from the instance and saved before any
                // cloning, and the same list is stripped again from each copy in CloneProperties.
                var propsToRemove = rule.PropsToRemove ?? new List<MFIdentifier>();

                foreach (var prop in propsToRemove)
                    obj.RemoveProperty(prop);

                obj.SaveProperties();

                // Direct references run first and rewrite the instance's lookups. Indirect
                // references follow and only create copies. Both share one clone map, so the
                // indirect copies link to the direct copies.
                var clonedRefs = new Dictionary<ObjVerEx, ObjVerEx>();
                CloneTemplateReferences
                (
                    instance: obj,
                    template: originalTemplate,
                    direct: true,
                    classesFilter: rule?.ClassesToClone?.Select(c => c.ID),
                    clonedRefs: clonedRefs,
                    removeProperties: rule?.PropsToRemove?.Select(p => p.ID),
                    overrideProperties: rule?.PropsToOverride?.Select(p => p.ID)
                );

                Log.Verbose("Cloned direct references of object {Obj}.", obj?.UniqueObjectID());

                // Direct references that already have copies in the map are left out of this round
                // by the filter in CloneTemplateReferences.
                CloneTemplateReferences
                (
                    instance: obj,
                    template: originalTemplate,
                    direct: false,
                    classesFilter: rule?.ClassesToClone?.Select(c => c.ID),
                    clonedRefs: clonedRefs,
                    removeProperties: rule?.PropsToRemove?.Select(p => p.ID),
                    overrideProperties: rule?.PropsToOverride?.Select(p => p.ID)
                );

                Log.Verbose("Cloned indirect references of object {Obj}.", obj?.UniqueObjectID());

                obj.EndRequireCheckedOut(isObjectCheckedOut, currentUserID);
            }

            Log.Information("Created object {Obj} and references from template using rule {Rule}.", obj?.UniqueObjectID(), rule?.Name);
        }

        /// <summary>
        /// Keeps only references whose class is in classesFilter, that are not the template itself
        /// and that have no copy in clonedRefs yet, then clones them in dependency order.
        /// </summary>
        private void CloneTemplateReferences(ObjVerEx instance, ObjVerEx template, bool direct, IEnumerable<int> classesFilter, Dictionary<ObjVerEx, ObjVerEx> clonedRefs, IEnumerable<int> removeProperties = null, IEnumerable<int> overrideProperties = null)
        {
            // get direct or indirect references of the original template
            var refs = (direct ? template.GetDirectReferences(null, null, null, true) : template.GetIndirectReferences(null, null, null)) // (typeId, directionRelationship, classId);
                            ?.Where(r => r.UniqueObjectID() != template.UniqueObjectID() && classesFilter.Any(c => c == r.Class) &&
                                         !clonedRefs.Keys.Any(k => k.UniqueObjectID() == r.UniqueObjectID()))
                            ?.ToList() ?? new List<ObjVerEx>();

            Log.Verbose("Cloning {RefCount} references...", refs.Count);

            // Copies of the direct round stay in the map and are not counted for this round.
            var clonedBefore = clonedRefs.Count;

            // Each pass tries every pending reference, so a reference that depends on another one
            // in the list is created in a later pass. For example, with refs [B, A] where B looks
            // up A: pass one skips B and creates A, pass two skips A and creates B, and the count
            // reaches 2.
            while (clonedRefs.Count - clonedBefore < refs.Count)
            {
                // Despite its name, this turns true as soon as one reference is created during the
                // pass.
                var allCreated = false;

                foreach (var reference in refs)
                {
                    var createdId = CloneReference(reference, instance, template, refs, clonedRefs, removeProperties, overrideProperties);

                    if (createdId != null)
                    {
                        allCreated = true;
                        if (direct)
                        {
                            // In the direct round, the instance's lookups that pointed to the
                            // template reference are redirected to version 1 of the new copy and
                            // saved after each replacement.
                            instance.Properties.ReplaceObjReferences(reference, new ObjVerEx(reference.Vault, reference.Type, createdId.Value, 1));
                            instance.SaveProperties();
                        }
                    }
                }

                // A pass that creates nothing ends the loop, which stops it from spinning on
                // references whose prerequisites can never be met, such as a cycle between them.
                if (allCreated)
                    continue;

                Log.Warning("Created {CreatedCount} of {RefCount} templates.", clonedRefs.Count - clonedBefore, refs.Count);
                Log.Verbose("Created objects from the following templates: {TemplateIDs}.", clonedRefs.Keys.Select(k => k?.UniqueObjectID()));
                Log.Verbose("Objects were not created from the following templates: {TemplateIDs}.", refs.Where(r => !clonedRefs.Keys.Any(k => k?.UniqueObjectID() == r?.UniqueObjectID())).Select(r => r?.UniqueObjectID()));

                return;
            }
        }

        private int? CloneReference(ObjVerEx reference, ObjVerEx instance, ObjVerEx template, List<ObjVerEx> allRefs, Dictionary<ObjVerEx, ObjVerEx> clonedRefs, IEnumerable<int> removeProps, IEnumerable<int> overrideProps)
        {
            // A reference already copied in an earlier pass returns null, which the caller reads
            // as nothing created.
            if (clonedRefs.Keys.Any(k => k.UniqueObjectID() == reference.UniqueObjectID()))
                return null;

            // Prerequisites are checked only against allRefs, the current round's list; lookups to
            // direct-round copies are instead rewritten by CloneProperties through the map.
            if (!CheckPrerequisitesExistForCreation(reference, allRefs, clonedRefs.Keys))
                return null;

            var props = CloneProperties(reference.Properties, template, instance, clonedRefs, removeProps, overrideProps);

            // The template reference's files are handed to the new object; it is marked
            // single-file only when it is a document with exactly one file.
            var fileIds = MFFileHelper.ObjectFilesToSourceFiles(reference.Vault, reference);
            var singleFileDocument = fileIds != null && fileIds.Count == 1 && reference.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument;

            // The final arguments ask for the new object to be checked in and pass no access
            // control list.
            var createdId = template.Vault.ObjectOperations.CreateNewObjectExQuick
            (
                reference.Type,
                props,
                fileIds,
                singleFileDocument,
                true,
                null
            );

            // replace cloned objects in clonedRefs
            clonedRefs[reference] = new ObjVerEx(reference.Vault, reference.Type, createdId, 1);

            // The map key is the template reference and the value is version 1 of its new copy,
            // which both the loop's counter and later property rewrites rely on.
            Log.Verbose("Cloned reference {Obj} as new object with ID {ID}.", reference?.UniqueObjectID(), createdId);

            return createdId;
        }

        private bool CheckPrerequisitesExistForCreation(ObjVerEx source, IEnumerable<ObjVerEx> mustExist, IEnumerable<ObjVerEx> exist)
        {
            // Null inputs count as empty, so with no required set every source passes.
            exist = exist ?? new List<ObjVerEx>();

            mustExist = mustExist ?? new List<ObjVerEx>();

            var prerequisitesExistForCreation = true;

            // ensure referenced objects are already cloned
            foreach (var refObj in source.GetDirectReferences(null, null, null, true)) // (typeId, directionRelationship, classId)
            {
                // Lookups to objects outside the required set never block creation.
                if (!mustExist.Any(o => o.UniqueObjectID() == refObj.UniqueObjectID())) // reference not key reference
                    continue;

                if (exist.FirstOrDefault(o => o.UniqueObjectID() == refObj.UniqueObjectID()) != null) // required object version already created
                    continue;

                // The first uncopied required lookup decides the result, so the loop stops there.
                prerequisitesExistForCreation = false;
                Log.Verbose("Prerequisites for cloning of reference {Obj} - {ObjTitle} are not met. The following reference is not yet cloned: {RefObj}.", source?.UniqueObjectID(), source?.Title, refObj?.UniqueObjectID());
                break;
            }

            return prerequisitesExistForCreation;
        }

        /// <summary>
        /// Builds the new object's property values from a template reference; null input returns
        /// null.
        /// </summary>
        private static PropertyValues CloneProperties(PropertyValues cloneFrom, ObjVerEx template, ObjVerEx instance, Dictionary<ObjVerEx, ObjVerEx> clones, IEnumerable<int> removeProperties = null, IEnumerable<int> overrideProperties = null)
        {
            if (cloneFrom == null)
                return null; 

            var props = cloneFrom.Clone();

            var propsToRemove = removeProperties != null ? removeProperties.ToList() : new List<int>();

            // The system properties in Constants.PropertiesToRemoveOnObjectCreation are always
            // removed in addition to any configured ones.
            propsToRemove.AddRange(Constants.PropertiesToRemoveOnObjectCreation);

            // remove configured and system properties
            props.Remove(new HashSet<int>(propsToRemove));

            // Lookups to the template are pointed at the instance before the map is applied, so
            // each copy refers to the new object instead of the template.
            props.ReplaceObjReferences(template, instance);

            foreach (var c in clones)
                props.ReplaceObjReferences(c.Key, c.Value);

            // Overrides run after all reference rewriting, so values copied from the instance are
            // used exactly as the instance holds them.
            props.OverrideWithPropsFromObject(overrideProperties, instance);


            // set correct workflow state
            if (!props.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, out var classProp))
                return props;

            // Without a class lookup ID, no workflow is forced and the values are returned as they
            // stand.
            var classId = (classProp == null ? (int?)null : classProp.TypedValue.GetLookupID());

            if (classId == null)
                return props;

            // The workflow is set from the copy's class ID and the instance's vault.
            props.SetForcedWorkflow(classId.Value, instance.Vault);

            return props;
        }
    }
}
