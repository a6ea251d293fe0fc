using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions.Lookup
{
    /// <summary>
    /// Returns the item id of the last lookup in a value, either as a converted typed value or as a
    /// raw id for auto-value calculations.
    /// </summary>
    public class LastItem : Function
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
            // yields an empty field.
            var result = new TypedValue();
            result.SetValueToNULL(toPropDefDataType);

            List<MFilesAPI.TypedValue> list = values?.ToList() ?? new List<MFilesAPI.TypedValue>();
            if (!list.Any())
                return result;

            // This list always holds exactly the first value, so the LastOrDefault calls below
            // read that same first value and never a later one in the sequence.
            List<MFilesAPI.TypedValue> firstItem = new List<MFilesAPI.TypedValue> { list.FirstOrDefault() };

            switch (fromDataType)
            {
                case MFilesAPI.MFDataType.MFDatatypeLookup:
                    {
                        // For a single lookup the first and last lookup are the same item.
                        var id = firstItem.LastOrDefault()?.GetValueAsLookup()?.Item;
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
                        // Inside the multi-select value the last lookup is taken, so [12, 40, 7]
                        // gives 7.
                        var id = firstItem.LastOrDefault()?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.LastOrDefault()?.Item;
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
                    // Any data type other than lookup or multi-select lookup is rejected here.
                    throw new FunctionException($"{nameof(LastItem)} function is not supported for properties of type {fromDataType}.");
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
                        // A missing value or lookup falls back to 0.
                        return firstItem.LastOrDefault()?.GetValueAsLookup()?.Item ?? 0;
                    }
                case MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup:
                    {
                        // Returns the last lookup of the first value as a boxed int, or 0 when
                        // there is none.
                        return firstItem.LastOrDefault()?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.LastOrDefault()?.Item ?? 0;
                    }
                default:
                    throw new FunctionException($"{nameof(LastItem)} function is not supported for properties of type {fromDataType}.");
            }
        }
    }
}
