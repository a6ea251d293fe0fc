/*
 * Computes, from a sequence of lookup property values, the lookup items that appear in the first
 * value but whose item IDs are missing from the last value. One overload wraps the result in an
 * M-Files TypedValue of the target property's data type, and the other returns raw item IDs. Both
 * share the same first-versus-last comparison and throw FunctionException for non-lookup source
 * types.
 */
namespace Fenleno.ExtensionKit.Common.Functions.Lookup;

using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Fenleno.VAF.Logging;
using Fenleno.ExtensionKit.Common.Exceptions;

public class AddedItem : Function
{
    /// <summary>
    /// Returns a NULL value of the target type when the input is empty, holds a single value (first
    /// and last are then the same) or no item qualifies. Example: the first value holds items 3 and
    /// 5 and the last holds 5 and 7, so only item 3 remains; a single-select target gets 3 and a
    /// multi-select target gets [3]. Any other target type stays NULL.
    /// </summary>
    public override TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toPropDefDataType, int toPropDefValueList, Vault vault)
    {
        var result = new TypedValueClass();
        result.SetValueToNULL(toPropDefDataType);
        var valuesList = values?.ToList();
        if (valuesList == null)
        {
            valuesList = [];
        }

        if (!valuesList.Any())
            return result;

        if (fromDataType == MFDataType.MFDatatypeLookup || fromDataType == MFDataType.MFDatatypeMultiSelectLookup)
        {
            var prev = valuesList.FirstOrDefault();
            var curr = valuesList.LastOrDefault();
            // Only the last value's item IDs matter, so a HashSet gives constant-time membership
            // checks; null lookups are dropped and a null value becomes an empty set.
            var currIds = curr?.GetValueAsLookups()?.Cast<Lookup>()?.Where(l => l != null)?.Select(l => l.Item)?.ToHashSet() ?? [];
            var prevItems = prev?.GetValueAsLookups()?.Cast<Lookup>()?.Where(l => l != null) ?? [];
            var items = prevItems.Where(l => !currIds.Contains(l.Item)).ToList();
            if (items.Any())
            {
                switch (toPropDefDataType)
                {
                    case MFDataType.MFDatatypeLookup:
                        // A single-select target keeps only the first qualifying lookup, in the
                        // order of the first value.
                        result.SetValueToLookup(items[0]);
                        break;
                    case MFDataType.MFDatatypeMultiSelectLookup:
                        var lookups = new Lookups();
                        foreach (var i in items)
                        {
                            // An index of -1 appends to the end of the collection.
                            lookups.Add(-1, i);
                        }
                        result.SetValueToMultiSelectLookup(lookups);
                        break;
                    default:
                        break;
                }
            }
        }
        else
            throw new FunctionException($"AddedItem function is not supported for properties of type {fromDataType}.");

        return result;
    }

    /// <summary>
    /// Returns 0 for empty input. Otherwise a single-select source yields the first qualifying item
    /// ID or 0, and a multi-select source yields a list of IDs, empty when none qualify.
    /// </summary>
    public override object Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, Vault vault)
    {
        var valuesList = values?.ToList();
        if (valuesList == null)
        {
            valuesList = [];
        }

        if (!valuesList.Any())
            return 0;

        var prev = valuesList.FirstOrDefault();
        var curr = valuesList.LastOrDefault();
        var currIds = curr?.GetValueAsLookups()?.Cast<Lookup>()?.Where(l => l != null)?.Select(l => l.Item)?.ToHashSet() ?? [];
        var prevItems = prev?.GetValueAsLookups()?.Cast<Lookup>()?.Where(l => l != null) ?? [];
        var items = prevItems.Where(l => !currIds.Contains(l.Item)).ToList();
        switch (fromDataType)
        {
            case MFDataType.MFDatatypeLookup:
                return items.FirstOrDefault()?.Item ?? 0;
            case MFDataType.MFDatatypeMultiSelectLookup:
                var itemsList = items.Select(l => l.Item).ToList();
                if (!itemsList.Any())
                    return new List<int>();
                return itemsList;
            default:
                throw new FunctionException($"AddedItem function is not supported for properties of type {fromDataType}.");
        }
    }
}
