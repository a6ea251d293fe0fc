// Stand-in for Aspose.Html's DOM (HTMLDocument, Node, Element, HTMLElement, the table elements,
// HTMLCollection): a thin wrapper over an HtmlAgilityPack tree that does the parsing and serialising.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using HtmlAgilityPack;
using Aspose.Html.Collections;
using Aspose.Html.Dom;

namespace Aspose.Html
{
    public partial class HTMLDocument : Document
    {
        /// <summary>An empty document: html, head and body.</summary>
        public HTMLDocument() : this("<html><head></head><body></body></html>", ".") { }
        public HTMLDocument(string content, string baseUri) : base(Parse(content), baseUri) { }
        public HTMLDocument(Stream content, string baseUri) : base(Parse(new StreamReader(content).ReadToEnd()), baseUri) { }
        /// <summary>
        /// Only a local file path is read, and its folder becomes BaseURI; Aspose.Html's url
        /// constructor also loads http and https addresses.
        /// </summary>
        public HTMLDocument(string url) : base(Parse(File.ReadAllText(url)), Path.GetDirectoryName(Path.GetFullPath(url))) { }

        private static HtmlAgilityPack.HtmlDocument Parse(string content)
        {
            var d = new HtmlAgilityPack.HtmlDocument { OptionOutputOriginalCase = false };
            d.LoadHtml(content ?? string.Empty);
            // Make sure html/head/body exist, as a browser DOM would.
            var html = d.DocumentNode.SelectSingleNode("//html");
            if (html == null)
            {
                html = d.CreateElement("html");
                foreach (var c in d.DocumentNode.ChildNodes.ToList()) { c.Remove(); html.AppendChild(c); }
                d.DocumentNode.AppendChild(html);
            }
            var head = html.SelectSingleNode("./head");
            var body = html.SelectSingleNode("./body");
            if (body == null)
            {
                body = d.CreateElement("body");
                foreach (var c in html.ChildNodes.Where(n => n.Name != "head").ToList()) { c.Remove(); body.AppendChild(c); }
                html.AppendChild(body);
            }
            if (head == null) { head = d.CreateElement("head"); html.PrependChild(head); }
            return d;
        }

        public HTMLElement Body => (HTMLElement)Wrap(Native.DocumentNode.SelectSingleNode("//body"));
        public HTMLElement Head => (HTMLElement)Wrap(Native.DocumentNode.SelectSingleNode("//head"));
        public string Title
        {
            get => Native.DocumentNode.SelectSingleNode("//title")?.InnerText ?? string.Empty;
            set { var t = Native.DocumentNode.SelectSingleNode("//title") ?? Head.N.AppendChild(Native.CreateElement("title")); t.InnerHtml = System.Net.WebUtility.HtmlEncode(value ?? ""); }
        }
        public void Save(string path) => File.WriteAllText(path, Native.DocumentNode.OuterHtml);
        public void Save(Stream stream) { var w = new StreamWriter(stream); w.Write(Native.DocumentNode.OuterHtml); w.Flush(); }
    }

    public partial class License
    {
        /// <summary>Licence stand-in: no licence can be set here; always refuses.</summary>
        public void SetLicense(string licenseName) => throw new InvalidOperationException("No Aspose.Html licence is available in this build; the licence was not set.");
        public void SetLicense(Stream stream) => throw new InvalidOperationException("No Aspose.Html licence is available in this build; the licence was not set.");
    }
}

namespace Aspose.Html.Dom
{
    public partial class Document : Node, IDisposable
    {
        internal readonly HtmlAgilityPack.HtmlDocument Native;
        private readonly ConditionalWeakTable<HtmlNode, Node> _wrappers = new ConditionalWeakTable<HtmlNode, Node>();
        internal Document(HtmlAgilityPack.HtmlDocument native, string baseUri) : base(null, native.DocumentNode) { Native = native; BaseURI = baseUri; OwnerDocumentInternal = this; }
        public string BaseURI { get; }
        public Element DocumentElement => (Element)Wrap(Native.DocumentNode.SelectSingleNode("//html"));

        internal Node Wrap(HtmlNode n)
        {
            if (n == null) return null;
            if (n == Native.DocumentNode) return this;
            return _wrappers.GetValue(n, x => Create(x));
        }
        private Node Create(HtmlNode n)
        {
            if (n.NodeType == HtmlNodeType.Text) return new Text(this, n);
            if (n.NodeType == HtmlNodeType.Comment) return new Comment(this, n);
            switch (n.Name.ToLowerInvariant())
            {
                case "table": return new HTMLTableElement(this, n);
                case "thead": case "tbody": case "tfoot": return new HTMLTableSectionElement(this, n);
                case "tr": return new HTMLTableRowElement(this, n);
                case "td": case "th": return new HTMLTableCellElement(this, n);
                case "style": return new HTMLStyleElement(this, n);
                case "head": return new HTMLHeadElement(this, n);
                case "body": return new HTMLBodyElement(this, n);
                case "div": return new HTMLDivElement(this, n);
                case "p": return new HTMLParagraphElement(this, n);
                case "span": return new HTMLSpanElement(this, n);
                default: return new HTMLElement(this, n);
            }
        }

        public Element CreateElement(string localName) => (Element)Wrap(Native.CreateElement(localName.ToLowerInvariant()));
        public Text CreateTextNode(string data) => (Text)Wrap(Native.CreateTextNode(System.Net.WebUtility.HtmlEncode(data ?? "")));
        public HTMLCollection GetElementsByTagName(string tagname)
            => new HTMLCollection(() => Native.DocumentNode.Descendants().Where(d => d.NodeType == HtmlNodeType.Element && (tagname == "*" || string.Equals(d.Name, tagname, StringComparison.OrdinalIgnoreCase))).Select(d => (Element)Wrap(d)));
        public Element GetElementById(string elementId) => (Element)Wrap(Native.GetElementbyId(elementId));
        /// <summary>
        /// The selector is compared only as a tag name or "*", so "div.note" or "#main" finds
        /// nothing; Aspose.Html's QuerySelector takes a full CSS selector.
        /// </summary>
        public Element QuerySelector(string selector) => GetElementsByTagName(selector).FirstOrDefault();
        public string DocumentHtml => Native.DocumentNode.OuterHtml;
        public void Dispose() { }
    }

    public abstract partial class Node
    {
        internal readonly HtmlNode N;
        internal Document OwnerDocumentInternal;
        internal Node(Document owner, HtmlNode node) { OwnerDocumentInternal = owner; N = node; }
        public Document OwnerDocument => OwnerDocumentInternal;
        public string NodeName => N.NodeType == HtmlNodeType.Text ? "#text" : N.NodeType == HtmlNodeType.Document ? "#document" : N.Name.ToUpperInvariant();
        public Node ParentNode => OwnerDocumentInternal.Wrap(N.ParentNode);
        public Element ParentElement => ParentNode as Element;
        public Node FirstChild => OwnerDocumentInternal.Wrap(N.FirstChild);
        public Node LastChild => OwnerDocumentInternal.Wrap(N.LastChild);
        public Node NextSibling => OwnerDocumentInternal.Wrap(N.NextSibling);
        public Node PreviousSibling => OwnerDocumentInternal.Wrap(N.PreviousSibling);
        public NodeList ChildNodes => new NodeList(N.ChildNodes.Select(c => OwnerDocumentInternal.Wrap(c)).ToList());
        public bool HasChildNodes() => N.HasChildNodes;

        public virtual string TextContent
        {
            get => HtmlEntity.DeEntitize(N.InnerText);
            set { N.RemoveAllChildren(); N.AppendChild(N.OwnerDocument.CreateTextNode(System.Net.WebUtility.HtmlEncode(value ?? string.Empty))); }
        }

        /// <summary>Moves the node here (out of its old parent) and returns it.</summary>
        public Node AppendChild(Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            node.N.Remove();
            var added = N.AppendChild(node.N);
            return node;
        }
        public Node InsertBefore(Node node, Node child)
        {
            if (child == null) return AppendChild(node);
            node.N.Remove(); N.InsertBefore(node.N, child.N); return node;
        }
        /// <summary>
        /// A node that is not a child raises ArgumentException here; Aspose.Html raises its
        /// DOMException (NotFoundError).
        /// </summary>
        public Node RemoveChild(Node child) { if (child.N.ParentNode != N) throw new ArgumentException("Not a child of this node."); child.N.Remove(); return child; }
        public Node ReplaceChild(Node node, Node child) { node.N.Remove(); N.ReplaceChild(node.N, child.N); return child; }
        public Node CloneNode(bool deep) => OwnerDocumentInternal.Wrap(N.CloneNode(deep));
    }

    public partial class Text : Node
    {
        internal Text(Document owner, HtmlNode n) : base(owner, n) { }
        public string Data { get => TextContent; set => TextContent = value; }
        public override string TextContent { get => HtmlEntity.DeEntitize(((HtmlTextNode)N).Text); set => ((HtmlTextNode)N).Text = System.Net.WebUtility.HtmlEncode(value ?? ""); }
    }
    public partial class Comment : Node { internal Comment(Document owner, HtmlNode n) : base(owner, n) { } }

    public partial class Element : Node
    {
        internal Element(Document owner, HtmlNode n) : base(owner, n) { }
        public string TagName => N.Name.ToUpperInvariant();
        public string LocalName => N.Name;
        public string Id { get => N.Id; set => N.Id = value; }
        public string ClassName { get => N.GetAttributeValue("class", ""); set => N.SetAttributeValue("class", value); }
        public string InnerHTML { get => N.InnerHtml; set => N.InnerHtml = value ?? string.Empty; }
        public string OuterHTML => N.OuterHtml;
        public string GetAttribute(string name) => N.Attributes[name]?.Value;
        public void SetAttribute(string name, string value) => N.SetAttributeValue(name, value);
        public bool HasAttribute(string name) => N.Attributes[name] != null;
        public void RemoveAttribute(string name) => N.Attributes.Remove(name);
        public HTMLCollection Children => new HTMLCollection(() => N.ChildNodes.Where(c => c.NodeType == HtmlNodeType.Element).Select(c => (Element)OwnerDocumentInternal.Wrap(c)));
        public HTMLCollection GetElementsByTagName(string tagname)
            => new HTMLCollection(() => N.Descendants().Where(d => d.NodeType == HtmlNodeType.Element && (tagname == "*" || string.Equals(d.Name, tagname, StringComparison.OrdinalIgnoreCase))).Select(d => (Element)OwnerDocumentInternal.Wrap(d)));
        public void Remove() => N.Remove();
    }

    public partial class HTMLElement : Element
    {
        internal HTMLElement(Document owner, HtmlNode n) : base(owner, n) { }
        public string Title { get => GetAttribute("title"); set => SetAttribute("title", value); }
        public string InnerText { get => TextContent; set => TextContent = value; }
    }
    public partial class HTMLHeadElement : HTMLElement { internal HTMLHeadElement(Document o, HtmlNode n) : base(o, n) { } }
    public partial class HTMLBodyElement : HTMLElement { internal HTMLBodyElement(Document o, HtmlNode n) : base(o, n) { } }
    public partial class HTMLDivElement : HTMLElement { internal HTMLDivElement(Document o, HtmlNode n) : base(o, n) { } }
    public partial class HTMLParagraphElement : HTMLElement { internal HTMLParagraphElement(Document o, HtmlNode n) : base(o, n) { } }
    public partial class HTMLSpanElement : HTMLElement { internal HTMLSpanElement(Document o, HtmlNode n) : base(o, n) { } }
    public partial class HTMLStyleElement : HTMLElement
    {
        internal HTMLStyleElement(Document o, HtmlNode n) : base(o, n) { }
        /// <summary>CSS is written as is (not entity-escaped).</summary>
        public override string TextContent { get => N.InnerText; set { N.RemoveAllChildren(); N.AppendChild(N.OwnerDocument.CreateTextNode(value ?? "")); } }
    }

    public partial class HTMLTableElement : HTMLElement
    {
        internal HTMLTableElement(Document o, HtmlNode n) : base(o, n) { }
        /// <summary>
        /// Every descendant tr counts here, including the rows of nested tables; the DOM rows
        /// collection that Aspose.Html implements holds only this table's own rows.
        /// </summary>
        public HTMLCollection Rows => GetElementsByTagName("tr");
        public HTMLTableSectionElement THead => GetElementsByTagName("thead").FirstOrDefault() as HTMLTableSectionElement;
        public HTMLCollection TBodies => GetElementsByTagName("tbody");
        public string Border { get => GetAttribute("border"); set => SetAttribute("border", value); }
    }
    public partial class HTMLTableSectionElement : HTMLElement
    {
        internal HTMLTableSectionElement(Document o, HtmlNode n) : base(o, n) { }
        public HTMLCollection Rows => Children;
    }
    public partial class HTMLTableRowElement : HTMLElement
    {
        internal HTMLTableRowElement(Document o, HtmlNode n) : base(o, n) { }
        public HTMLCollection Cells => Children;
    }
    public partial class HTMLTableCellElement : HTMLElement
    {
        internal HTMLTableCellElement(Document o, HtmlNode n) : base(o, n) { }
        public int ColSpan { get => N.GetAttributeValue("colspan", 1); set => N.SetAttributeValue("colspan", value.ToString()); }
        public int RowSpan { get => N.GetAttributeValue("rowspan", 1); set => N.SetAttributeValue("rowspan", value.ToString()); }
    }
}

namespace Aspose.Html.Collections
{
    public partial class HTMLCollection : IEnumerable<Element>
    {
        private readonly Func<IEnumerable<Element>> _items;
        internal HTMLCollection(Func<IEnumerable<Element>> items) { _items = items; }
        public int Length => _items().Count();
        public Element this[int index] => _items().ElementAtOrDefault(index);
        public Element this[string name] => _items().FirstOrDefault(e => e.Id == name || e.GetAttribute("name") == name);
        public IEnumerator<Element> GetEnumerator() => _items().ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public partial class NodeList : IEnumerable<Node>
    {
        private readonly List<Node> _items;
        internal NodeList(List<Node> items) { _items = items; }
        public int Length => _items.Count;
        public Node this[int index] => index >= 0 && index < _items.Count ? _items[index] : null;
        public IEnumerator<Node> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Html.Dom.Views { public interface IAbstractView { } }
