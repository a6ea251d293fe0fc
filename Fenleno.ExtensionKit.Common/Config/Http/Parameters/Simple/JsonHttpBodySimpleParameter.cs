/*
 * Renders a simple parameter's value as a JSON literal for a request body. FormatStringValue reads
 * the value through the base GetValue and uses the base helpers to turn dates, times, timestamps
 * and text into strings. ToString then escapes and quotes those string types and formats booleans
 * and numbers through base helpers. A missing value becomes the JSON literal null. The decimal
 * separator defaults to a point and is left out of serialization.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple
{
    /// <summary>
    /// Class for escaping simple parameter values in json request body.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class JsonHttpBodySimpleParameter : HttpBodySimpleParameter
    {
        /// <summary>
        /// The point default matches JSON number syntax, which allows no other decimal separator.
        /// </summary>
        private string _decimalSeparator = ".";

        [IgnoreDataMember]
        public override string DecimalSeparator
        {
            get { return _decimalSeparator; }
            set { _decimalSeparator = value; }
        }

        /// <summary>
        /// Convert parameter value to string that represents HTTP body parameter value to use in request body.
        /// Text, date and time values are escaped and wrapped in \" prefix and suffix.
        /// </summary>
        /// <returns>HTTP body parameter</returns>
        public override string ToString(ObjVerEx obj)
        {
            var value = FormatStringValue(obj);
            // A missing value is written unquoted as null, so the JSON property is present with a
            // null value.
            if (value == null)
            {
                return "null";
            }

            switch (ParameterType)
            {

                case HttpParameterType.Text:
                case HttpParameterType.Date:
                case HttpParameterType.Time:
                case HttpParameterType.Timestamp:
                    return Quote(Escape(value.ToString()));
                case HttpParameterType.Boolean:
                    return BooleanParameterToString(value);
                case HttpParameterType.Integer:
                case HttpParameterType.Decimal:
                    return NumberParameterToString(value);
                default:
                    // Any other parameter type is written with the value's own ToString, unquoted
                    // and unescaped.
                    return value.ToString();
            }
        }

        /// <summary>
        /// The backslash is replaced first, so the backslashes added for the other characters are
        /// not doubled again. For example, a tab becomes \t rather than \\t, and a"b becomes a\"b.
        /// </summary>
        private static string Escape(string input)
        {
            input = input
                .Replace("\\", "\\\\")
                .Replace("\b", "\\b")
                .Replace("\f", "\\f")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n")
                .Replace("\t", "\\t")
                .Replace("\"", "\\\"");
            return input;
        }

        /// <summary>
        /// Only the date, time, timestamp and text types are converted to strings here. Other types
        /// return the raw object so that ToString can format it as a boolean or a number.
        /// </summary>
        public override object FormatStringValue(ObjVerEx obj)
        {
            object value = GetValue(obj);
            if (value == null)
            {
                return null;
            }

            switch (ParameterType)
            {
                case HttpParameterType.Date:
                    return DateParameterToString(value);
                case HttpParameterType.Time:
                    return TimeParameterToString(value);
                case HttpParameterType.Timestamp:
                    return TimestampParameterToString(value);
                case HttpParameterType.Text:
                    return TextParameterToString(value);
                default:
                    return value;
            }
        }
    }
}
