/*
 * Builds an XML HTTP body from a template and variables for an M-Files object by handing them to
 * the inherited ConstructBody, whose result becomes Text. The overrides give the base class
 * XmlDocument operations, with one twist: a matched element stands in for its own array, so the
 * element found by XPath is both the template and the anchor before which copies are inserted.
 * Values are read and written through InnerText for elements or Value for attributes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.VAF.Config.Http.Variables;

namespace Fenleno.ExtensionKit.VAF.Integrations.HttpIntegration.HttpBodies
{
    public class XmlBody : HttpBody<XmlHttpBodyVariable, XmlHttpBodySimpleParameter, XmlHttpBodyArrayParameter>
    {
        private readonly string _text;

        public string Text => _text;

        public XmlBody(
            ObjVerEx obj,
            string bodyTemplate,
            IEnumerable<XmlHttpBodyVariable> variables)
        {
            _text = ConstructBody(obj, bodyTemplate, variables);
        }

        #region Overrides of HttpBody

        protected override object LoadBodyToObject(string bodyStr)
        {
            if (string.IsNullOrWhiteSpace(bodyStr)) return null;

            var doc = new XmlDocument();
            // LoadXml throws XmlException on malformed markup; empty or whitespace input returns
            // null instead.
            doc.LoadXml(bodyStr);

            return doc;
        }

        /// <summary>
        /// OuterXml serialises the whole document without indentation; anything that is not an
        /// XmlDocument yields null.
        /// </summary>
        protected override string ObjectToString(object obj) => (obj as XmlDocument)?.OuterXml;

        protected override IEnumerable<object> GetVariableParents(XmlHttpBodyVariable variable, object obj)
        {
            if (variable != null &&
                variable.ArrayValue?.XPathExpression != null)
            {
                XmlDocument doc = null;
                XmlElement cursor = null;

                switch (obj)
                {
                    case XmlDocument d:
                        doc = d;
                        cursor = d.DocumentElement;
                        break;
                    case XmlElement e:
                        doc = e.OwnerDocument;
                        cursor = e;
                        break;
                }

                if (doc == null || cursor == null) return null;

                var nsmgr = XmlHelpers.CreateNamespaceManagerForDocument(doc);

                // The XPath runs relative to the cursor, either the document element or the given
                // element, so relative paths resolve from there; attribute and text matches are
                // dropped by the element filter below.
                var arrayNodes = cursor.SelectNodes(variable.ArrayValue.XPathExpression, nsmgr);

                return arrayNodes?.Cast<XmlNode>().Where(n => n is {NodeType: XmlNodeType.Element});
            }

            return null;
        }

        /// <summary>
        /// Every node counts as a non-empty array because the node itself is the template.
        /// </summary>
        protected override bool ArrayHasChildren(object array) => array is XmlNode;

        protected override object GetFirstArrayElement(object array) => array as XmlNode;

        protected override void RemoveTemplateFromArray(object array)
        {
            if (!(array is XmlNode node))
                return;

            var parent = node.ParentNode;

            parent?.RemoveChild(node);
        }

        protected override void AppendArray(object array, object element)
        {
            if (!(array is XmlNode node &&
                  element is XmlNode e))
                return;

            var parent = node.ParentNode;

            // Each copy goes directly before the template, keeping append order: template T with A
            // then B appended gives A, B, T. The template must still be attached; once
            // RemoveTemplateFromArray has run, ParentNode is null and nothing is inserted.
            parent?.InsertBefore(e, node);
        }

        /// <summary>
        /// An element holding only text still has a text child node, so it counts as an object.
        /// </summary>
        protected override bool IsObject(object obj) => obj is XmlNode n && n.HasChildNodes;

        protected override object Clone(object obj) => (obj as XmlNode)?.CloneNode(true);

        protected override IEnumerable<object> GetAllObjectProperties(object obj) =>
            (obj as XmlNode)?.ChildNodes.Cast<XmlNode>();

        protected override void SetPropValue(object property, object value)
        {
            switch (property)
            {
                case XmlAttribute a:
                    a.Value = value?.ToString();
                    break;
                case XmlNode n:
                    // Setting InnerText replaces all child nodes with a single text node; null
                    // leaves the element empty.
                    n.InnerText = value?.ToString() ?? string.Empty;
                    break;
            }
        }

        protected override object GetPropValue(object property)
        {
            switch (property)
            {
                case XmlAttribute a:
                    return a.Value;
                case XmlNode n:
                    return n.InnerText;
            }

            return null;
        }

        #endregion
    }
}
