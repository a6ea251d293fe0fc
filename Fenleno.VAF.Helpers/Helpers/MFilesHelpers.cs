/*
 * Extension helpers for M-Files vault code resolve property definitions and check whether a
 * property belongs to an object or its class. They also classify workflow and state properties,
 * compare and read lookup values, and build PropertyValues collections. Most helpers absorb null
 * input and API exceptions, log warnings through the shared class logger, and return null, false,
 * an empty list or a neutral value. SetForcedWorkflow is the exception: it calls the vault
 * directly and lets its errors propagate. ToPropertyValues goes through ToDistinct, so the
 * resulting collection holds one value per property definition.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.VAF.Helpers.Helpers
{
    public static class MFilesHelpers
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Returns null instead of throwing when the identifier is null or has no resolved ID, when
        /// the vault or its operations are null, or when the lookup fails. The not-found case is
        /// raised as an exception only so that the single catch logs it along with the other
        /// failures.
        /// </summary>
        public static PropertyDef GetPropertyDef(this Vault vault, MFIdentifier property)
        {
            if (property?.IsIDAvailable != true)
            {
                Logger.Warn($"Invalid property {property}.");
                return null;
            }

            try
            {
                var def = vault?.PropertyDefOperations?.GetPropertyDef(property);

                if (def is null)
                {
                    throw new Exception(string.Format("Property definition not found for property {0}", property));
                }

                return def;
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Invalid property {property}.");
                return null;
            }
        }

        /// <summary>
        /// Checks the object's own property values first. It then falls back to the property
        /// definitions associated with the object's class, so a property the class defines but the
        /// object has not set still counts. Any API error gives false.
        /// </summary>
        public static bool ExistsOnObjectOrClass(this MFIdentifier property, ObjVerEx obj)
        {
            if (obj is null || property is null || !property.IsIDAvailable) return false;
            if (obj.HasProperty(property)) return true;

            try
            {
                var def = obj.Vault?
                    .ClassOperations?.GetObjectClass(obj.Class)?
                    .AssociatedPropertyDefs?.Cast<AssociatedPropertyDef>();
                return def?.Any(pd => pd != null && pd.PropertyDef == property.ID) ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The identifier overloads also need a resolved ID, while the PropertyValue overloads only
        /// compare the PropertyDef number with the built-in workflow and state definitions.
        /// </summary>
        public static bool IsWorkflowBasedProperty(this MFIdentifier pr) => pr.IsWorkflowProperty() || pr.IsStateProperty();
        public static bool IsWorkflowProperty(this MFIdentifier pr) => pr != null && pr.IsIDAvailable && pr.ID == (int)(MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow);
        public static bool IsStateProperty(this MFIdentifier pr) => pr != null && pr.IsIDAvailable && pr.ID == (int)(MFBuiltInPropertyDef.MFBuiltInPropertyDefState);

        public static bool IsWorkflowBasedProperty(this PropertyValue pr) => pr.IsWorkflowProperty() || pr.IsStateProperty();
        public static bool IsWorkflowProperty(this PropertyValue pr) => pr != null && pr.PropertyDef == (int)(MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow);
        public static bool IsStateProperty(this PropertyValue pr) => pr != null && pr.PropertyDef == (int)(MFBuiltInPropertyDef.MFBuiltInPropertyDefState);

        /// <summary>
        /// Never returns null: a null object, a null history or a failed load all give an empty
        /// list. Failures are logged with the object and version strings.
        /// </summary>
        public static IEnumerable<ObjVerEx> TryLoadFullHistory(this ObjVerEx obj)
        {
            if (obj is null) return new List<ObjVerEx>();

            try
            {
                return obj.LoadFullHistory() ?? new List<ObjVerEx>();
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error loading history of object {Obj}, version {ObjVer}.",
                    obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }

            return new List<ObjVerEx>();
        }

        public static int Compare(this PropertyValue oldValue, PropertyValue newValue)
        {
            return Compare(oldValue?.Value, newValue?.Value);
        }

        /// <summary>
        /// Zero means equal. A null old value against a non-null new value gives 1, and the reverse
        /// gives -1. When CompareTo reports a difference between two values of the same lookup
        /// type, only item IDs decide, so two single lookups on item 5 count as equal. Multi-select
        /// lookups must match ID by ID in the same order, so [3, 7] and [7, 3] still differ.
        /// </summary>
        public static int Compare(this TypedValue oldValue, TypedValue newValue)
        {
            if (oldValue is null) return newValue is null ? 0 : 1;
            if (newValue is null) return -1;

            var result = oldValue.CompareTo(newValue);
            if (result == 0) return result;
            if (oldValue.DataType != newValue.DataType) return result;

            if (oldValue.DataType == MFDataType.MFDatatypeLookup)
            {
                if (oldValue.GetValueAsLookup()?.Item == newValue.GetValueAsLookup()?.Item)
                    return 0;
            }
            else if (oldValue.DataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                var oldIds = oldValue.GetValueAsLookups()?.Cast<Lookup>().Select(i => i.Item) ?? new List<int>();
                var newIds = newValue.GetValueAsLookups()?.Cast<Lookup>().Select(i => i.Item) ?? new List<int>();
                if (Enumerable.SequenceEqual(oldIds, newIds))
                    return 0;
            }

            return result;
        }

        public static int? GetLookupId(this TypedValue tv)
        {
            if (tv is null) return null;

            // For a multi-select lookup, only the first selected item is returned; any other data
            // type gives null.
            if (tv.DataType == MFDataType.MFDatatypeLookup) return tv?.GetValueAsLookup()?.Item;
            if (tv.DataType == MFDataType.MFDatatypeMultiSelectLookup) return tv.GetValueAsLookups()?.Cast<Lookup>().FirstOrDefault()?.Item;
            return null;
        }

        public static IEnumerable<int> GetLookupIds(this TypedValue tv)
        {
            var lookupIds = new List<int>();
            if (tv is null) return lookupIds;
            if (tv.DataType == MFDataType.MFDatatypeLookup)
            {
                var lookupId = tv?.GetValueAsLookup()?.Item;
                if (lookupId != null)
                    lookupIds.Add((int)lookupId);
            }
            else if (tv.DataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                // Null lookup entries are skipped, and a null lookup collection leaves the list
                // empty.
                lookupIds = tv.GetValueAsLookups()
                    ?.Cast<Lookup>()
                    ?.Select(l => l?.Item)?
                    .Where(i => i.HasValue)
                    .Select(i => i.Value).ToList() ?? lookupIds;
            }

            return lookupIds;
        }

        /// <summary>
        /// Adds the class's forced workflow when the collection has none, then adds the first state
        /// the vault returns for that workflow when no state is present. A workflow value already
        /// in the collection is also used to fill a missing state. Vault errors are not caught.
        /// </summary>
        public static void SetForcedWorkflow(this PropertyValues propsCollection, int objClass, Vault vault)
        {
            var hasWorkflow = propsCollection.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow, out var wf);
            var hasState = propsCollection.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState, out var st);
            if (hasWorkflow && hasState) return;

            if (!hasWorkflow)
            {
                var oClass = vault.ClassOperations.GetObjectClass(objClass);
                if (oClass.ForceWorkflow)
                {
                    wf = new PropertyValueClass { PropertyDef = (int)(MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow) };
                    wf.TypedValue.SetValue(MFDataType.MFDatatypeLookup, oClass.Workflow);
                    propsCollection.Add(-1, wf);
                }
            }

            if (!hasState && wf != null && !wf.IsEmpty())
            {
                var state = vault.WorkflowOperations.GetWorkflowStates(wf.TypedValue.GetValueAsLookup().Item, null)?
                    .Cast<State>()?.FirstOrDefault();
                // Without any state, the added workflow stays and no state is set.
                if (state is null) return;
                var stProp = new PropertyValueClass { PropertyDef = (int)(MFBuiltInPropertyDef.MFBuiltInPropertyDefState) };
                stProp.TypedValue.SetValue(MFDataType.MFDatatypeLookup, state.ID);
                propsCollection.Add(-1, stProp);
            }
        }

        /// <summary>
        /// Builds the built-in single-file-document property holding the given boolean.
        /// </summary>
        public static PropertyValue CreateSfdProperty(this bool value)
        {
            var prop = new PropertyValueClass
            {
                PropertyDef = (int)(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFile),
                TypedValue = new TypedValueClass(),
            };
            prop.TypedValue?.SetValue(MFDataType.MFDatatypeBoolean, value);

            return prop;
        }

        /// <summary>
        /// Keeps one value per PropertyDef, and a later duplicate replaces an earlier one, so
        /// [100:x, 0:a, 100:y] yields 0:a and 100:y. Null entries are dropped, and null input gives
        /// null.
        /// </summary>
        public static IEnumerable<PropertyValue> ToDistinct(this IEnumerable<PropertyValue> properties)
        {
            if (properties is null) return null;

            var newPropValues = new Dictionary<int, PropertyValue>();
            foreach (var prop in properties)
            {
                if (prop is null) continue;
                newPropValues[prop.PropertyDef] = prop;
            }

            return newPropValues.Values.ToList();
        }

        public static PropertyValues ToPropertyValues(this IEnumerable<PropertyValue> updatedProperties)
        {
            var newPropValues = updatedProperties?.ToDistinct()?.ToList();
            // Null input gives null, not an empty collection.
            if (newPropValues is null) return null;

            var propValues = new PropertyValuesClass();
            foreach (var prop in newPropValues)
            {
                if (prop is null) continue;
                propValues.Add(-1, prop);
            }

            return propValues;
        }
    }
}
