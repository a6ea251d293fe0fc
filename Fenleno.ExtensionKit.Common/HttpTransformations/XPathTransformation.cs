/*
 * Runs an XPath expression over an XML response and returns the inner markup of each matching
 * node. Text with several top-level elements is wrapped in a synthetic root before the expression
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.HttpTransformations
{
    public class XPathTransformation : IHttpResponseTransformation
    {
        public string XPathExpression { get; set; }

        public XPathTransformation(string xPath)
        {
            XPathExpression = xPath;
        }

        public IEnumerable<string> Transform(string response)
        {
            // A blank response or expression gives one empty string, not an empty sequence.
            if (string.IsNullOrWhiteSpace(response) || string.IsNullOrWhiteSpace(XPathExpression))
            {
                return [string.Empty];
            }

            var xmlDocument = LoadXmlAndAddRoot(response);
            var namespaceManager = xmlDocument.CreateNamespaceManagerForDocument();
            var root = xmlDocument.DocumentElement;
            var nodes = root?.SelectNodes(XPathExpression, namespaceManager);
            // InnerXml keeps child markup, so selecting a in <a><b>x</b></a> gives "<b>x</b>".
            return (nodes?.Cast<XmlNode>().Select(i => i?.InnerXml) ?? []);
        }

        private static XmlDocument LoadXmlAndAddRoot(string xml)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml);
                return xmlDoc;
            }
            catch (XmlException ex)
            {
                // Only a parse error whose message mentions both "multiple" and "root" is retried.
                // For example, "<a>1</a><b>2</b>" becomes "<root><a>1</a><b>2</b></root>", and the
                // expression is then evaluated relative to that root. Any other XML error is
                // rethrown.
                var msg = ex.Message.ToLower();
                if (!msg.Contains("multiple") || !msg.Contains("root"))
                {
                    throw;
                }
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml($"<root>{xml}</root>");
                return xmlDoc;
            }
        }
    }
}
