using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Transformations
{
    public class XPathTransformation : IHttpResponseTransformation
    {
        private string _xPathExpression;

        // Store the XPath expression.
        public string XPathExpression
        {
            get { return _xPathExpression; }
            set { _xPathExpression = value; }
        }
        public XPathTransformation(string xPath)
        {
            this.XPathExpression = xPath;
        }
        public IEnumerable<string> Transform(string xmlResponse)
        {
            // Blank input or a blank expression gives one empty string, not an empty sequence.
            if (string.IsNullOrWhiteSpace(xmlResponse) || string.IsNullOrWhiteSpace(XPathExpression))
            {
                return new[] { string.Empty };
            }

            XmlDocument doc = LoadXmlAndAddRoot(xmlResponse);

            // Create an XmlNamespaceManager for resolving namespaces.
            XmlNamespaceManager nsManager = XmlHelpers.CreateNamespaceManagerForDocument(doc);
            XmlElement root = doc.DocumentElement;

            // Select the list of nodes matching the XPath expression.
            // Transform the collection into a list of strings.

            IEnumerable<string> tokens = root?.SelectNodes(XPathExpression, nsManager)?
                .Cast<XmlNode>().Select(i => i?.InnerText);

            // A missing root or a null selection becomes an empty list so callers never get null.
            if (tokens == null)
            {
                tokens = new List<string>();
            }

            return tokens;
        }

        private static XmlDocument LoadXmlAndAddRoot(string xml)
        {
            try
            {
                XmlDocument d = new XmlDocument();
                d.LoadXml(xml);
                return d;
            }
            catch (XmlException e)
            {
                // expression does not have a top level node e.g in case of SOAP response
                // some responses does not returns proper XML with root node hence adding one
                // Error : There are multiple root elements.
                // Error : Root element is missing.
                string error = e.Message.ToLower();
                // Only missing-root or multiple-root errors are retried with a wrapper element;
                // any other parse error is rethrown.
                if (!(error.Contains("multiple") || error.Contains("root")))
                {
                    throw;
                }

                XmlDocument childDoc = new XmlDocument();
                // Wrapping adds an extra top level, so absolute XPath expressions must start at
                // root in this case.
                childDoc.LoadXml("<root>" + xml + "</root>");
                return childDoc;
            }
        }
    }
}
