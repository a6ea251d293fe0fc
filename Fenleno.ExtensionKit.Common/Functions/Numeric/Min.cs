/*
 * Reduces a caller-ordered sequence of M-Files typed values to its first element and converts that
 * element to the target data type and value list. The result starts as NULL of the target type, so
 * empty input or a missing date or lookup yields NULL. The nullable overloads compute a plain
 * minimum and ignore nulls.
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
	public class Min : OrderedFunction, INumericFunction
	{
		public Min(Vault vault, MFIdentifier orderByProperty)
			: base(vault, orderByProperty)
		{
		}

		/// <summary>
		/// Takes the first element, which is the minimum only when the caller ordered ascending;
		/// for ordered values 3, 7, 9 it converts 3.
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
					var intValue = orderedValues.First().ToInt();
					// A null number becomes 0 through GetValueOrDefault, so it converts as 0
					// rather than staying NULL.
					returnValue = intValue.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
					break;
				case MFDataType.MFDatatypeInteger64:
					var longValue = orderedValues.First().ToLong();
					returnValue = longValue.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
					break;
				case MFDataType.MFDatatypeFloating:
					var value = orderedValues.First().ToFloat();
					returnValue = value.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
					break;
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeTime:
				case MFDataType.MFDatatypeTimestamp:
					var dateValue = orderedValues.First().ToDateTime();
					if (dateValue.HasValue)
					{
						returnValue = dateValue.Value.ConvertTo(toDataType);
					}
					break;
				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeMultiLineText:
					var textValue = orderedValues.First().ToText();
					if (textValue == null)
					{
						// Null text is converted as an empty string instead of leaving the result
						// NULL.
						textValue = string.Empty;
					}
					returnValue = textValue.ConvertTo(toDataType, vault);
					break;
				case MFDataType.MFDatatypeLookup:
					var lookupValue = orderedValues.FirstOrDefault();
					var orderByField = lookupValue?.GetValueAsLookup()?.Item;
					if (orderByField.HasValue)
					{
						returnValue = orderByField.Value.ConvertTo(toDataType, vault, toValueList);
					}
					break;
				case MFDataType.MFDatatypeMultiSelectLookup:
					var multiSelectLookupValue = orderedValues.FirstOrDefault();
					var lookups = multiSelectLookupValue?.GetValueAsLookups();
					if (lookups != null)
					{
						// Inside the first multi-select value, the first lookup in its stored
						// order is taken; those lookups are not sorted here.
						var firstLookup = lookups.Cast<Lookup>().FirstOrDefault();
						int? orderByFieldItem = firstLookup?.Item;
						if (orderByFieldItem.HasValue)
						{
							returnValue = orderByFieldItem.Value.ConvertTo(toDataType, vault, toValueList);
						}
					}
					break;
				default:
					// Any other data type throws; First cannot fail here because empty input has
					// already returned.
					throw new Exception($"Min function is not supported for properties of type {orderedValues.First().DataType}.");
			}
			return returnValue;
		}

		public int? Calculate(IEnumerable<int?> values)
		{
			// Null entries are dropped; a null, empty or all-null sequence returns null, as the
			// nullable LINQ Min does for no elements.
			return values?.Where(i => i.HasValue)?.Min();
		}

		public long? Calculate(IEnumerable<long?> values)
		{
			return values?.Where(i => i.HasValue)?.Min();
		}

		public decimal? Calculate(IEnumerable<decimal?> values)
		{
			return values?.Where(i => i.HasValue)?.Min();
		}
	}
}
