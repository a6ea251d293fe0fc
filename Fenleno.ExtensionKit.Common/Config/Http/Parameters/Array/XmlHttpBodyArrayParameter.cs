using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;

namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array
{
    /// <summary>
    /// The XML form of an array parameter, with an XPath expression that points to the first array
    /// element.
    /// </summary>
    [DataContract]
    public class XmlHttpBodyArrayParameter : HttpBodyArrayParameter<XmlHttpBodyVariable, XmlHttpBodySimpleParameter, XmlHttpBodyArrayParameter>
    {
        /// <summary>
        /// XPath expression that is to be used to extract first element of XML array.
        /// </summary>
        [DataMember(Order = 1, Name = "XPathExpression")]
        [JsonConfEditor(Label = "XPath expression", HelpText = "XPath expression to the first array element.")]
        public string XPathExpression { get; set; }

        /// <summary>
        /// Overridden because XML element placeholders must stay unquoted, while the base class
        /// always quotes them.
        /// </summary>
        public override string ArrayItemPlaceholder(HttpBodySimpleParameter parameter)
        {
            var xmlParameter = parameter as XmlHttpBodySimpleParameter;
            // Only XML simple parameters carry an XmlPart, so any other type is rejected.
            if (xmlParameter == null)
            {
                throw new ArgumentException("Invalid parameter type.", nameof(parameter));
            }
            //xml element values are not wrapped with quotation marks
            if (xmlParameter.XmlPart == XmlPart.Element)
            {
                return ArrayItemPlaceholderValue(xmlParameter);
            }
            //other values are wrapped with quotation marks
            return "\"" + ArrayItemPlaceholderValue(xmlParameter) + "\"";
        }
    }
}
