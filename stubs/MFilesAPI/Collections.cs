// Stand-in for the 1-based collection interfaces of the M-Files COM API (MFilesAPI): a shared base class.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MFilesAPI
{
    /// <summary>1-based list like the COM collections: Item(1), [1], Count, Add(-1, x), Remove(1), foreach.</summary>
    public partial class MFCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> list = new List<T>();

        public int Count => list.Count;

        [IndexerName("ItemAt")]
        public T this[int index]
        {
            get => list[index - 1];
            set => list[index - 1] = value;
        }

        public T Item(int index) => list[index - 1];

        /// <summary>Index -1 appends; otherwise inserts at the 1-based position.</summary>
        public virtual void Add(int index, T item)
        {
            if (index < 0 || index > list.Count) list.Add(item);
            else list.Insert(index == 0 ? 0 : index - 1, item);
        }

        public virtual void Remove(int index) => list.RemoveAt(index - 1);

        public void RemoveAll() => list.Clear();

        public IEnumerator<T> GetEnumerator() => list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }

    public partial class Strings : MFCollection<string>
    {
        public Strings Clone() { var c = new Strings(); c.list.AddRange(list); return c; }
    }
    public partial class StringsClass : Strings { }

    public partial class IDs : MFCollection<int>
    {
        public IDs Clone() { var c = new IDs(); c.list.AddRange(list); return c; }
    }
    public partial class IDsClass : IDs { }
}
