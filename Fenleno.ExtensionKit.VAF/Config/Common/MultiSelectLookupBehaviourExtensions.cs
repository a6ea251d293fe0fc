/*
 * Combines existing and incoming lookup item IDs according to a MultiSelectLookupBehaviour and
 * builds an M-Files PropertyValue from the result. The MFIdentifier overload resolves the property
 * definition from the vault and passes it to the PropertyDef overload. That overload throws on a
 * null definition, merges the IDs through the list overload, and converts them to a typed value
 * for the property's data type and value list. The list overload returns a HashSet, so duplicate
 * IDs are dropped.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MFilesAPI;
    using MFiles.VAF.Configuration;
    using Fenleno.VAF.Helpers.Extensions.TypedValue;

    public static class MultiSelectLookupBehaviourExtensions
    {
        public static PropertyValue ApplyMultiSelectLookupBehaviour(
            this MultiSelectLookupBehaviour behavior, MFIdentifier prop, MFilesAPI.Vault vault, IEnumerable<int> oldValue, IEnumerable<int> newValue)
        {
            // The null-conditional chain yields a null PropertyDef when the vault is null, and the
            // next overload turns that into an exception.
            var propDef = vault?.PropertyDefOperations?.GetPropertyDef((int)prop);
            return ApplyMultiSelectLookupBehaviour(behavior, propDef, vault, oldValue, newValue);
        }
        
        public static PropertyValue ApplyMultiSelectLookupBehaviour(
            this MultiSelectLookupBehaviour behavior, PropertyDef pd, MFilesAPI.Vault vault, IEnumerable<int> oldValue, IEnumerable<int> newValue)
        {
            if(pd == null) throw new Exception("Property definition not found.");
            var lookupValues = ApplyMultiSelectLookupBehaviour(behavior, pd, oldValue, newValue);

            var pv = new PropertyValue();
            pv.PropertyDef = pd.ID;
            pv.TypedValue = lookupValues.ConvertTo(pd.DataType, vault, pd.ValueList, true);

            return pv;
        }

        /// <summary>
        /// Returns IDs only for lookup properties. A null PropertyDef or any data type other than
        /// single- or multi-select lookup yields an empty set.
        /// </summary>
        public static IEnumerable<int> ApplyMultiSelectLookupBehaviour(
            this MultiSelectLookupBehaviour behavior, PropertyDef prop, IEnumerable<int> oldValues, IEnumerable<int> newValues)
        {
            var res = new List<int>();

            // Ensure we have a list to operate on.
            var newValue = newValues == null ? new List<int>() : newValues?.ToList();
            // Null inputs become empty lists, so the switch and Intersect below never see null.
            var oldValue = oldValues == null ? new List<int>() : oldValues?.ToList();

            // Case 1: Property is multi-select, apply supplied behavior.
            if (prop != null && prop.DataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                // A behaviour value other than these three cases leaves res empty, so the result
                // is an empty set.
                switch (behavior)
                {
                    case MultiSelectLookupBehaviour.Replace:
                        if (newValue.Any())
                            res.AddRange(newValue);
                        break;
                    // Append keeps duplicates in res and the HashSet at return removes them. For
                    // example, old [1,2] and new [2,3] give {1,2,3}.
                    case MultiSelectLookupBehaviour.Append:
                        if (oldValue.Any())
                            res.AddRange(oldValue);
                        if (newValue.Any())
                            res.AddRange(newValue);
                        break;
                    // Remove keeps the old IDs that do not appear in the new list. For example,
                    // old [1,2,3] and new [2,5] give {1,3}. New IDs missing from old are ignored.
                    case MultiSelectLookupBehaviour.Remove:
                        // In case a value exists in both, it should be
                        // skipped.
                        var common = oldValue.Intersect(newValue).ToList();
                        foreach(var v in oldValue)
                            if(!common.Contains(v))
                                res.Add(v);
                        break;
                }
            }

            // For a single-select lookup, only supply the first value
            // to avoid entries causing an exception.
            if (prop == null || prop.DataType != MFDataType.MFDatatypeLookup)
                return new HashSet<int>(res);

            // Reached only for single-select lookups, where res is still empty and the behaviour
            // is ignored. Only the first new ID is kept, so new [4,7] gives {4}, and an empty new
            // list gives an empty set.
            if (newValue.Any())
            {
                res.Add(newValue.FirstOrDefault());
            }

            return new HashSet<int>(res);
        }
    }
}
