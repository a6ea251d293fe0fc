namespace Fenleno.VAF.Helpers.Extensions
{
	using MFilesAPI;
	using System;

	public static class TypedValueToNetType
	{
		public static string ToText(this TypedValue tv)
		{
			if (tv?.Value == null)
			{
				return null;
			}

			// Case order matters: values IsWholeNumber accepts print without the two-decimal
			// rounding of the float cases, and a DateTime whose DataType is none of Date, Time or
			// Timestamp falls through to GetValueAsUnlocalizedText.
			switch (tv.Value)
			{
				case string value when value != null:
					return value;
				case object value when NumberHelpers.IsWholeNumber(value):
					return value.ToString();
				case float value:
					// E.g. 3.14159 is rounded to 3.14 before formatting with
					// Culture.DecimalFormat.
					return Math.Round(value, 2).ToString(Culture.DecimalFormat);
				case double value:
					return Math.Round(value, 2).ToString(Culture.DecimalFormat);
				case decimal value:
					return Math.Round(value, 2).ToString(Culture.DecimalFormat);
				case DateTime value when tv.DataType == MFDataType.MFDatatypeDate:
					return value.ToString(Culture.DatePattern);
				case DateTime value when tv.DataType == MFDataType.MFDatatypeTime:
					return value.ToString(Culture.TimePattern);
				case DateTime value when tv.DataType == MFDataType.MFDatatypeTimestamp:
					return value.ToString(Culture.DateTimePattern);
				case Timestamp value:
					var converted = tv.GetValueAsTimestamp().ToDateTimeSecondPrecision();
					// A Timestamp that cannot be converted yields an empty string rather than
					// null.
					return converted != null ? ((DateTime)converted).ToString(Culture.DateTimePattern) : string.Empty;
				default:
					try
					{
						// A failing GetValueAsUnlocalizedText is reported as null, the same as a
						// missing value.
						return tv.GetValueAsUnlocalizedText() ?? string.Empty;
					}
					catch (Exception)
					{
						return null;
					}
			}
		}

		public static bool? ToBool(this TypedValue tv)
		{
			if (tv?.Value == null)
			{
				return null;
			}

			switch (tv.Value)
			{
				case bool value:
					return value;
				default:
					// Only "true" or "false" text parses, ignoring case; "1" or "yes" give null.
					return bool.TryParse(tv.Value.ToString(), out var boolValue) ? (bool?)boolValue : null;
			}
		}

		public static int? ToInt(this TypedValue tv)
		{
			if (tv?.Value == null)
			{
				return null;
			}

			switch (tv.Value)
			{
				case object value when NumberHelpers.IsNumeric(value):
					// Math.Round rounds midpoints to even, so 2.5 gives 2 and 3.5 gives 4.
					return (int)Math.Round(Convert.ToDouble(tv.Value));
				default:
					var converted = tv.ToDouble();
					return converted != null ? Convert.ToInt32(Math.Round((double)converted)) : (int?)null;
			}
		}

		public static long? ToLong(this TypedValue tv)
		{
			if (tv?.Value == null)
			{
				return null;
			}

			switch (tv.Value)
			{
				case object value when NumberHelpers.IsNumeric(value):
					return (long)Math.Round(Convert.ToDouble(tv.Value));
				default:
					var converted = tv.ToDouble();
					return converted != null ? Convert.ToInt64(Math.Round((double)converted)) : (long?)null;
			}
		}

		public static float? ToFloat(this TypedValue tv)
		{
			if (tv?.Value == null)
			{
				return null;
			}

			switch (tv.Value)
			{
				case object value when NumberHelpers.IsNumeric(value):
					return Convert.ToSingle(tv.Value);
				default:
					// Text is parsed in the current culture; text that does not parse gives null.
					return float.TryParse(tv.Value.ToString(), out var floatValue) ? (float?)floatValue : null;
			}
		}

		public static double? ToDouble(this TypedValue tv)
		{
			if (tv?.Value == null)
			{
				return null;
			}

			switch (tv.Value)
			{
				case object value when NumberHelpers.IsNumeric(value):
					return Convert.ToDouble(tv.Value);
				default:
					return double.TryParse(tv.Value.ToString(), out double doubleValue) ? (double?)doubleValue : null;
			}
		}

		public static decimal? ToDecimal(this TypedValue tv)
		{
			if (tv?.Value == null)
			{
				return null;
			}

			switch (tv.Value)
			{
				case object value when NumberHelpers.IsNumeric(value):
					return Convert.ToDecimal(tv.Value);
				default:
					return decimal.TryParse(tv.Value.ToString(), out var decimalValue) ? (decimal?)decimalValue : null;
			}
		}

		public static DateTime? ToDateTime(this TypedValue tv)
		{
			if (tv?.Value == null)
			{
				return null;
			}

			switch (tv.Value)
			{
				// A DateTime is returned as stored, while a Timestamp and parsed text both pass
				// through ToDateTimeSecondPrecision.
				case DateTime value:
					return value;
				case Timestamp value:
					return tv.GetValueAsTimestamp().ToDateTimeSecondPrecision();
				case object value when DateTime.TryParse(value.ToString(), out var dateTimeValue):
					return dateTimeValue.ToDateTimeSecondPrecision();
				default:
					return null;
			}
		}
	}
}
