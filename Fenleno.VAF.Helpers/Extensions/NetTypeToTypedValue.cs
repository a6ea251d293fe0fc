/*
 * Converts .NET values (sequences, dates, strings, booleans and the numeric types) into MFilesAPI
 * TypedValue instances of a requested MFDataType, as extension methods. Each overload switches on
 * the target type and either sets the value, builds a lookup through TypedValue.TypedValueCreate,
 * or leaves a NULL of that type, logging a warning for target types it does not handle. The five
 * numeric overloads all go through NumberToTypedValue. NumberToTypedValue shares the
 * TrySetValueAsInt, TrySetValueAsLong and TrySetValueAsText helpers with the string parser. The
 * Int32 and Int64 helpers catch conversion failures and reset the value to NULL.
 */
namespace Fenleno.VAF.Helpers.Extensions
{
	using MFilesAPI;
	using Serilog;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class NetTypeToTypedValue
	{
		/// <summary>
		/// Joins the items' ToString forms, so { 1, "a" } becomes "1;a" for Text and "1\na" for
		/// MultiLineText; every other target type gives a NULL of that type.
		/// </summary>
		public static MFilesAPI.TypedValue ConvertTo(this IEnumerable<object> value, MFDataType targetType, Vault vault)
		{
			var valueToSet = new MFilesAPI.TypedValue();

			switch (targetType)
			{
				case MFDataType.MFDatatypeText:
					valueToSet.SetValue(targetType, string.Join(";", value));
					break;
				case MFDataType.MFDatatypeMultiLineText:
					valueToSet.SetValue(targetType, string.Join("\n", value));
					break;
				default:
					Log.Warning("Conversion from type {from} to type {to} is not possible.", "int", targetType);
					valueToSet.SetValueToNULL(targetType);
					break;
			}

			return valueToSet;
		}

		/// <summary>
		/// Text and MultiLineText join the IDs as above; the lookup types resolve IDs as strings
		/// against value list valueListID through TypedValueCreate, and a null or empty sequence
		/// gives NULL.
		/// </summary>
		public static MFilesAPI.TypedValue ConvertTo(this IEnumerable<int> value, MFDataType targetType, Vault vault, int valueListID)
		{
			var valueToSet = new MFilesAPI.TypedValue();

			switch (targetType)
			{
				case MFDataType.MFDatatypeText:
					valueToSet.SetValue(targetType, string.Join(";", value));
					break;
				case MFDataType.MFDatatypeMultiLineText:
					valueToSet.SetValue(targetType, string.Join("\n", value));
					break;
				case MFDataType.MFDatatypeLookup:

					if (value == null || !value.Any())
					{
						valueToSet.SetValueToNULL(targetType);
					}
					else
					{
						// A single lookup takes only the first ID, so { 5, 7 } resolves just item
						// "5".
						valueToSet = TypedValue.TypedValueCreate.CreateLookupTypedValue(vault, value.First().ToString(), valueListID);
					}
					break;
				case MFDataType.MFDatatypeMultiSelectLookup:
					if (value == null || !value.Any())
					{
						valueToSet.SetValueToNULL(targetType);
					}
					else
					{
						// Every ID is passed on, converted to its string form.
						valueToSet = TypedValue.TypedValueCreate.CreateMultiSelectLookupTypedValue(vault, value.Select(v => v.ToString()), valueListID);
					}
					break;
				default:
					Log.Warning("Conversion from type {from} to type {to} is not possible.", "int", targetType);
					valueToSet.SetValueToNULL(targetType);
					break;
			}

			return valueToSet;
		}

		/// <summary>
		/// Date, Time and Timestamp store the DateTime as given; text targets get it formatted with
		/// Culture.DateTimePattern.
		/// </summary>
		public static MFilesAPI.TypedValue ConvertTo(this DateTime value, MFDataType targetType)
		{
			var valueToSet = new MFilesAPI.TypedValue();

			switch (targetType)
			{
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeTime:
				case MFDataType.MFDatatypeTimestamp:
					valueToSet.SetValue(targetType, value);
					break;
				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeMultiLineText:
					valueToSet.SetValue(targetType, value.ToString(Culture.DateTimePattern));
					break;
				default:
					Log.Warning("Conversion from type {from} to type {to} is not possible.", "DateTime", targetType);
					valueToSet.SetValueToNULL(targetType);
					break;
			}

			return valueToSet;
		}

		public static MFilesAPI.TypedValue ConvertTo(this string value, MFDataType targetType)
		{
			var valueToSet = new MFilesAPI.TypedValue();

			// Setting NULL first means null input, a failed parse or an unhandled type all return
			// a NULL of the target type rather than an unset TypedValue.
			valueToSet.SetValueToNULL(targetType);

			if (value == null)
			{
				return valueToSet;
			}

			switch (targetType)
			{
				case MFDataType.MFDatatypeMultiLineText:
				case MFDataType.MFDatatypeText:
					valueToSet.SetValue(targetType, value);
					break;

				case MFDataType.MFDatatypeBoolean:

					// bool.TryParse accepts only "true" or "false", ignoring case, so "yes" or "1"
					// leave NULL.
					if (bool.TryParse(value, out var boolValue))
					{
						valueToSet.SetValue(targetType, boolValue);
					}

					break;
				case MFDataType.MFDatatypeInteger:

					// Integer text is parsed as a double and rounded, so "2.6" gives 3; a value
					// outside the int range leaves NULL.
					if (double.TryParse(value, out var doubleValue))
					{
						TrySetValueAsInt(doubleValue, valueToSet);
					}
					break;
				case MFDataType.MFDatatypeFloating:

					if (double.TryParse(value, out var doubleValue2))
					{
						// Floating values are rounded to two decimals, e.g. "3.14159" stores 3.14.
						valueToSet.SetValue(targetType, Math.Round(doubleValue2, 2));
					}
					break;
				case MFDataType.MFDatatypeInteger64:

					if (double.TryParse(value, out var doubleValue3))
					{
						// Rounded to a whole number before conversion; Math.Round rounds midpoints
						// to even, so "7.5" gives 8 and "6.5" gives 6.
						valueToSet.SetValue(targetType, Convert.ToInt64(Math.Round(doubleValue3)));
					}
					break;
				case MFDataType.MFDatatypeDate:

					if (DateTime.TryParse(value, out var dateTimeValue))
					{
						// Keeps only the day part, dropping any parsed time of day.
						valueToSet.SetValue(targetType, dateTimeValue.Date);
					}
					break;
				case MFDataType.MFDatatypeTime:
				case MFDataType.MFDatatypeTimestamp:
					if (DateTime.TryParse(value, out var dateTimeValue1))
					{
						valueToSet.SetValue(targetType, dateTimeValue1);
					}
					break;

				default:
					Log.Warning("Conversion from type {from} to type {to} is not possible.", "int", targetType);
					break;
			}

			return valueToSet;
		}

		public static MFilesAPI.TypedValue ConvertTo(this bool value, MFDataType targetType)
		{
			var valueToSet = new MFilesAPI.TypedValue();

			switch (targetType)
			{
				case MFDataType.MFDatatypeBoolean:
					valueToSet.SetValue(targetType, value);
					break;
				case MFDataType.MFDatatypeMultiLineText:
				case MFDataType.MFDatatypeText:
					// Text targets get bool.ToString, i.e. "True" or "False".
					valueToSet.SetValue(targetType, value.ToString());
					break;
				default:
					Log.Warning("Conversion from type {from} to type {to} is not possible.", "int", targetType);
					valueToSet.SetValueToNULL(targetType);
					break;
			}

			return valueToSet;
		}

		/// <summary>
		/// The int, long, float, double and decimal overloads box the number and defer to
		/// NumberToTypedValue; with the default valueListID of -1, lookup targets stay NULL.
		/// </summary>
		public static MFilesAPI.TypedValue ConvertTo(this int value, MFDataType targetType, Vault vault, int valueListID = -1)
		{
			return NumberToTypedValue(targetType, value, vault, valueListID);
		}

		public static MFilesAPI.TypedValue ConvertTo(this long value, MFDataType targetType, Vault vault, int valueListID = -1)
		{
			return NumberToTypedValue(targetType, value, vault, valueListID);
		}

		public static MFilesAPI.TypedValue ConvertTo(this float value, MFDataType targetType, Vault vault, int valueListID = -1)
		{
			return NumberToTypedValue(targetType, value, vault, valueListID);
		}

		public static MFilesAPI.TypedValue ConvertTo(this double value, MFDataType targetType, Vault vault, int valueListID = -1)
		{
			return NumberToTypedValue(targetType, value, vault, valueListID);
		}

		public static MFilesAPI.TypedValue ConvertTo(this decimal value, MFDataType targetType, Vault vault, int valueListID = -1)
		{
			return NumberToTypedValue(targetType, value, vault, valueListID);
		}

		private static MFilesAPI.TypedValue NumberToTypedValue(MFDataType targetType, object value, Vault vault, int valueListID)
		{
			var tv = new MFilesAPI.TypedValue();
			// Starting from NULL means non-numeric input, unsupported targets and rejected lookups
			// all return a NULL of the requested type.
			tv.SetValueToNULL(targetType);

			if (value == null || !NumberHelpers.IsNumeric(value))
			{
				return tv;
			}

			switch (targetType)
			{
				case MFDataType.MFDatatypeInteger:
					TrySetValueAsInt(value, tv);
					break;
				case MFDataType.MFDatatypeInteger64:
					TrySetValueAsLong(value, tv);
					break;
				case MFDataType.MFDatatypeFloating:
					// Every numeric type, decimal included, is stored as a double without the
					// two-decimal rounding the string overload applies.
					tv.SetValue(targetType, Convert.ToDouble(value));
					break;
				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeMultiLineText:
					TrySetValueAsText(targetType, value, tv);
					break;
				case MFDataType.MFDatatypeLookup:

					// Only a boxed int with a non-negative valueListID becomes a lookup; a long
					// such as 5L fails the int test and leaves NULL.
					if (value is int && valueListID >= 0)
					{
						tv = TypedValue.TypedValueCreate.CreateLookupTypedValue(vault, Convert.ToInt32(value).ToString(), valueListID);
					}

					break;
				case MFDataType.MFDatatypeMultiSelectLookup:

					if (value is int && valueListID >= 0)
					{
						// The single ID is wrapped in a one-element list for the multi-select
						// builder.
						tv = TypedValue.TypedValueCreate.CreateMultiSelectLookupTypedValue(vault, new List<string>() { Convert.ToInt32(value).ToString() }, valueListID);
					}

					break;
				default:
					Log.Warning("Conversion from type {from} to type {to} is not possible.", value.GetType(), targetType);
					break;
			}

			return tv;
		}

		/// <summary>
		/// Values NumberHelpers.IsWholeNumber accepts are written with plain ToString; float,
		/// double and decimal use Culture.DecimalFormat; any other type leaves tv unchanged, which
		/// from NumberToTypedValue means NULL.
		/// </summary>
		private static void TrySetValueAsText(MFDataType targetType, object value, MFilesAPI.TypedValue tv)
		{
			if (NumberHelpers.IsWholeNumber(value))
			{
				tv.SetValue(targetType, value.ToString());
			}
			else if (value is float)
			{
				tv.SetValue(targetType, ((float)value).ToString(Culture.DecimalFormat));
			}
			else if (value is double)
			{
				tv.SetValue(targetType, ((double)value).ToString(Culture.DecimalFormat));
			}
			else if (value is decimal)
			{
				tv.SetValue(targetType, ((decimal)value).ToString(Culture.DecimalFormat));
			}
		}

		/// <summary>
		/// Rounds non-whole values to the nearest int; Convert.ToInt32 throws OverflowException for
		/// results outside the int range, e.g. 3000000000.0, and the catch turns that into NULL.
		/// The string overload also calls this with a parsed double.
		/// </summary>
		private static void TrySetValueAsInt(Object value, MFilesAPI.TypedValue tv)
		{
			var type = MFDataType.MFDatatypeInteger;

			try
			{
				if (value is int)
				{
					// An int is stored as already boxed, with no conversion.
					tv.SetValue(type, value);
				}
				else if (NumberHelpers.IsWholeNumber(value))
				{
					tv.SetValue(type, Convert.ToInt32(value));
				}
				else if (value is float)
				{
					tv.SetValue(type, Convert.ToInt32(Math.Round((float)value)));
				}
				else if (value is double)
				{
					tv.SetValue(type, Convert.ToInt32(Math.Round((double)value)));
				}
				else if (value is decimal)
				{
					tv.SetValue(type, Convert.ToInt32(Math.Round((decimal)value)));
				}
			}
			catch (Exception)
			{
				tv.SetValueToNULL(type);
			}
		}

		/// <summary>
		/// Mirrors TrySetValueAsInt for Int64 targets; a Convert.ToInt64 overflow is caught and
		/// resets tv to NULL.
		/// </summary>
		private static void TrySetValueAsLong(Object value, MFilesAPI.TypedValue tv)
		{
			var type = MFDataType.MFDatatypeInteger64;

			try
			{
				if (value is int)
				{
					tv.SetValue(type, value);
				}
				else if (NumberHelpers.IsWholeNumber(value))
				{
					tv.SetValue(type, Convert.ToInt64(value));
				}
				else if (value is float)
				{
					tv.SetValue(type, Convert.ToInt64(Math.Round((float)value)));
				}
				else if (value is double)
				{
					tv.SetValue(type, Convert.ToInt64(Math.Round((double)value)));
				}
				else if (value is decimal)
				{
					tv.SetValue(type, Convert.ToInt64(Math.Round((decimal)value)));
				}
			}
			catch (Exception)
			{
				tv.SetValueToNULL(type);
			}
		}
	}
}
