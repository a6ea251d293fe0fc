/*
 * Renders a configured HTTP body parameter for an XML body, either as element content or as a
 * quoted attribute value. Both FormatStringValue and ToString read the object's value and convert
 * it through ValueToString, which picks a formatter by parameter type and never yields null.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.VAF.Config.Integrations;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple
{
	[DataContract, JsonConfEditor(NameMember = "Name")]
	public class XmlHttpBodySimpleParameter : HttpBodySimpleParameter
	{
		[IgnoreDataMember]
		public override string DecimalSeparator { get; set; }

		/// <summary>
		/// Defaults to Element; it is nullable, so ToString must reject an unset value before it
		/// can choose a form.
		/// </summary>
		[DataMember(Order = 100, Name = "XmlPart")]
		[JsonConfEditor(Label = "Xml part", HelpText = "Xml part that this variable represents.", IsRequired = false, DefaultValue = Http.Parameters.XmlPart.Element)]
		public XmlPart? XmlPart { get; set; } = Http.Parameters.XmlPart.Element;

		/// <inheritdoc/>
		public override object FormatStringValue(ObjVerEx obj)
		{
            var val = GetValue(obj);
            // A null value, or a formatter returning null, ends up as an empty string.
            var str = ValueToString(val) ?? "";

            return str;
        }

        /// <inheritdoc/>
        public override string ToString(ObjVerEx obj)
        {
			// Checked first, so a missing XmlPart fails even when the object has no value.
			if (XmlPart == null) throw new Exception("Xml part not set for parameter '" + Name + "'.");
			var val = GetValue(obj);
            var str = ValueToString(val) ?? "";

            // Element content is returned bare; attribute values are quoted; any other enum value
            // throws.
            switch (XmlPart)
            {
                case Http.Parameters.XmlPart.Element:
                    return str;
                case Http.Parameters.XmlPart.Attribute:
                    return Parameter<HttpParameterType>.Quote(str);
                default:
                    throw new ArgumentOutOfRangeException("XmlPart", string.Format("Unrecognized xml part '{0}' for parameter '{1}'.", XmlPart, Name));
			}
		}

		/// <summary>
		/// This method converts value received from the MFiles to a string value that could be used in XML
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private string ValueToString(object value)
		{
			// The null check runs before the type switch so no formatter sees a null value.
			if (value == null) return "";
			switch (ParameterType)
			{
				case HttpParameterType.Integer:
				case HttpParameterType.Decimal:
					return NumberParameterToString(value) ?? "";
				case HttpParameterType.Boolean:
					return BooleanParameterToString(value) ?? "";
				case HttpParameterType.Date:
					return DateParameterToString(value) ?? "";
				case HttpParameterType.Time:
					return TimeParameterToString(value) ?? "";
				case HttpParameterType.Timestamp:
					return TimestampParameterToString(value) ?? "";
				case HttpParameterType.Text:
					return TextParameterToString(value) ?? "";
				default:
					return value?.ToString() ?? "";
			}
		}
	}
}
