/*
 * Creates copies of the objects around a template for a new object, following the configured
 * rules. Run loads the latest version of the object and checks each enabled rule against it,
 * skipping template objects. For each rule that matches, it dispatches an extension method with
 * the rule name and the object. CreateFromTemplate finds the template through a rule property and
 * clones the template's direct references, then its indirect ones. Both passes share one map from
 * each template reference to its clone, so later clones point at earlier clones and at the new
 * object instead of at the template's objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json.Linq;
using Serilog;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.ExtMethods;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.ExtendedObjectTemplates;
using Fenleno.VAF.Helpers.Extensions;


namespace Fenleno.ExtensionKit.VAF.ExtendedObjectTemplates;

public class ExtendedObjectTemplatesModule : BaseModule<Config.ExtendedObjectTemplates.Configuration,
    AdvancedModuleSettings>
{
    public override ushort EventId => 8080;
    public override string Key => "AdvancedTemplates";
    public override string Name => "Extended object templates";

    public override string Description => "Define rules for extended templates behaviour.";

    public ExtendedObjectTemplatesModule(IApplicationLicense license, Config.Configuration config)
        : base(license, config)
    {
    }


    /// <summary>
    /// Returns the AdvancedTemplates section of the application configuration, or null when there
    /// is no configuration at all.
    /// </summary>
    public sealed override Config.ExtendedObjectTemplates.Configuration GetConfigFromAppConfig(Config.Configuration appConfig)
    {
        if (appConfig == null)
            return null;

        return appConfig.AdvancedTemplates;
    }

    /// <summary>
    /// Returns silently when the vault or object is null or the module is disabled. The timing
    /// operation is disposed in the finally block, and it is completed only when the rule loop
    /// finishes.
    /// </summary>
    public void Run(Vault vault, ObjID obj, int currentUserID)
    {
        if (vault == null || obj == null || !Enabled)
            return;

        var operation = SerilogTimings.Operation.At(Serilog.Events.LogEventLevel.Information)
            ?.Begin(
                "Executing {Module} event-triggered action for object {Obj}",
                Name,
                obj.UniqueObjectID())
            ?.EnrichWith("ModuleName", Name);

        try
        {
            ObjVerEx checkedObj = null;
            try
            {
                // If fetching the latest version still throws after Retry, a warning is logged and
                // no rule is evaluated. The early return leaves the operation disposed without
                // being completed.
                Retry(obj, () => checkedObj = new ObjVerEx(vault, vault.ObjectOperations?.GetLatestObjVer(obj, false, false)));
            }
            catch (Exception)
            {
                Log?.Warning(
                    "Error checking {Module} rules. Unable to fetch latest version of object {Obj}.",
                    Name,
                    obj.UniqueObjectID());
                return;
            }

            // Null Rules gives an empty array, so no rule runs and the operation still completes.
            foreach (var rule in Config?.Rules ?? new ExtendedObjectTemplatesRule[0])
            {
                if (rule == null || !rule.Enabled)
                    continue;

                // A failure in one rule is logged as a warning and the loop goes on with the next
                // rule.
                try
                {
                    // Only the checks are retried; the clone runs once after a match.
                    var matches = false;
                    Retry(checkedObj?.ObjID, () =>
                    {
                        // Template objects never match, so editing a template does not cause its
                        // own references to be cloned.
                        matches = !IsTemplateObject(checkedObj) && rule.ObjectMatches(checkedObj);
                    });

                    if (matches)
                        ExecuteExtMethod(
                            "AdvancedTemplatesRule",
                            new AdvancedTemplatesModuleExtMethodInput(rule.Name, checkedObj),
                            objId: checkedObj?.ObjID,
                            vault: checkedObj?.Vault);
                }
                catch (Exception ex)
                {
                    Log?.Warning(ex,
                        "Error creating object from template {Obj} for rule {Rule}.",
                        checkedObj?.UniqueObjectID(),
                        rule.Name);
                }
            }

            // Reached only when no exception escapes the loop, because each rule's errors are
            // caught inside it.
            operation?.Complete();
        }
        finally
        {
            operation?.Dispose();
        }
    }

    /// <summary>
    /// Throws ArgumentNullException for a null object or rule; currentUserID is passed on when the
    /// checkout ends.
    /// </summary>
    public void CreateFromTemplate(ObjVerEx obj, ExtendedObjectTemplatesRule rule, int currentUserID)
    {
        if (obj == null)
            throw new ArgumentNullException(nameof(obj));

        if (rule == null)
            throw new ArgumentNullException(nameof(rule));

        Log?.Verbose("Creating object {Obj} and references from template using rule {Rule}.",
            obj.UniqueObjectID(),
            rule.Name);


        // The template is the object referenced by the rule's original-template property. If this
        // is null, both clone calls find no references and create nothing.
        var template = obj.GetDirectReference(rule.OriginalTemplatePropertyDef);

        // The finally block pairs this with EndRequireCheckedOut, so that call runs even when
        // removing properties or cloning throws.
        var checkedOut = obj.StartRequireCheckedOut();
        try
        {
            // The rule's removed properties are taken off the new object and saved before any
            // clone is made.
            foreach (var prop in rule.PropsToRemove ?? new List<MFIdentifier>())
                obj.RemoveProperty(prop);

            obj.SaveProperties();

            // Direct references are cloned first so that indirect clones, created in the second call,
            // can be relinked to them; both calls share one clone map.
            var clonedRefs = new Dictionary<ObjVerEx, ObjVerEx>();
            CloneTemplateReferences(obj,
                template,
                direct: true,
                searchTimeoutInSeconds: rule.SearchTimeout,
                classesFilter: rule.ClassesToClone?.Where(c => c != null).Select(c => c.ID),
                clonedRefs: clonedRefs,
                removeProperties: rule.PropsToRemove?.Where(p => p != null).Select(p => p.ID),
                overrideProperties: rule.PropsToOverride?.Where(p => p != null).Select(p => p.ID));

            Log?.Verbose("Cloned direct references of object {Obj}.", obj.UniqueObjectID());

            CloneTemplateReferences(obj,
                template,
                direct: false,
                searchTimeoutInSeconds: rule.SearchTimeout,
                classesFilter: rule.ClassesToClone?.Where(c => c != null).Select(c => c.ID),
                clonedRefs: clonedRefs,
                removeProperties: rule.PropsToRemove?.Where(p => p != null).Select(p => p.ID),
                overrideProperties: rule.PropsToOverride?.Where(p => p != null).Select(p => p.ID));

            Log?.Verbose("Cloned indirect references of object {Obj}.", obj.UniqueObjectID());
        }
        finally
        {
            obj.EndRequireCheckedOut(checkedOut, currentUserID);
        }

        Log?.Information("Created object {Obj} and references from template using rule {Rule}.",
            obj.UniqueObjectID(),
            rule.Name);
    }

    /// <summary>
    /// Returns true only when the built-in IsTemplate property is present, has a value and that
    /// value is boolean true. A missing property, an empty value or any exception gives false.
    /// </summary>
    private bool IsTemplateObject(
        ObjVerEx obj)
    {
        if (obj == null)
        {
            Log?.Verbose("Unable to determine if object is template because it is null.");
            return false;
        }

        try
        {
            var value = obj.Properties?.SearchForPropertyEx((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefIsTemplate, true)?.Value;

            var ret = value != null &&
                      !value.IsEmpty() &&
                      !value.IsNULL() &&
                      !value.IsUninitialized() &&
                      value.Value is true;

            Log?.Verbose("Object {Obj} is template: {IsTemplate}.",
                obj.UniqueObjectID(),
                ret);

            return ret;
        }
        catch (Exception ex)
        {
            Log?.Warning(ex,
                "Error checking if object {Obj} is template.",
                obj.UniqueObjectID());

            return false;
        }
    }

    /// <summary>
    /// Builds the candidate list from the template's direct or indirect references, depending on
    /// the flag. The template itself is left out, only classes listed in classesFilter are kept,
    /// and anything already in clonedRefs is dropped. A null or empty filter therefore clones
    /// nothing.
    /// </summary>
    private void CloneTemplateReferences(
        ObjVerEx instance,
        ObjVerEx template,
        bool direct,
        int searchTimeoutInSeconds,
        IEnumerable<int> classesFilter,
        Dictionary<ObjVerEx, ObjVerEx> clonedRefs,
        IEnumerable<int> removeProperties = null,
        IEnumerable<int> overrideProperties = null)
    {
        // Any on an empty filter is false, so no reference passes the class check below.
        var intClassesFilter = classesFilter ?? new int[0];

        var removePropertiesL =
            removeProperties?.ToList() ?? new List<int>();

        var overridePropertiesL =
            overrideProperties?.ToList() ?? new List<int>();

        // References already cloned by the direct call are not cloned again.
        var allRefs = (direct
                ? template?.GetDirectReferences(null, null, null, true)
                : template?.GetIndirectReferences(null, null, null, searchTimeoutInSeconds))
            ?.Where(r => r.UniqueObjectID() != template.UniqueObjectID() && intClassesFilter.Any(c => c == r?.Class) &&
                         !clonedRefs.Keys.Any(k => k.UniqueObjectID() == r.UniqueObjectID()))
            ?.ToList() ?? new List<ObjVerEx>();

        // Clones of the direct call stay in the map and are not counted for this call.
        var clonedBefore = clonedRefs.Count;


        Log?.Verbose("Cloning {RefCount} references...", allRefs.Count);

        // Repeats passes until this call has cloned as many objects as there are candidates. For
        // example, say A references B, both are candidates, and A comes first. In the first pass A
        // is skipped because B is not yet cloned, and B is cloned. In the second pass A is cloned,
        // and the count of two ends the loop.
        while (clonedRefs.Count - clonedBefore < allRefs.Count)
        {
            // The map size at the start of the pass tells whether this pass created anything.
            var originalRetryCount = clonedRefs.Count;

            foreach (var reference in allRefs)
            {
                var clonedRefId = CloneReference(reference,
                    instance,
                    template,
                    allRefs,
                    clonedRefs,
                    removePropertiesL,
                    overridePropertiesL);

                // Only in the direct pass are the new object's references to the template's
                // objects switched to the clone at version 1 and saved. The object is saved once
                // for each clone made.
                if (clonedRefId != null && direct)
                {
                    instance.Properties.ReplaceObjReferences(reference,
                        new ObjVerEx(
                            reference.Vault,
                            reference.Type,
                            clonedRefId.Value,
                            1));

                    instance.SaveProperties();
                }
            }

            // if ref count did not change, break the loop to prevent unending loops
            if (originalRetryCount == clonedRefs.Count)
            {
                // Map keys are compared by unique object ID, so the lists of created and
                // not-created templates can be logged for diagnosis.
                var createdFrom = clonedRefs.Keys?.Select(k => k?.UniqueObjectID()) ?? new string[0];

                var notCreatedFrom = allRefs?.Where(r => !createdFrom.Contains(r?.UniqueObjectID()))
                    ?.Select(k => k?.UniqueObjectID()) ?? new string[0];

                Log.Warning("Created {CreatedCount} of {RefCount} templates.",
                    clonedRefs.Count - clonedBefore,
                    allRefs.Count);

                Log?.Verbose("Created objects from the following templates: {TemplateIDs}.",
                    createdFrom);

                Log?.Verbose("Objects were not created from the following templates: {TemplateIDs}.",
                    notCreatedFrom);

                // Returning here keeps the clones already made and leaves the rest uncloned. A
                // cycle between candidates, for example, never meets its prerequisites.
                return;
            }
        }
    }

    /// <summary>
    /// Returns null when the reference is skipped: a null argument, already cloned, or
    /// prerequisites not met. Otherwise returns the new object ID, or -1 when creation returned
    /// null.
    /// </summary>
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

        allRefs ??= new List<ObjVerEx>();

        clonedRefs ??= new Dictionary<ObjVerEx, ObjVerEx>();

        removeProps ??= new int[0];

        overrideProps ??= new int[0];

        // Comparison uses unique object IDs rather than the dictionary key, because keys are
        // ObjVerEx instances.
        if (clonedRefs.Keys.Any(k => k.UniqueObjectID() == reference.UniqueObjectID()))
            return null;

        // A reference is cloned only after all of its direct references that are also candidates
        // have been cloned. Only then can CloneProperties redirect its lookups to those clones.
        if (!CheckPrerequisitesExistForCreation(reference, allRefs, clonedRefs.Keys))
            return null;

        var properties = CloneProperties(reference.Properties,
            template,
            instance,
            clonedRefs,
            removeProps,
            overrideProps);

        var files = MFFileHelper.ObjectFilesToSourceFiles(reference.Vault, reference);

        // Single-file mode is chosen only for document-type objects with exactly one file. Other
        // types, and documents with zero or several files, are created as multi-file.
        var singleFile = files?.Count == 1 && reference.Type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeDocument;

        var newObjId =
            template.Vault?.ObjectOperations?.CreateNewObjectExQuick(
                reference.Type,
                properties,
                files,
                singleFile,
                true,
                null);

        // The clone is recorded even when the ID is -1, so a failed creation still counts toward
        // the loop's target and is not retried.
        clonedRefs[reference] =
            new ObjVerEx(reference.Vault, reference.Type, newObjId ?? -1, 1);

        Log?.Verbose("Cloned reference {Obj} as new object with ID {ID}.",
            reference.UniqueObjectID(),
            newObjId ?? -1);

        return newObjId ?? -1;
    }

    /// <summary>
    /// Returns false for a null source, or when any direct reference of the source appears in
    /// mustExist but not in exist. References outside mustExist are ignored, and the check stops at
    /// the first missing one.
    /// </summary>
    private bool CheckPrerequisitesExistForCreation(
        ObjVerEx source,
        IEnumerable<ObjVerEx> mustExist,
        IEnumerable<ObjVerEx> exist)
    {
        if (source == null)
            return false;

        var mustExistL = mustExist?.ToList() ?? new List<ObjVerEx>();

        var existL = exist?.ToList() ?? new List<ObjVerEx>();

        var ret = true;

        foreach (var reference in source.GetDirectReferences(null, null, null, true) ?? new List<ObjVerEx>())
        {
            if (reference == null)
                continue;

            if (mustExistL.Any(r => r?.UniqueObjectID() == reference.UniqueObjectID()) &&
                existL.FirstOrDefault(r => r?.UniqueObjectID() == reference.UniqueObjectID()) == null)
            {
                ret = false;
                Log?.Verbose(
                    "Prerequisites for cloning of reference {Obj} - {ObjTitle} are not met. The following reference is not yet cloned: {RefObj}.",
                    source.UniqueObjectID(),
                    source.Title,
                    reference.UniqueObjectID());
                break;
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns null if any of the first three arguments is null. Otherwise returns a copy of the
    /// properties with the rule's and the built-in removable properties dropped and references
    /// relinked.
    /// </summary>
    private static PropertyValues CloneProperties(
        PropertyValues cloneFrom,
        ObjVerEx template,
        ObjVerEx instance,
        Dictionary<ObjVerEx, ObjVerEx> clones,
        IEnumerable<int> removeProperties = null,
        IEnumerable<int> overrideProperties = null)
    {
        if (cloneFrom == null || template == null || instance == null)
            return null;

        var properties = cloneFrom.Clone();

        var removePropertiesL = removeProperties?.ToList() ?? new List<int>();

        // The rule's removals are combined with the shared list of properties that must not be
        // copied into a newly created object.
        removePropertiesL.AddRange(Constants.PropertiesToRemoveOnObjectCreation ?? new int[0]);

        properties.Remove(new HashSet<int>(removePropertiesL));

        // Template references become references to the new object first; then each cloned template
        // reference becomes its clone. For example, a lookup to the template and to A, with A
        // cloned to A2, ends up pointing at the new object and A2.
        properties.ReplaceObjReferences(template, instance);

        foreach (var keyValuePair in clones ?? new Dictionary<ObjVerEx, ObjVerEx>())
            properties.ReplaceObjReferences(keyValuePair.Key, keyValuePair.Value);

        // Properties named in overrideProperties take their values from the new object rather than
        // from the template's reference.
        properties.OverrideWithPropsFromObject(overrideProperties, instance);

        // When the copied properties carry a class lookup, the workflow is forced from that class
        // so the clone is created with it.
        if (properties.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, out var classProp) &&
            classProp?.TypedValue?.GetLookupID() is { } classId)
            MFilesHelpers.SetForcedWorkflow(properties, classId, instance.Vault);

        return properties;
    }
}
