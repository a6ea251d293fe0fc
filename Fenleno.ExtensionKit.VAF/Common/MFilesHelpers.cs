/*
 * Extension methods over M-Files property and typed values. One comparison counts lookups as equal
 * when their item IDs match, even where the API's own comparison differs. Other methods read
 * lookup item IDs out of single- or multi-select values. Another fills a class's forced workflow,
 * and that workflow's first state, into a property collection being built. The comparisons return
 * 0 for equal values and sort a null after any value, and the workflow step needs a Vault to read
 * class and workflow definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.Common
{
    public static class MFilesHelpers
    {
        public static int CompareTo(this PropertyValue oldValue, PropertyValue newValue)
        {
            // Null property values compare through null typed values, so two nulls give 0 and a
            // null old value gives 1.
            return CompareTo(oldValue?.Value, newValue?.Value);
        }

        public static int CompareTo(this TypedValue oldValue, TypedValue newValue)
        {
            if (oldValue == null)
            {
                if (newValue == null)
                    return 0;
                return 1;
            }

            if (newValue == null)
               return -1;

            // The API comparison is the result unless the lookup checks below find matching item
            // IDs.
            var cv = ((ITypedValue)oldValue).CompareTo(newValue);

            if (cv == 0) return cv; //if matches exactly, no need to continue!

            //data types don't match?
            if (oldValue.DataType != newValue.DataType) return cv;
            switch (oldValue.DataType)
            {
                case MFDataType.MFDatatypeLookup:
                    {
                        var oldLookup = oldValue.GetValueAsLookup();
                        var newLookup = newValue.GetValueAsLookup();

                        int? oldLookupId = oldLookup != null ? oldLookup.Item : (int?)null;
                        int? newLookupId = newLookup != null ? newLookup.Item : (int?)null;
                        // Only the item ID is compared, so lookups that differ only in other
                        // fields count as equal.
                        if (oldLookupId == newLookupId) return 0;
                    }
                    break;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    {
                        // Order matters: the same IDs in another order are not equal, and a
                        // missing lookups collection compares as empty.
                        var oldLookups = oldValue.GetValueAsLookups()?.Cast<Lookup>()?.Select(l => l.Item) ?? new List<int>();
                        var newLookups = newValue.GetValueAsLookups()?.Cast<Lookup>()?.Select(l => l.Item) ?? new List<int>();
                        var sequenceEqual = oldLookups.SequenceEqual(newLookups);
                        if (sequenceEqual) return 0;
                    }
                    break;
                default:
                    break;
            }
            return cv;
        }

        /// <summary>
        /// A multi-select value yields only its first lookup's ID; other data types and empty
        /// values give null.
        /// </summary>
        public static int? GetLookupId(this TypedValue tv)
        {
            if (tv == null) return null;

            switch (tv.DataType)
            {
                case MFDataType.MFDatatypeLookup:
                    {
                        var lookup = tv.GetValueAsLookup();
                        return lookup?.Item;
                    }
                case MFDataType.MFDatatypeMultiSelectLookup:
                    {
                        var values = tv.GetValueAsLookups();
                        var firstValue = values?.Cast<Lookup>()?.FirstOrDefault();
                        return firstValue?.Item;
                    }
                default:
                    return null;
            }
        }

        public static IEnumerable<int> GetLookupIds(this TypedValue tv)
        {
            var values = new List<int>();

            if (tv == null) return values;

            switch (tv.DataType)
            {
                case MFDataType.MFDatatypeLookup:
                    {
                        var v = tv?.GetValueAsLookup()?.Item;
                        if (v != null)
                            values.Add(v.Value);
                        break;
                    }
                case MFDataType.MFDatatypeMultiSelectLookup:
                    {
                        // Null entries are dropped, and if the lookups collection is missing the
                        // empty list is kept.
                        var ids = tv.GetValueAsLookups()?.Cast<Lookup>()?.Select(l => l?.Item)?.Where(i => i.HasValue)
                            .Select(i => i.Value)?.ToList();
                        if (ids != null)
                            values = ids;
                    }
                    break;
                default:
                    break;
            }

            // The result is never null: null input, other data types and empty values give an
            // empty sequence.
            return values;
        }

        public static void SetForcedWorkflow(this PropertyValues propsCollection, int objClass , Vault vault)
        {
            var workflowExists = propsCollection.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow, out var workflowValue);
            var stateExists = propsCollection.TryGetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState, out var stateValue);
            // Nothing changes when both workflow and state are already in the collection.
            if (workflowExists & stateExists)
                return;

            //static WF not set?
            if (!workflowExists)
            {
                // The class definition is read only when no workflow is given, to learn whether
                // the class forces one.
                var objClassInfo = vault.ClassOperations.GetObjectClass(objClass);

                if (objClassInfo.ForceWorkflow)
                {
                    workflowValue = new PropertyValue {PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow};
                    workflowValue.TypedValue.SetValue(MFDataType.MFDatatypeLookup, objClassInfo.Workflow);
                    // Index -1 appends the new property value to the collection.
                    propsCollection.Add(-1, workflowValue);
                }
            }

            if (!stateExists)  //no state value defined? -> set initial for this workflow
            {
                // No state is added when there is no workflow, either because none was given and
                // the class forces none, or because it is empty.
                if (workflowValue == null || workflowValue.IsEmpty())
                    return;

                // The first state returned for the workflow is used as the initial state; if the
                // workflow has no states, the state stays unset.
                var states = vault.WorkflowOperations.GetWorkflowStates((workflowValue.TypedValue.GetValueAsLookup()).Item, null);
                var state = states?.Cast<State>()?.FirstOrDefault();
                if (state == null)
                    return;

                stateValue = new PropertyValue { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState };
                stateValue.TypedValue.SetValue(MFDataType.MFDatatypeLookup, state.ID);
                propsCollection.Add(-1, stateValue);
            }
        }
    }
}
