/*
 * Renders a simple parameter's value as text for an XML request body, either as element content or
 * as an attribute value, depending on XmlPart, which defaults to Element. ValueToString converts
 * the value with the base helpers according to ParameterType and turns every null into an empty
 * string. ToString then XML-escapes that text and passes attribute values through Quote.
 * FormatStringValue returns the same text without escaping, so a missing value gives an empty
 * string here, where the JSON parameter gives null.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple
{
    /// <summary>
    /// Class for escaping simple parameter values in xml request body.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class XmlHttpBodySimpleParameter : HttpBodySimpleParameter
    {
        /// <summary>
        /// The Element default means that a new parameter renders as element content unless it is
        /// configured otherwise. The type is nullable, so the editor can leave it unset, and
        /// ToString rejects that case.
        /// </summary>
        private XmlPart? xmlPart = Parameters.XmlPart.Element;

        /// <summary>
        /// This has no initial value, so it is null until set, unlike the point default of the JSON
        /// parameter.
        /// </summary>
        [IgnoreDataMember]
        public override string DecimalSeparator { get; set; }

        /// <summary>
        /// Whether this variable represents value of xml element or xml attribute.
        /// </summary>
        [DataMember(Order = 100, Name = "XmlPart")]
        [JsonConfEditor(Label = "Xml part", HelpText = "Xml part that this variable represents.", IsRequired = false, DefaultValue = Parameters.XmlPart.Element)]
        public XmlPart? XmlPart
        {
            get { return xmlPart; }
            set { xmlPart = value; }
        }

        public override object FormatStringValue(ObjVerEx obj)
        {
            var value = GetValue(obj);
            string output = ValueToString(value);
            // Returns the text before escaping; an empty string stands for a missing value.
            return output ?? "";
        }

        public override string ToString(ObjVerEx obj)
        {
            // The check comes before the value is read, so a missing XmlPart fails even when the
            // value itself is empty.
            if (XmlPart == null)
            {
                throw new Exception("Xml part not set for parameter '" + Name + "'.");
            }

            var value = GetValue(obj);

            string xmlValue = ValueToString(value);
            if (xmlValue == null)
            {
                xmlValue = "";
            }

            // Escaping applies to both element and attribute values, so a value of a<b gives
            // a&lt;b.
            var output = Escape(xmlValue);

            // For example, the value Tom & Jerry becomes Tom &amp; Jerry. As an element it is
            // returned as it is; as an attribute it is passed through Quote.
            switch (XmlPart)
            {
                case Parameters.XmlPart.Element:
                    return output;
                case Parameters.XmlPart.Attribute:
                    return Quote(output);
                // Any enum value other than Element or Attribute reaches this branch and throws
                // ArgumentOutOfRangeException naming the parameter.
                case null:
                default:
                    throw new ArgumentOutOfRangeException("XmlPart",
                        $"Unrecognized xml part '{this.XmlPart}' for parameter '{Name}'.");
            }
        }

        /// <summary>
        /// Escape input
        ///   &   &amp;
        ///  '   &apos;
        ///  "    &quot;
        ///  <    &lt;
        ///  >    &gt;
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string Escape(string input)
        {
            // The ampersand must go first; otherwise the ampersands in entities added later would
            // be escaped again, giving &amp;lt;.
            input = input.Replace("&", "&amp;")
                .Replace("'", "&apos;")
                .Replace("\"", "&quot;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
            return input;
        }

        /// <summary>
        /// Chooses a base formatting helper by ParameterType and replaces every null result with an
        /// empty string, so every path returns non-null text.
        /// </summary>
        private string ValueToString(object value)
        {
            // A missing value gives empty text, so ToString writes nothing for it rather than
            // failing.
            if (value == null)
            {
                return "";
            }

            switch (ParameterType)
            {
                // Integer and Decimal share the number helper.
                case HttpParameterType.Integer:
                case HttpParameterType.Decimal:
                    string numberText = NumberParameterToString(value);

                    if (numberText == null)
                    {
                        numberText = "";
                    }
                    return numberText;

                case HttpParameterType.Boolean:
                    string booleanText = BooleanParameterToString(value);
                    if (booleanText == null)
                    {
                        booleanText = "";
                    }
                    return booleanText;
                case HttpParameterType.Date:
                    string dateText = DateParameterToString(value);
                    if (dateText == null)
                    {
                        dateText = "";
                    }
                    return dateText;

                case HttpParameterType.Time:
                    string timeText = TimeParameterToString(value);
                    if (timeText == null)
                    {
                        timeText = "";
                    }
                    return timeText;

                case HttpParameterType.Timestamp:
                    string timestampText = TimestampParameterToString(value);
                    if (timestampText == null)
                    {
                        timestampText = "";
                    }
                    return timestampText;

                case HttpParameterType.Text:
                    string text = TextParameterToString(value);
                    if (text == null)
                    {
                        text = "";
                    }
                    return text;

                default:
                    // Other types fall back to the object's own ToString; a null result from that
                    // override is also replaced with an empty string.
                    string o = value.ToString();
                    if (o == null)
                    {
                        o = "";
                    }

                    return o;
            }
        }
    }
}
