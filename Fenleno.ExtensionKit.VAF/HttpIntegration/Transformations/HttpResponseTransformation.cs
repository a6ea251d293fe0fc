/*
 * Three interchangeable ways to reduce an HTTP response body to one string: return it unchanged,
 * query it with JSONPath, or query it with XPath. The query variants take every match as text and
 * join the matches with ListSeparator, a comma by default.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Fenleno.ExtensionKit.VAF.HttpIntegration.Transformations
{
    public class JsonPathTransformation : IHttpResponseTransformation
    {
        public string JsonPathExpression { get; set; }
        public string ListSeparator { get; set; } = ",";

        public JsonPathTransformation(string jsonPath)
        {
            JsonPathExpression = jsonPath;
        }

        public string Transform(string jsonResponse)
        {
            // JObject.Parse accepts only a JSON object at the root, so a response whose root is an
            // array throws here.
            var json = JObject.Parse(jsonResponse);

            var res = json.SelectTokens(JsonPathExpression);
            // String tokens yield their bare value, so matches "a" and "b" become "a,b"; no match
            // gives an empty string.
            var resList = res?.Select(t => t.ToString()) ?? new string[0];

            return String.Join(ListSeparator, resList);
        }
    }
    public class PassThroughTransformation : IHttpResponseTransformation
    {
        public string Transform(string response)
        {
            return response;
        }
    }
    public class XPathTransformation : IHttpResponseTransformation
    {
        public string XPathExpression { get; set; }
        public string ListSeparator { get; set; } = ",";

        public XPathTransformation(string xPath)
        {
            XPathExpression = xPath;
        }
        public string Transform(string xmlResponse)
        {
            var doc = new System.Xml.XmlDocument();
            // With no resolver, external DTDs and entities referenced by the response are not
            // fetched during loading.
            doc.XmlResolver = null;
            doc.LoadXml(xmlResponse);

            // The expression is evaluated against the root element, and each matched node
            // contributes its InnerText.
            XmlNodeList res = doc.DocumentElement.SelectNodes(XPathExpression);
            IEnumerable<string> resList;
            if (res != null)
                resList = (res?.Cast<XmlNode>().Select(i => i.InnerText));
            else
                resList = null;


            return String.Join(ListSeparator, resList);
        }
    }
}
