/*
 * Merges old and new lookup item IDs according to a configured behaviour and can wrap the result
 * as an M-Files property value. The overload taking a PropDef resolves the definition through the
 * vault and passes it on. The PropertyDef overload merges the IDs, then converts them to a typed
 * value for that definition's data type and value list. The list overload does the actual merge,
 * and its result is always a HashSet, so duplicate IDs appear only once.
 */
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using PropDef = MFiles.VAF.Configuration.MFIdentifier;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public static class MultiSelectLookupBehaviourExtensions
    {
        public static PropertyValue ApplyMultiSelectLookupBehaviour(this MultiSelectLookupAndTextBehaviour behavior, PropDef prop,
            Vault vault, IEnumerable<int> oldValue, IEnumerable<int> newValue)
        {
            // A null vault or missing definition leaves pd null, which then causes the exception
            // in the next overload.
            var pd = vault?.PropertyDefOperations?.GetPropertyDef(prop);
            return ApplyMultiSelectLookupBehaviour(behavior, pd, vault, oldValue, newValue);
        }

        public static PropertyValue ApplyMultiSelectLookupBehaviour(this MultiSelectLookupAndTextBehaviour behavior, PropertyDef pd,
            Vault vault, IEnumerable<int> oldValue, IEnumerable<int> newValue)
        {
            // The merge below would return an empty set for a null definition, so this check is
            // what stops an empty value from being written silently.
            if (pd == null)
                throw new System.Exception("Property definition not found.");

            var result = ApplyMultiSelectLookupBehaviour(behavior, pd, oldValue, newValue);

            return new PropertyValueClass
            {
                PropertyDef = pd.ID,
                TypedValue = result.ConvertTo(pd.DataType, vault, pd.ValueList, true)
            };
        }

        public static IEnumerable<int> ApplyMultiSelectLookupBehaviour(this MultiSelectLookupAndTextBehaviour behavior, PropertyDef prop,
            IEnumerable<int> oldValues, IEnumerable<int> newValues)
        {
            var values = new List<int>();
            var newVal = newValues?.ToList() ?? new List<int>();
            var oldVal = oldValues?.ToList() ?? new List<int>();
            // For multi-select lookups only Overwrite, Append and Remove produce values, and any
            // other behaviour gives an empty result.
            if (prop != null && prop.DataType == MFDataType.MFDatatypeMultiSelectLookup)
            {
                if (behavior == MultiSelectLookupAndTextBehaviour.Overwrite)
                {
                    if (newVal.Any())
                        values.AddRange(newVal);
                }
                else if (behavior == MultiSelectLookupAndTextBehaviour.Append)
                {
                    // Old values come first, then new ones, for example old {1,2} and new {2,3}
                    // give {1,2,3} after the HashSet drops the repeated 2.
                    if (oldVal.Any())
                        values.AddRange(oldVal);
                    if (newVal.Any())
                        values.AddRange(newVal);
                }
                else if (behavior == MultiSelectLookupAndTextBehaviour.Remove)
                {
                    // Remove keeps old values not named in the new list, for example old {1,2,3}
                    // and new {2,4} give unwanted {2} and a result of {1,3}.
                    var unwanted = oldVal.Intersect(newVal).ToList();
                    foreach (var old in oldVal)
                    {
                        if (!unwanted.Contains(old))
                            values.Add(old);
                    }
                }
            }
            else if (prop != null && prop.DataType == MFDataType.MFDatatypeLookup)
            {
                // A single-select lookup keeps only the first new ID and ignores old values, so an
                // empty new list clears it.
                if (newVal.Any())
                    values.Add(newVal.FirstOrDefault());
            }
            // Other data types and a null definition reach here with an empty list.
            return new HashSet<int>(values);
        }
    }
}
