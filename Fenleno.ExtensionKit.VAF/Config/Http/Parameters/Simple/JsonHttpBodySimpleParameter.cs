/*
 * Renders a configured HTTP body parameter as a JSON literal: FormatStringValue turns the object's
 * value into a string for date, time, timestamp and text types, and ToString wraps that result as
 * JSON.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using MFiles.VAF.Common;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.VAF.Config.Integrations;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple
{
    [DataContract, JsonConfEditor(NameMember = "Name")]
    public class JsonHttpBodySimpleParameter : HttpBodySimpleParameter
    {
        /// <summary>
        /// Excluded from serialization, so no decimal separator is configured for JSON parameters.
        /// </summary>
        [ IgnoreDataMember ]
        public override string DecimalSeparator { get; set; }


        public override string ToString(ObjVerEx obj)
        {
            var val = FormatStringValue(obj);

            // A missing value becomes the bare JSON token null, not an empty quoted string.
            if (val == null)
            {
                return "null";
            }

            switch (ParameterType)
            {
                // String-like types are quoted; booleans and numbers go through their helpers
                // unquoted, and any other type is written with ToString as it is.
                case HttpParameterType.Text:
				case HttpParameterType.Date:
				case HttpParameterType.Time:
				case HttpParameterType.Timestamp:
                    return Parameter<HttpParameterType>.Quote(val.ToString());
				case HttpParameterType.Boolean:
                    return BooleanParameterToString(val);
                case HttpParameterType.Integer:
                case HttpParameterType.Decimal:
                    return NumberParameterToString(val);
                default:
                    return val.ToString();
            }
        }

        public override object FormatStringValue(ObjVerEx obj)
        {
            var val = GetValue(obj);
			if (val == null) return null;
			switch (ParameterType)
			{
				case HttpParameterType.Date:
					return DateParameterToString(val);
				case HttpParameterType.Time:
					return TimeParameterToString(val);
				case HttpParameterType.Timestamp:
					return TimestampParameterToString(val);
				case HttpParameterType.Text:
					return TextParameterToString(val);
				default:
					return val;
			}
		}


    }
}
