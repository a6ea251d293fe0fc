/*
 * Builds an XML request body from a template and variables by giving the base HttpBody XmlDocument
 * operations, and stores ConstructBody's result in Text with no further processing. An array here
 * is not a container. Each element matched by the variable's XPath is its own template: copies are
 * inserted before it as siblings, and RemoveTemplateFromArray detaches the template itself.
 * Properties are child nodes or attributes, whose text is read and replaced. Empty-element removal
 * uses LINQ to XML on the serialized text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.HttpBodies
{
    public class XmlBody : HttpBody<XmlHttpBodyVariable, XmlHttpBodySimpleParameter, XmlHttpBodyArrayParameter>
    {
        public string Text { get; }

        public XmlBody(
            string bodyTemplate,
            IEnumerable<XmlHttpBodyVariable> variables,
            bool removeEmptyElements,
                    Vault vault, MFiles.VAF.Common.ObjVerEx obj = null)
        {
            Text = ConstructBody(bodyTemplate, variables, removeEmptyElements, vault, obj);
        }

        protected override object LoadBodyToObject(string bodyStr)
        {
            if(string.IsNullOrWhiteSpace(bodyStr))
                return null;
            var doc = new XmlDocument();
            // LoadXml throws XmlException on malformed text. PreserveWhitespace stays false, so
            // the template's formatting whitespace is not kept in OuterXml.
            doc.LoadXml(bodyStr);
            return doc;
        }

        protected override string ObjectToString(object obj)
        {

            var doc = obj as XmlDocument;
            if(doc == null)
                return null;
            return doc.OuterXml;
        }

        protected override IEnumerable<object> GetVariableParents(XmlHttpBodyVariable variable, object obj)
        {
            if(variable?.ArrayValue?.XPathExpression == null)
                return Enumerable.Empty<object>();
            XmlDocument doc = null;
            XmlElement root = null;

            // A document is searched from its root element. An element is searched from itself, so
            // a relative XPath such as "item" resolves against that element.
            if (obj is XmlDocument docObj)
            {
                doc = docObj;
                root = docObj.DocumentElement;
            }
            else if (obj is XmlElement elemObj)
            {
                doc = elemObj.OwnerDocument;
                root = elemObj;
            }

            if(doc == null || root == null)
                return Enumerable.Empty<object>();

            var namespaceManager = XmlHelpers.CreateNamespaceManagerForDocument(doc);
            // Prefixes in XPathExpression resolve only through the namespace manager passed here.
            var xmlNodes = root.SelectNodes(variable.ArrayValue.XPathExpression, namespaceManager);
            if(xmlNodes ==  null)
                return null;
            // Attribute and text matches are dropped; only elements become array templates.
            return xmlNodes.Cast<XmlNode>().Where(n => n?.NodeType == XmlNodeType.Element);
        }

        protected override bool ArrayHasChildren(object array)
        {
            // The matched node is itself the template, so any XmlNode counts as having children,
            // even an empty element.
            return array is XmlNode;
        }

        protected override object GetFirstArrayElement(object array)
        {
            return array as XmlNode;
        }

        protected override void RemoveTemplateFromArray(object array)
        {
            if (!(array is XmlNode node))
                return;
            // A node that has no parent is left where it is.
            node.ParentNode?.RemoveChild(node);
        }

        protected override void AppendArray(object array, object element)
        {
            var template = array as XmlNode;
            var newNode = element as XmlNode;
            if (template == null || newNode == null)
                return;
            // Each copy goes in before the template, which keeps their order. For template T,
            // appending A and then B gives A, B, T.
            template.ParentNode?.InsertBefore(newNode, template);
        }

        protected override bool IsObject(object obj)
        {
            if (!(obj is XmlNode node))
                return false;
            // Text counts as a child node, so <a>v</a> is an object but <a/> is not.
            return node.HasChildNodes;
        }

        protected override object Clone(object obj)
        {
            return (obj as XmlNode)?.CloneNode(true);
        }

        protected override IEnumerable<object> GetAllObjectProperties(object obj)
        {
            var node = obj as XmlNode;
            if (!(obj is XmlNode))
                return null;
            // Only child nodes are returned, including text nodes; attributes of the node are not
            // included.
            return node.ChildNodes.Cast<XmlNode>();
        }

        protected override void SetPropValue(object property, object value)
        {
            switch(property)
            {
                case XmlAttribute attr:
                    attr.Value = value?.ToString();
                    break;
                case XmlNode node:
                    // Setting InnerText replaces all of the node's children with one text node, so
                    // any nested elements are lost. A null value is written as an empty string.
                    node.InnerText = value?.ToString() ?? string.Empty;
                    break;
            }
        }

        protected override object GetPropValue(object prop)
        {
            switch (prop)
            {
                case XmlAttribute attr:
                    return attr.Value;
                case XmlNode node:
                    return node.InnerText;
                default:
                    return null;
            }
        }

        protected override string RemoveEmptyElements(string bodyStr)
        {
            var doc = XDocument.Parse(bodyStr);
            // Every element except the root is removed when it has no attributes and only
            // whitespace content, or when its content is empty and its first attribute's value is
            // blank. Only the first attribute is checked. Value includes descendant text, so a
            // parent with filled children is kept. For example, <a id=""/> is removed and <a
            // id="1"/> is kept.
            doc.Descendants()
                .Where(e => e.Parent != null && (!(e.HasAttributes || !e.IsEmpty && !string.IsNullOrWhiteSpace(e.Value)) ||
                    (e.HasAttributes && (e.IsEmpty || string.IsNullOrWhiteSpace(e.Value)) && 
                    string.IsNullOrWhiteSpace(e.Attributes()?.FirstOrDefault()?.Value))))
                .Remove();

            // XDocument.ToString omits the XML declaration.
            return doc.ToString();
        }
    }
}
