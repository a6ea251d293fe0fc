// Stand-in for Aspose.Words.Lists (ListCollection, List): the numbering definitions of a document
// (w:num with its w:abstractNum), read from and written to the docx numbering part by DocxIO.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Words.Lists
{
    public partial class List
    {
        internal List(Document doc, int listId, int abstractId, string numXml, string abstractXml) { Document = doc; ListId = listId; AbstractId = abstractId; NumXml = numXml; AbstractXml = abstractXml; }
        public Document Document { get; }
        public int ListId { get; internal set; }
        internal int AbstractId;
        internal string NumXml, AbstractXml;
        internal bool Added;
        public bool IsMultiLevel => AbstractXml != null && AbstractXml.Split(new[] { "<w:lvl " }, System.StringSplitOptions.None).Length > 2;
    }

    public partial class ListCollection : IEnumerable<List>
    {
        private readonly Document _doc;
        internal readonly List<List> Items = new List<List>();
        internal ListCollection(Document doc) { _doc = doc; }
        public Document Document => _doc;
        public int Count => Items.Count;
        public List this[int index] => Items[index];
        public List GetListByListId(int listId) => Items.FirstOrDefault(l => l.ListId == listId);
        /// <summary>Adds a copy of a list (from any document) with new identifiers.</summary>
        public List AddCopy(List srcList)
        {
            // New ids are one above the largest in use, so lists 1 and 3 give 4, and an empty
            // collection gives list 1 with abstract 0. The copied XML is kept as it is.
            int id = Items.Select(l => l.ListId).DefaultIfEmpty(0).Max() + 1;
            int aid = Items.Select(l => l.AbstractId).DefaultIfEmpty(-1).Max() + 1;
            var l2 = new List(_doc, id, aid, srcList.NumXml, srcList.AbstractXml) { Added = true };
            Items.Add(l2);
            return l2;
        }
        internal ListCollection CloneFor(Document doc)
        {
            var c = new ListCollection(doc);
            foreach (var l in Items) c.Items.Add(new List(doc, l.ListId, l.AbstractId, l.NumXml, l.AbstractXml) { Added = l.Added });
            return c;
        }
        public IEnumerator<List> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
