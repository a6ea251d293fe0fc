/*
 * Turns M-Files typed values into text, passes each string through the subclass's Modify, joins
 * the results with the separator and converts the trimmed string to the target data type.
 * Multi-select lookups contribute their distinct display names, and unsupported source types
 * contribute nothing.
 */
using System.Linq;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions.Text
{
	using Lookup = MFilesAPI.Lookup;
	public abstract class TextFunction : Function
	{
		private readonly string _separator;

		public abstract string Modify(string input);

		protected TextFunction(string separator)
		{
			_separator = separator;
		}

		public override TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType,
			MFDataType toDataType, int toValueList, Vault vault)
		{
			var typedValues = values?.ToList() ?? new List<TypedValue>();

			// With no input values the result is a typed NULL of the target type, and no empty
			// string is converted.
			if (!typedValues.Any())
			{
				var result = new TypedValueClass();
				result.SetValueToNULL(toDataType);

				return result;
			}

			var output = ToText(typedValues, fromDataType).Select(Modify).ToArray();

			// Trim removes whitespace at the edges, left there by Modify or by the separator,
			// before the conversion.
			return string.Join(_separator, output).Trim().ConvertTo(toDataType, vault, true, toValueList, -1, false, 60, -1, -1, _separator);
		}

		private static IEnumerable<string> ToText(IEnumerable<TypedValue> values, MFDataType fromDataType)
		{
			switch (fromDataType)
			{
				case MFDataType.MFDatatypeMultiLineText:
				case MFDataType.MFDatatypeInteger:
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeFloating:
				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeBoolean:
				case MFDataType.MFDatatypeTime:
				case MFDataType.MFDatatypeTimestamp:
				case MFDataType.MFDatatypeInteger64:
				case MFDataType.MFDatatypeLookup:
				case MFDataType.MFDatatypeACL:
					return values.Select(v => v.ToText());
				case MFDataType.MFDatatypeMultiSelectLookup:
					// Display names are collected in a set, so lookups that share a name appear
					// only once in the joined text.
					var ids = new HashSet<string>();
					var lookups = values.SelectMany(v => v.GetValueAsLookups().Cast<Lookup>());
					foreach (var value in lookups?.ToList().Select(i => i.DisplayValue)  ?? new string[]{})
					{
						ids.Add(value);
					}

					return ids;
				default:
					return new string[] { };
			}
		}
	}
}
