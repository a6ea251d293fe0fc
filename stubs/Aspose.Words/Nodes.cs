// Stand-in for Aspose.Words' node tree (Node, CompositeNode, NodeCollection, NodeType): a plain in-memory
// tree that the docx reader/writer (DocxIO.cs, on DocumentFormat.OpenXml) fills and writes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Aspose.Words
{
    public enum NodeType
    {
        Any, Document, Section, Body, HeaderFooter, Table, Row, Cell, Paragraph, BookmarkStart, BookmarkEnd,
        Run, Shape, GroupShape, FieldStart, FieldSeparator, FieldEnd, SpecialChar, Raw
    }

    public abstract partial class Node
    {
        private DocumentBase _document;
        protected Node(DocumentBase doc) { _document = doc; }

        public abstract NodeType NodeType { get; }
        public virtual DocumentBase Document => _document ?? (this as DocumentBase);
        internal void SetDocument(DocumentBase doc) { _document = doc; if (this is CompositeNode c) foreach (var n in c.Children) n.SetDocument(doc); }
        public CompositeNode ParentNode { get; internal set; }
        /// <summary>The node this one was cloned from, so layout answers for a clone match the original.</summary>
        internal Node CloneSource;
        public virtual bool IsComposite => false;

        public Node NextSibling
        {
            get
            {
                if (ParentNode == null) return null;
                var l = ParentNode.Children; int i = l.IndexOf(this);
                return i >= 0 && i + 1 < l.Count ? l[i + 1] : null;
            }
        }
        public Node PreviousSibling
        {
            get
            {
                if (ParentNode == null) return null;
                var l = ParentNode.Children; int i = l.IndexOf(this);
                return i > 0 ? l[i - 1] : null;
            }
        }

        public void Remove() { ParentNode?.RemoveChild(this); }

        public virtual string GetText() => string.Empty;
        public override string ToString() => base.ToString();
        /// <summary>
        /// Every format gives the plain GetText result in this stub, whereas Aspose.Words exports
        /// the node's content in the requested format, such as HTML markup for SaveFormat.Html.
        /// </summary>
        public string ToString(SaveFormat format) => format == SaveFormat.Text ? GetText() : GetText();

        public Range Range => new Range(this);

        public CompositeNode GetAncestor(NodeType type)
        {
            var p = ParentNode;
            while (p != null && p.NodeType != type) p = p.ParentNode;
            return p;
        }
        public CompositeNode GetAncestor(Type type)
        {
            var p = ParentNode;
            while (p != null && !type.IsInstanceOfType(p)) p = p.ParentNode;
            return p;
        }

        /// <summary>Copies the node; with isCloneChildren also its whole subtree. The copy has no parent.</summary>
        public virtual Node Clone(bool isCloneChildren)
        {
            var copy = (Node)MemberwiseClone();
            copy.ParentNode = null;
            copy.CloneSource = this;
            copy.CloneState(this);
            if (copy is CompositeNode cc)
            {
                var src = (CompositeNode)this;
                cc.Children = new List<Node>();
                if (isCloneChildren)
                    foreach (var ch in src.Children) cc.AppendChildInternal(ch.Clone(true));
            }
            return copy;
        }
        /// <summary>Deep-copies owned state objects (fonts, formats) after MemberwiseClone.</summary>
        internal virtual void CloneState(Node source) { }
    }

    public abstract partial class CompositeNode : Node, IEnumerable<Node>
    {
        internal List<Node> Children = new List<Node>();
        protected CompositeNode(DocumentBase doc) : base(doc) { }
        public override bool IsComposite => true;

        public NodeCollection ChildNodes => new NodeCollection(this, NodeType.Any, false);
        public NodeCollection GetChildNodes(NodeType type, bool isDeep) => new NodeCollection(this, type, isDeep);
        public Node GetChild(NodeType type, int index, bool isDeep) { var c = GetChildNodes(type, isDeep); return index < c.Count && index >= -c.Count ? c[index] : null; }
        public Node FirstChild => Children.Count > 0 ? Children[0] : null;
        public Node LastChild => Children.Count > 0 ? Children[Children.Count - 1] : null;
        public bool HasChildNodes => Children.Count > 0;
        public int Count => Children.Count;

        internal void AppendChildInternal(Node n) { n.ParentNode = this; Children.Add(n); }

        private void Detach(Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            if (node == this) throw new ArgumentException("A node cannot be inserted into itself.");
            for (var p = ParentNode; p != null; p = p.ParentNode)
                if (p == node) throw new ArgumentException("A node cannot be inserted into its own descendant.");
            if (node.Document != null && Document != null && node.Document != Document && !(node is DocumentBase))
                throw new ArgumentException("The newChild was created from a different document than the one that created this node.");
            node.ParentNode?.Children.Remove(node);
            node.ParentNode = null;
        }

        public T AppendChild<T>(T newChild) where T : Node
        {
            Detach(newChild);
            AppendChildInternal(newChild);
            return newChild;
        }
        public T PrependChild<T>(T newChild) where T : Node
        {
            Detach(newChild);
            newChild.ParentNode = this; Children.Insert(0, newChild);
            return newChild;
        }
        /// <summary>Inserts after refChild; a null refChild inserts at the start.</summary>
        public T InsertAfter<T>(T newChild, Node refChild) where T : Node
        {
            if (refChild == null) return PrependChild(newChild);
            if (refChild.ParentNode != this) throw new ArgumentException("The reference node is not a child of this node.");
            Detach(newChild);
            newChild.ParentNode = this; Children.Insert(Children.IndexOf(refChild) + 1, newChild);
            return newChild;
        }
        /// <summary>Inserts before refChild; a null refChild appends at the end.</summary>
        public T InsertBefore<T>(T newChild, Node refChild) where T : Node
        {
            if (refChild == null) return AppendChild(newChild);
            if (refChild.ParentNode != this) throw new ArgumentException("The reference node is not a child of this node.");
            Detach(newChild);
            newChild.ParentNode = this; Children.Insert(Children.IndexOf(refChild), newChild);
            return newChild;
        }
        internal void InsertAt(int index, Node newChild)
        {
            Detach(newChild);
            if (index < 0 || index > Children.Count) throw new ArgumentOutOfRangeException(nameof(index));
            newChild.ParentNode = this; Children.Insert(index, newChild);
        }
        public T RemoveChild<T>(T oldChild) where T : Node
        {
            if (oldChild?.ParentNode != this) throw new ArgumentException("The node is not a child of this node.");
            Children.Remove(oldChild); oldChild.ParentNode = null;
            return oldChild;
        }
        public void RemoveAllChildren()
        {
            foreach (var c in Children) c.ParentNode = null;
            Children.Clear();
        }
        public int IndexOf(Node child) => Children.IndexOf(child);

        public override string GetText()
        {
            var sb = new StringBuilder();
            foreach (var c in Children) sb.Append(c.GetText());
            return sb.ToString();
        }

        internal IEnumerable<Node> Descendants()
        {
            foreach (var c in Children)
            {
                yield return c;
                if (c is CompositeNode cc)
                    foreach (var d in cc.Descendants()) yield return d;
            }
        }

        public IEnumerator<Node> GetEnumerator() => Children.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A live view of the child (or descendant) nodes of one type.</summary>
    public partial class NodeCollection : IEnumerable<Node>
    {
        internal readonly CompositeNode Owner;
        internal readonly NodeType Type;
        internal readonly bool Deep;
        internal NodeCollection(CompositeNode owner, NodeType type, bool deep) { Owner = owner; Type = type; Deep = deep; }

        internal List<Node> Items
        {
            get
            {
                if (Owner == null) return new List<Node>();
                var src = Deep ? Owner.Descendants() : Owner.Children;
                return src.Where(n => Type == NodeType.Any || n.NodeType == Type).ToList();
            }
        }
        public int Count => Items.Count;
        public Node this[int index]
        {
            get
            {
                var l = Items;
                if (index < 0) index += l.Count;
                return index >= 0 && index < l.Count ? l[index] : null;
            }
        }
        public void Add(Node node)
        {
            var l = Items;
            if (l.Count > 0 && !Deep) { var last = l[l.Count - 1]; last.ParentNode.InsertAfter(node, last); }
            else Owner.AppendChild(node);
        }
        public void Insert(int index, Node node)
        {
            var l = Items;
            if (index < 0) index += l.Count;
            if (index >= l.Count) { Add(node); return; }
            var reference = l[index];
            reference.ParentNode.InsertBefore(node, reference);
        }
        public void Remove(Node node) { if (Items.Contains(node)) node.Remove(); }
        public void RemoveAt(int index) { this[index]?.Remove(); }
        public void Clear() { foreach (var n in Items) n.Remove(); }
        public bool Contains(Node node) => Items.Contains(node);
        public int IndexOf(Node node) => Items.IndexOf(node);
        public Node[] ToArray() => Items.ToArray();
        public IEnumerator<Node> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class SectionCollection : NodeCollection
    {
        internal SectionCollection(CompositeNode owner) : base(owner, NodeType.Section, false) { }
        public new Section this[int index] => (Section)base[index];
        public new Section[] ToArray() => Items.Cast<Section>().ToArray();
    }
    public partial class ParagraphCollection : NodeCollection
    {
        internal ParagraphCollection(CompositeNode owner) : base(owner, NodeType.Paragraph, false) { }
        public new Paragraph this[int index] => (Paragraph)base[index];
        public new Paragraph[] ToArray() => Items.Cast<Paragraph>().ToArray();
    }
    public partial class RunCollection : NodeCollection
    {
        internal RunCollection(CompositeNode owner) : base(owner, NodeType.Run, false) { }
        public new Run this[int index] => (Run)base[index];
        public new Run[] ToArray() => Items.Cast<Run>().ToArray();
    }
    public partial class HeaderFooterCollection : NodeCollection
    {
        internal HeaderFooterCollection(CompositeNode owner) : base(owner, NodeType.HeaderFooter, false) { }
        public new HeaderFooter this[int index] => (HeaderFooter)base[index];
        public HeaderFooter this[HeaderFooterType type] => Items.Cast<HeaderFooter>().FirstOrDefault(h => h.HeaderFooterType == type);
        public new HeaderFooter[] ToArray() => Items.Cast<HeaderFooter>().ToArray();
    }
}

namespace Aspose.Words.Tables
{
    public partial class TableCollection : NodeCollection
    {
        internal TableCollection(CompositeNode owner) : base(owner, NodeType.Table, false) { }
        public new Table this[int index] => (Table)base[index];
        public new Table[] ToArray() => Items.Cast<Table>().ToArray();
    }
    public partial class RowCollection : NodeCollection
    {
        internal RowCollection(CompositeNode owner) : base(owner, NodeType.Row, false) { }
        public new Row this[int index] => (Row)base[index];
        public new Row[] ToArray() => Items.Cast<Row>().ToArray();
    }
    public partial class CellCollection : NodeCollection
    {
        internal CellCollection(CompositeNode owner) : base(owner, NodeType.Cell, false) { }
        public new Cell this[int index] => (Cell)base[index];
        public new Cell[] ToArray() => Items.Cast<Cell>().ToArray();
    }
}
