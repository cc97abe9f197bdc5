/*
 * Thin collection over an IList that supports enumeration, indexing, add, remove, contains, copy
 * and count by forwarding each call to the inner list. The array constructor copies the elements
 * into a new List. The IList constructor keeps the caller's list, so later changes made through
 * either reference are seen by both.
 */
using System;
using System.Collections.Generic;

namespace UFIDA.U8.U8APIFramework.Parameter
{
    /// <summary>可使用IEnumerable<>迭代的ItemType[]数组</summary>
    public class ItemList<ItemType> : IEnumerable<ItemType>
    {
        private IList<ItemType> _items;

        public ItemList()
        {
            _items = new List<ItemType>();
        }

        public ItemList(int capacity)
        {
            _items = new List<ItemType>(capacity);
        }

        public ItemList(ItemType[] items)
        {
            _items = new List<ItemType>();
            // A null array throws at items.Length.
            for (int i = 0; i < items.Length; i++)
            {
                _items.Add(items[i]);
            }
        }

        public ItemList(IList<ItemType> items)
        {
            // The list is stored as given; a null argument is accepted here and only fails on
            // first use.
            _items = items;
        }

        #region IEnumerable<ItemType> Items
        // return an enumerator that enumerates the items in sequential order
        public IEnumerator<ItemType> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IList<ItemType>
        public ItemType this[int index]
        {
            get
            {
                // The getter checks bounds itself and throws OverflowException, e.g. for index 3
                // on a three-item list. The setter leaves the check to the inner list and its own
                // exception.
                if (index < 0 || index >= _items.Count)
                {
                    throw new OverflowException("访问索引越界！index = " + index);
                }
                return _items[index];
            }
            set
            {
                _items[index] = value;
            }
        }

        public void Add(ItemType item)
        {
            _items.Add(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(ItemType item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(ItemType[] itemArray, int arrayIndex)
        {
            _items.CopyTo(itemArray, arrayIndex);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool Remove(ItemType item)
        {
            return _items.Remove(item);
        }
        #endregion
    }
}
