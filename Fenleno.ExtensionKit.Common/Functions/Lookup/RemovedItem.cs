/*
 * Computes the lookup entries present in the last input value but absent from the first, treating
 * both values as lookup sets. One overload returns the result as a typed value for a target
 * property, the other as an object for auto-value calculations: a single id or a list of ids.
 * Lookup and multi-select lookup inputs are handled alike; any other input type throws
 * FunctionException.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions.Lookup
{
    public class RemovedItem : Function
    {
		/// <summary>
		/// Method for calculating function results.
		/// </summary>
		/// <param name="values">A sequence of value.</param>
		/// <param name="fromDataType">Type of data from.</param>
		/// <param name="toPropDefDataType">The target (this to which we are converting) data type.</param>
		/// <param name="toPropDefValueList">Type of the of data for the Lookup/MultiselectLookup/Lookups, -1 for other.</param>
		/// <param name="vault">Instance of vault.</param>
		/// <returns>TypedValue object with the value according to the <paramref name="toPropDefDataType"/>.</returns>
		public override TypedValue Calculate(IEnumerable<MFilesAPI.TypedValue> values, MFilesAPI.MFDataType fromDataType,
			MFilesAPI.MFDataType toPropDefDataType, int toPropDefValueList, MFilesAPI.Vault vault)
        {
            // The result starts as an empty value of the target type, so every path that finds
            // nothing returns that empty value.
            var result = new TypedValue();
            result.SetValueToNULL(toPropDefDataType);

            List<MFilesAPI.TypedValue> list = values?.ToList() ?? new List<MFilesAPI.TypedValue>();
            // With no input values, null input included, the empty result is returned before the
            // data type is checked.
            if (!list.Any())
                return result;


            switch (fromDataType)
            {
                case MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup:
                case MFilesAPI.MFDataType.MFDatatypeLookup:
                    {
                        // The first value gives the ids to exclude and the last value gives the
                        // candidates; with a single value both are the same item, so nothing is
                        // reported.
                        var fromLookups = list.FirstOrDefault();
                        var toLookups = list.LastOrDefault();
                        
                        // Null lookups are skipped, and the hash set drops duplicate ids and keeps
                        // membership checks cheap.
                        var currIds = fromLookups?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.Where(l => l is not null)?.Select(l => l.Item)?.ToHashSet<int>();
                        currIds ??= new HashSet<int>();
                        
                        var allIds = toLookups?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.Where(l => l is not null) ?? Enumerable.Empty<MFilesAPI.Lookup>();
                        
                        // For example, first ids {1, 2} and last ids {1, 2, 3} give one lookup
                        // with item 3; duplicates in the last value are kept.
                        var removedLookups = allIds.Where(l => !currIds.Contains(l.Item)).ToList();
                        
                        if(removedLookups.Any())
                        { 
                            // A single lookup target gets only the first match, a multi-select
                            // target gets every match, and other target types keep the empty
                            // value.
                            switch(toPropDefDataType)
                            {
                                case MFilesAPI.MFDataType.MFDatatypeLookup:
                                    result.SetValueToLookup(removedLookups[0]);
                                    break;
                                case MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup:
                                    var lookups = new Lookups();
                                    foreach (var lookup in removedLookups)
                                        lookups.Add(-1, lookup);
                                    result.SetValueToMultiSelectLookup(lookups);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                default:
                    throw new FunctionException($"{nameof(RemovedItem)} function is not supported for properties of type {fromDataType}.");
            }

            return result;
        }

		/// <summary>
		/// Method for calculating function results for auto-value properties calculations.
		/// </summary>
		/// <param name="values">A sequence of value.</param>
		/// <param name="fromDataType">Type of data from.</param>
		/// <param name="vault">Instance of vault.</param>
		/// <returns>Numeric or other object containing the result.</returns>
		public override object Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, Vault vault)
        {
            // Returns 0 for missing or empty input, the same as a lookup case with no match.
            List<MFilesAPI.TypedValue> list = values?.ToList() ?? new List<MFilesAPI.TypedValue>();
            if (!list.Any())
                return 0; // Convert to zero

            var fromLookups = list.FirstOrDefault();
            var toLookups = list.LastOrDefault();

            var currIds = fromLookups?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.Where(l => l is not null)?.Select(l => l.Item)?.ToHashSet<int>();
            currIds ??= new HashSet<int>();

            var allIds = toLookups?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.Where(l => l is not null) ?? Enumerable.Empty<MFilesAPI.Lookup>();

            // The difference is computed before the type check, so an unsupported type still reads
            // both values before throwing.
            var removedLookups = allIds.Where(l => !currIds.Contains(l.Item)).ToList();

            switch (fromDataType)
            {
                case MFilesAPI.MFDataType.MFDatatypeLookup:

                    // Yields the item id of the first match, or 0 when there is none.
                    return removedLookups.FirstOrDefault()?.Item ?? 0;
                case MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup:
                    // For multi-select input the result is a list of item ids, empty when nothing
                    // matched, never 0.
                    var removedIds = removedLookups.Select(l => l.Item).ToList();
                    if (!removedIds.Any())
                        return new List<int>();

                    return removedIds;
                default:
                    throw new FunctionException($"{nameof(RemovedItem)} function is not supported for properties of type {fromDataType}.");
            }
        }
    }
}
