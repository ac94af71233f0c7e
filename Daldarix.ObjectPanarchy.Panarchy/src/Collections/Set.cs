/*
 * A generic set that stores each item as both the key and the value of a dictionary, so
 * membership, adding and removing follow the element type's equality. It also implements the
 * non-generic ICollection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace Daldarix.ObjectPanarchy.Panarchy.Collections
{
    public class Set<T> : ICollection<T>, ICollection
    {
        /// <summary>
        /// A null item makes the dictionary throw ArgumentNullException on Add, Contains and
        /// Remove.
        /// </summary>
        private Dictionary<T, T> items = new Dictionary<T, T>();

        public void CopyTo(Array array, int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", index, "Cannot be less than zero");
            }
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            // Example: with 3 items, a 5-slot array and index 3 leave 2 free slots, so this throws
            // before any element is written.
            if (array.Length - index < items.Values.Count)
            {
                throw new ArgumentException("Index out of range");
            }
            foreach (var val in items.Values)
            {
                // SetValue throws InvalidCastException if the array's element type cannot hold T.
                array.SetValue(val, index);
                index++;
            }
        }

        public object SyncRoot
        {
            get { return null; }
        }

        public bool IsSynchronized
        {
            get { return false; } 
        }


        public void Add(T item)
        {
            // Adding an equal item again replaces the stored entry rather than failing, so
            // duplicates leave Count unchanged.
            items[item] = item;
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(T item)
        {
            return items.ContainsKey(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.Values.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public int Count
        {
            get { return items.Keys.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return items.Keys.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return items.Keys.GetEnumerator();
        }
    }
}
