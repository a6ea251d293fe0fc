/*
 * Fills an XML body template for an M-Files object and stores it in Text. ConstructBody runs
 * through the overrides: it parses the template into an XmlDocument, finds repeating elements by
 * XPath, copies them as row templates, writes values into child nodes or attributes, and writes
 * the document back as OuterXml. Here one matched element is itself the "array": it is both the
 * template and the point where copies are inserted. RemoveEmptyElements uses LINQ to XML, while
 * the other hooks use XmlDocument.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpBodies
{
    public class XmlBody : HttpBody<XmlHttpBodyVariable, XmlHttpBodySimpleParameter, XmlHttpBodyArrayParameter>
    {
        private readonly string _text;

        public string Text => _text;

        public XmlBody(ObjVerEx obj, string bodyTemplate, IEnumerable<XmlHttpBodyVariable> variables, bool removeEmptyElements)
        {
            _text = ConstructBody(obj, bodyTemplate, variables, removeEmptyElements);
        }
        protected override object LoadBodyToObject(string bodyStr)
        {
            if (string.IsNullOrWhiteSpace(bodyStr)) return null;
            var xd = new XmlDocument();
            // Malformed XML makes LoadXml throw an XmlException; blank text gives null instead.
            xd.LoadXml(bodyStr);
            return xd;
        }

        protected override string ObjectToString(object obj)
        {
            var xd = obj as XmlDocument;
            return xd?.OuterXml;
        }

        protected override IEnumerable<object> GetVariableParents(XmlHttpBodyVariable variable, object obj)
        {
            var xpath = variable?.ArrayValue?.XPathExpression;
            if (xpath == null)
            {
                return null;
            }
            XmlDocument doc = null;
            XmlElement parentElement = null;
            var xd = obj as XmlDocument;
            if (xd != null)
            {
                doc = xd;
                // For a whole document the XPath is evaluated from its root element; for an
                // element it is evaluated relative to that element.
                parentElement = xd.DocumentElement;
            }
            else
            {
                var element = obj as XmlElement;
                if (element != null)
                {
                    doc = element.OwnerDocument;
                    parentElement = element;
                }
            }
            if (doc == null || parentElement == null)
            {
                return null;
            }
            // The namespace manager built from the owning document lets prefixed XPath expressions
            // resolve.
            var nsmgr = doc.CreateNamespaceManagerForDocument();
            var nodeList = parentElement.SelectNodes(xpath, nsmgr);
            if (nodeList == null)
            {
                return null;
            }
            // Only element nodes are kept, so matched attributes or text nodes add no rows.
            return nodeList.Cast<XmlNode>().Where(n => n != null && n.NodeType == XmlNodeType.Element);
        }

        protected override bool ArrayHasChildren(object array)
        {
            // Any node counts as having children, since the matched element is the template
            // itself.
            return array is XmlNode;
        }

        protected override object GetFirstArrayElement(object array)
        {
            // The matched element is returned as its own template.
            return array as XmlNode;
        }

        protected override void RemoveTemplateFromArray(object array)
        {
            var xNode = array as XmlNode;
            if (xNode == null)
            {
                return;
            }
            var parent = xNode.ParentNode;
            // Detaching the template from its parent removes it from the output; a node without a
            // parent is left alone.
            if (parent?.RemoveChild(xNode) == null) return;
        }

        protected override void AppendArray(object array, object element)
        {
            var xNode = array as XmlNode;
            var elementNode = element as XmlNode;
            if (xNode == null || elementNode == null) return;
            var parent = xNode.ParentNode;
            if (parent == null)
            {
                return;
            }
            // Each copy goes just before the template, so appending A and then B while template T
            // is in place gives A, B, T, and removing T leaves A, B.
            parent.InsertBefore(elementNode, xNode);
        }

        protected override bool IsObject(object obj)
        {
            var xNode = obj as XmlNode;
            // Any node with children counts as an object, including an element whose only child is
            // text.
            return xNode != null && xNode.HasChildNodes;
        }

        protected override object Clone(object obj)
        {
            var node = obj as XmlNode;
            // A deep clone copies attributes and descendants, so each row can be filled on its
            // own.
            return node?.CloneNode(true);
        }

        protected override IEnumerable<object> GetAllObjectProperties(object obj)
        {
            var node = obj as XmlNode;
            if (node == null) return null;
            // Only child nodes are returned, not attributes.
            return node.ChildNodes.Cast<XmlNode>();
        }

        protected override void SetPropValue(object property, object value)
        {
            var attr = property as XmlAttribute;
            if (attr != null)
            {
                attr.Value = value?.ToString();
            }
            else
            {
                var node = property as XmlNode;
                if (node != null)
                {
                    // Setting InnerText replaces all existing children with one text node; null
                    // becomes an empty string.
                    node.InnerText = value?.ToString() ?? string.Empty;
                }
            }
        }

        protected override object GetPropValue(object property)
        {
            var attr = property as XmlAttribute;
            if (attr != null) return attr.Value;
            var node = property as XmlNode;
            return node?.InnerText;
        }

        protected override string RemoveEmptyElements(string bodyStr)
        {
            var temp = XDocument.Parse(bodyStr);
            // The root element has no parent and is always kept. Any other element goes if its
            // text, which covers all descendant text, is blank, and either it has no attributes or
            // its first attribute is blank. Thus <a/> and <a x=""/> go, and <a x="1"/> stays. A
            // parent whose children hold no text goes with them.
            var emptyNodes = temp.Descendants().Where(e => e.Parent != null && ((!e.HasAttributes && (e.IsEmpty || string.IsNullOrWhiteSpace(e.Value))) || (e.HasAttributes && (e.IsEmpty || string.IsNullOrWhiteSpace(e.Value)) && string.IsNullOrWhiteSpace(e.Attributes()?.FirstOrDefault()?.Value))));
            emptyNodes.Remove();
            // XDocument.ToString leaves out any XML declaration the template had.
            return temp.ToString();
        }
    }
}
