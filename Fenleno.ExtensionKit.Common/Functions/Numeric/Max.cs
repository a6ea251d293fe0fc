/*
 * Reduces a caller-ordered sequence of M-Files typed values to its final element and converts that
 * element to the target data type and value list. The result starts as NULL of the target type, so
 * empty input or a missing date or lookup yields NULL. The nullable overloads compute a plain
 * maximum and ignore nulls.
 */
using MFilesAPI;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions.Numeric
{
	using Lookup = MFilesAPI.Lookup;
	public class Max : OrderedFunction, INumericFunction
	{
		public Max(Vault vault, MFIdentifier orderByProperty)
			: base(vault, orderByProperty)
		{
		}

		/// <summary>
		/// Takes the last element, which is the maximum only when the caller ordered ascending; for
		/// ordered values 3, 7, 9 it converts 9.
		/// </summary>
		public override TypedValue Calculate(IOrderedEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
		{
			TypedValue returnValue = new TypedValue();
			returnValue.SetValueToNULL(toDataType);

			var orderedValues = values?.ToList() ?? new List<TypedValue>();
			if (!orderedValues.Any())
			{
				return returnValue;
			}
			switch (fromDataType)
			{
				case MFDataType.MFDatatypeInteger:
					var intValue = orderedValues.Last().ToInt();
					// A null number becomes 0 through GetValueOrDefault, so it converts as 0
					// rather than staying NULL.
					returnValue = intValue.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
					break;
				case MFDataType.MFDatatypeInteger64:
					var longValue = orderedValues.Last().ToLong();
					returnValue = longValue.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
					break;
				case MFDataType.MFDatatypeFloating:
					var value = orderedValues.Last().ToFloat();
					returnValue = value.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
					break;
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeTime:
				case MFDataType.MFDatatypeTimestamp:
					var dateValue = orderedValues.Last().ToDateTime();
					if (dateValue.HasValue)
					{
						returnValue = dateValue.Value.ConvertTo(toDataType);
					}
					break;
				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeMultiLineText:
					var textValue = orderedValues.Last().ToText();
					if (textValue == null)
					{
						// Null text is converted as an empty string instead of leaving the result
						// NULL.
						textValue = string.Empty;
					}
					returnValue = textValue.ConvertTo(toDataType, vault);
					break;
				case MFDataType.MFDatatypeLookup:
					var lookupValue = orderedValues.LastOrDefault();
					var orderByField = lookupValue?.GetValueAsLookup()?.Item;
					if (orderByField.HasValue)
					{
						returnValue = orderByField.Value.ConvertTo(toDataType, vault, toValueList);
					}
					break;
				case MFDataType.MFDatatypeMultiSelectLookup:
					var multiSelectLookupValue = orderedValues.LastOrDefault();
					var lookups = multiSelectLookupValue?.GetValueAsLookups();
					if (lookups != null)
					{
						// Inside the last multi-select value, the last lookup in its stored order
						// is taken; those lookups are not sorted here.
						var lastLookup = lookups.Cast<Lookup>().LastOrDefault();
						int? orderByFieldItem = lastLookup?.Item;
						if (orderByFieldItem.HasValue)
						{
							returnValue = orderByFieldItem.Value.ConvertTo(toDataType, vault, toValueList);
						}
					}
					break;
				default:
					// Any other data type throws; the message names the first value's type.
					throw new Exception($"Max function is not supported for properties of type {orderedValues?.FirstOrDefault()?.DataType}.");
			}
			return returnValue;
		}

		public int? Calculate(IEnumerable<int?> values)
		{
			// Null entries are dropped; a null, empty or all-null sequence returns null, as the
			// nullable LINQ Max does for no elements.
			return values?.Where(i => i.HasValue)?.Max();
		}

		public long? Calculate(IEnumerable<long?> values)
		{
			return values?.Where(i => i.HasValue)?.Max();
		}

		public decimal? Calculate(IEnumerable<decimal?> values)
		{
			return values?.Where(i => i.HasValue)?.Max();
		}
	}
}
