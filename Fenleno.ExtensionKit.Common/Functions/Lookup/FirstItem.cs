using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions.Lookup
{
    /// <summary>
    /// Returns the item id of the first lookup in the first value, either as a converted typed
    /// value or as a raw id for auto-value calculations.
    /// </summary>
    public class FirstItem : Function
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
            // Starts as an empty value of the target type, so an empty input or a missing lookup
            // yields an empty field instead of a stale or default value.
            var result = new TypedValue();
            result.SetValueToNULL(toPropDefDataType);

            List<MFilesAPI.TypedValue> list = values?.ToList() ?? new List<MFilesAPI.TypedValue>();
            if (!list.Any())
                return result;

            // Only the first value in the sequence is kept; any later values are ignored.
            List<MFilesAPI.TypedValue> firstItem = new List<MFilesAPI.TypedValue> { list.FirstOrDefault() };

            switch (fromDataType)
            {
                case MFilesAPI.MFDataType.MFDatatypeLookup:
                    {
                        // For a single lookup the id is that lookup's item; a null value or lookup
                        // leaves the result empty.
                        var id = firstItem.FirstOrDefault()?.GetValueAsLookup()?.Item;
                        if (id is not null)
                        {
                            result = global::Fenleno.VAF.Helpers.Extensions.TypedValue.ConvertFromNetType.ConvertTo(id.Value,
                                 toPropDefDataType,
                                 vault,
                                 toPropDefValueList);
                        }

                        break;
                    }
                case MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup:
                    {
                        // For a multi-select lookup only the first lookup in the first value
                        // counts, so [12, 40, 7] gives 12.
                        var id = firstItem.FirstOrDefault()?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.FirstOrDefault()?.Item;
                        if (id is not null)
                        {
                            result = global::Fenleno.VAF.Helpers.Extensions.TypedValue.ConvertFromNetType.ConvertTo(id.Value,
                                 toPropDefDataType,
                                 vault,
                                 toPropDefValueList);
                        }

                        break;
                    }
                default:
                    // Any data type other than lookup or multi-select lookup is rejected here,
                    // even when the input is non-empty.
                    throw new FunctionException($"{nameof(FirstItem)} function is not supported for properties of type {fromDataType}.");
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
            // A null sequence is treated like an empty one, which gives 0.
            List<MFilesAPI.TypedValue> list = values?.ToList() ?? new List<MFilesAPI.TypedValue>();
            if (!list.Any())
                return 0; // Convert to zero

            List<MFilesAPI.TypedValue> firstItem = new List<MFilesAPI.TypedValue> { list.FirstOrDefault() };

            switch (fromDataType)
            {
                case MFilesAPI.MFDataType.MFDatatypeLookup:
                    {
                        // A missing lookup also falls back to 0, so 0 means both "no input" and
                        // "no item".
                        return firstItem.FirstOrDefault()?.GetValueAsLookup()?.Item ?? 0;
                    }
                case MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup:
                    {
                        // The result is a boxed int, the same as in the lookup case, so callers
                        // never get a null id here.
                        return firstItem.FirstOrDefault()?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.FirstOrDefault()?.Item ?? 0;
                    }
                default:
                    // Unsupported source types throw here only after the empty check, so an empty
                    // input of any type still returns 0.
                    throw new FunctionException($"{nameof(FirstItem)} function is not supported for properties of type {fromDataType}.");
            }
        }
    }
}
