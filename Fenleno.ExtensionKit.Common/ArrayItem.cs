/*
 * Pairs a value with an integer index in a mutable holder whose properties read and write the two
 * private fields directly.
 */
using System;

namespace Fenleno.ExtensionKit.Common
{
    public class ArrayItem<T>
    {
        private T _item;
        private int _index;

        public ArrayItem(T item, int index)
        {
            Item = item;
            Index = index;
        }

        public T Item { get => _item; set => _item = value; }
        public int Index { get => _index; set => _index = value; }
    }
}
