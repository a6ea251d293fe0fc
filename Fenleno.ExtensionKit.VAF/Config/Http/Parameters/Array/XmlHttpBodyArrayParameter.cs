/*
 * Configures an array in an XML HTTP body by adding an XPath expression to the first array
 * element. It overrides placeholder creation so an attribute parameter gets a bare token and every
 * other XML part gets the quoted one.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.VAF.Config.Http.Variables;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array
{
    /// <summary>
    /// XML type HTTP body array parameter.
    /// </summary>
    [DataContract]
    public class XmlHttpBodyArrayParameter : HttpBodyArrayParameter<XmlHttpBodyVariable, XmlHttpBodySimpleParameter, XmlHttpBodyArrayParameter>
    {
        private string xPathExpressionValue;

        /// <summary>
        /// Returns or sets the value of the xPathExpression parameter.
        /// </summary>
        [DataMember(Order = 1, Name = "XPathExpression")]
        [JsonConfEditor(Label = "XPath expression", HelpText = "XPath expression to the first array element.")]
        public string XPathExpression { get => xPathExpressionValue; set => xPathExpressionValue = value; }

        /// <summary>
        /// Accepts only an XmlHttpBodySimpleParameter, since the choice of format needs its
        /// XmlPart.
        /// </summary>
        public override string ArrayItemPlaceholder(HttpBodySimpleParameter parameter)
        {
            if (parameter is XmlHttpBodySimpleParameter xmlBodyParameter)
            {
                XmlPart? xmlPart = xmlBodyParameter?.XmlPart;

                // The attribute check picks the format: for a parameter named Id this branch
                // returns __{Id}__ without quotes.
                if (xmlPart == XmlPart.Attribute)
                {
                    return ArrayItemPlaceholderValue(xmlBodyParameter);
                }
                else
                { 
                    // Any other XmlPart value gets the quoted form "__{Id}__".
                    return $"\"{ArrayItemPlaceholderValue(xmlBodyParameter)}\"";
                }
            }

            // Reached by a null parameter or any non-XML simple parameter.
            throw new ArgumentException("Invalid parameter type.", nameof(parameter));
        }
    }
}
