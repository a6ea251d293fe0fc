/*
 * Returns the first element of an already ordered sequence as a minimum, converted from the source
 * property type to the target type, with the ordering supplied through the OrderedFunction base.
 * The result starts as a typed null of the target type. Each supported source type replaces it
 * with a converted value, and an unsupported source type throws.
 */
using System;
using System.Linq;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
	public class Min : OrderedFunction
    {

		public Min(Vault vault, MFiles.VAF.Configuration.MFIdentifier orderByProperty)
            : base(vault, orderByProperty)
        {
                
        }

		public override TypedValue Calculate(IOrderedEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType,
			int toValueList, Vault vault)
		{
			// Starting from a typed null means empty input, a missing date or an absent lookup id
			// all return null rather than a default value.
			TypedValue result = new TypedValue();
			result.SetValueToNULL(toDataType);

			if (values == null || !values.Any())
				return result;
			
			switch (fromDataType)
			{
				case MFDataType.MFDatatypeInteger:
				{
					// A null integer here is converted as 0 rather than null, and the 64-bit and
					// floating cases below do the same.
					var intVal = values.First().ToInt();
					result = NetTypeToTypedValue.ConvertTo(intVal ?? 0, toDataType, vault, toValueList);
					break;
				}
				
                case MFDataType.MFDatatypeInteger64:
                {
                    result = NetTypeToTypedValue.ConvertTo(values.First().ToLong() ?? 0, toDataType, vault, toValueList);
                    break;
                }

                case MFDataType.MFDatatypeFloating:
				{
					result = NetTypeToTypedValue.ConvertTo(values.First().ToFloat() ?? 0, toDataType, vault, toValueList);
					break;
				}
				
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeTimestamp:
				case MFDataType.MFDatatypeTime:
				{
					var dateVal = values.First().ToDateTime();
					if (!dateVal.HasValue)
						break;
					// Unlike the numeric and lookup conversions, the date and text conversions are
					// called without the vault and target value list.
					result = NetTypeToTypedValue.ConvertTo(dateVal.Value, toDataType);
					break;
				}

				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeMultiLineText:
				{
					var strVal = values.First().ToText();
					// A null text becomes an empty string, so text never falls back to the typed
					// null.
					if (strVal == null)
						strVal = string.Empty;
					result = NetTypeToTypedValue.ConvertTo(strVal, toDataType);
					break;
				}
				
				case MFDataType.MFDatatypeLookup:
				case MFDataType.MFDatatypeMultiSelectLookup:
				{
					var lookups = values.First().GetValueAsLookups();
					var lookupsAsArray = lookups?.Cast<Lookup>();
					// Only the first lookup's item id is used, so a multi-select value with items
					// 7 and 9 produces a result built from 7.
					int? idValue = lookupsAsArray?.Select(l => (int?)l.Item).FirstOrDefault() ?? null;
					if (idValue != null)
						result = NetTypeToTypedValue.ConvertTo(idValue.Value, toDataType, vault, toValueList);
					break;
				}
				
				default:
					// The message names the first value's own DataType, which can differ from
					// fromDataType.
					throw new Exception($"Min function is not supported for properties of type {values.First().DataType}.");
			}
			return result;
		}
    }
}
