/*
 * Keeps a one-to-one map that can be read in both directions. Two private components, one keyed by
 * TKey and one by TValue, each own a plain Dictionary and hold a reference to the other. Every
 * write on one side also writes the mirrored entry into the other's dictionary, so the two stay
 * inverses. The outer class forwards its IDictionary members to the forward component and exposes
 * the other as ReverseDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Daldarix.Common.Base.Types.Interfaces;

namespace Daldarix.Common.Base.Collections
{
    /// <summary>
    /// Both keys and values must be unique: a value already held by one key cannot be added under
    /// another.
    /// </summary>
    public class DoubleDictionary<TKey, TValue> : IDoubleDictionary<TKey, TValue>
    {
        //this component holds all values which are immutebale at runtime
        private class DoubleDictionaryComponent<TCKey, TCValue> : IDictionary<TCKey, TCValue>
        {
            //the dictionary component which stores the key value pairs in the mirrored way
            private readonly Dictionary<TCKey, TCValue> dictionary = new Dictionary<TCKey, TCValue>();

            //a dictionary componenet pointing to this one
            private DoubleDictionaryComponent<TCValue, TCKey> reverse;

            //this is used in the constructors of the DoubleDictionary class
            public DoubleDictionaryComponent<TCValue, TCKey> Reverse
            {
                // Must be set on both components before any other call, as both constructors do.
                // Until then reverse is null, and Add, Remove, Clear and the indexer setter throw
                // NullReferenceException.
                set
                {
                    reverse = value;
                }
            }

            #region IDictionary<TCKey,TCValue> Members

            public void Add(TCKey key, TCValue value)
            {
                // A value that already exists in reverse is rejected before anything is stored,
                // so the two sides stay in step.
                if(reverse.dictionary.ContainsKey(value))
                {
                    throw new ArgumentException("The value is already held by another key.", "value");
                }
                // The forward add runs first. For example, with {1→"a"}, Add(1,"b") throws here
                // because of the duplicate key, and "b" never reaches the reverse side. A null
                // value throws ArgumentNullException from the reverse lookup above, since it would
                // become a key there.
                dictionary.Add(key, value);
                reverse.dictionary.Add(value, key);
            }

            public bool ContainsKey(TCKey key)
            {
                return dictionary.ContainsKey(key);
            }

            public ICollection<TCKey> Keys
            {
                get
                {
                    return dictionary.Keys;
                }
            }

            public bool Remove(TCKey key)
            {
                // The key's value is read before removal; a missing key returns false.
                TCValue value;
                if(!dictionary.TryGetValue(key, out value))
                {
                    return false;
                }
                // The reverse entry is dropped using the value just read. Without this, a stale
                // reverse key would block that value from being added again.
                reverse.dictionary.Remove(value);
                return dictionary.Remove(key);
            }

            public bool TryGetValue(TCKey key, out TCValue value)
            {
                return dictionary.TryGetValue(key, out value);
            }

            public ICollection<TCValue> Values
            {
                get
                {
                    return dictionary.Values;
                }
            }

            public TCValue this[TCKey key]
            {
                get
                {
                    return dictionary[key];
                }
                set
                {
                    if(dictionary.ContainsKey(key))
                    {
                        TCKey holder;
                        // A key may be assigned the value it already holds, because holder then
                        // equals key under this dictionary's comparer. For example, with {1→"a",
                        // 2→"b"}, this[1]="a" passes but this[1]="b" throws.
                        if(reverse.dictionary.TryGetValue(value, out holder) && !dictionary.Comparer.Equals(holder, key))
                        {
                            throw new ArgumentException("The value is already held by another key.", "value");
                        }
                        // The old value's reverse entry goes before the new one is written. For
                        // example, {1→"a"} with this[1]="c" removes "a"→1, stores 1→"c", then adds
                        // "c"→1.
                        reverse.dictionary.Remove(dictionary[key]);
                        dictionary[key] = value;
                        // A value held by another key was rejected above, so the reverse entry
                        // only ever maps back to this key.
                        reverse.dictionary[value] = key;
                    }
                    else
                    {
                        // A new key goes through Add, so the same duplicate-value check applies.
                        Add(key, value);
                    }
                }
            }

            #endregion

            #region ICollection<KeyValuePair<TCKey,TCValue>> Members

            public void Add(KeyValuePair<TCKey, TCValue> item)
            {
                Add(item.Key, item.Value);
            }

            public void Clear()
            {
                // Both sides are cleared together so neither keeps entries the other lacks.
                dictionary.Clear();
                reverse.dictionary.Clear();
            }

            public bool Contains(KeyValuePair<TCKey, TCValue> item)
            {
                if(dictionary.ContainsKey(item.Key))
                {
                    // Compares values with the stored value's Equals, not with the dictionary's
                    // comparer.
                    return dictionary[item.Key].Equals(item.Value);
                }

                return false;
            }

            /// <summary>
            /// Writes pairs in Keys order starting at arrayIndex, without checking space. An array
            /// that is too short throws IndexOutOfRangeException after the earlier slots are
            /// filled.
            /// </summary>
            public void CopyTo(KeyValuePair<TCKey, TCValue>[] array, int arrayIndex)
            {
                var pos = arrayIndex;
                foreach(var key in dictionary.Keys)
                {
                    array[pos++] = new KeyValuePair<TCKey, TCValue>(key, dictionary[key]);
                }
            }

            public int Count
            {
                get
                {
                    return dictionary.Count;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            public bool Remove(KeyValuePair<TCKey, TCValue> item)
            {
                // A missing key returns false; a key that holds another value throws
                // ApplicationException instead of returning false.
                if(!dictionary.ContainsKey(item.Key))
                {
                    return false;
                }
                if(dictionary[item.Key].Equals(item.Value))
                {
                    // Goes through Remove(key), so the reverse entry is dropped too.
                    return Remove(item.Key);
                }

                throw new ApplicationException("Mismatched key/value pair");
            }

            #endregion

            #region IEnumerable<KeyValuePair<TCKey,TCValue>> Members

            public IEnumerator<KeyValuePair<TCKey, TCValue>> GetEnumerator()
            {
                // Enumerates the forward dictionary directly. A write through either side during
                // enumeration changes this dictionary, so the enumerator becomes invalid.
                return dictionary.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return dictionary.GetEnumerator();
            }

            #endregion
        }

        private readonly DoubleDictionaryComponent<TKey, TValue> baseDictionary;

        /// <summary>
        /// Holds the same pairs as baseDictionary with key and value swapped.
        /// </summary>
        private readonly DoubleDictionaryComponent<TValue, TKey> reverseDictionary;

        public DoubleDictionary()
        {
            baseDictionary = new DoubleDictionaryComponent<TKey, TValue>();
            reverseDictionary = new DoubleDictionaryComponent<TValue, TKey>();

            //setting up the references
            baseDictionary.Reverse = reverseDictionary;
            reverseDictionary.Reverse = baseDictionary;
        }

        public DoubleDictionary(IDictionary<TKey, TValue> forwardDictionary)
        {
            baseDictionary = new DoubleDictionaryComponent<TKey, TValue>();
            reverseDictionary = new DoubleDictionaryComponent<TValue, TKey>();

            //setting up the references
            baseDictionary.Reverse = reverseDictionary;
            reverseDictionary.Reverse = baseDictionary;

            //importing the values
            foreach(var pair in forwardDictionary)
            {
                // Pairs go through Add, so the constructor throws ArgumentException at the first
                // key whose value an earlier key already holds.
                Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Edits made through this view keep the forward side in step. For example,
        /// ReverseDictionary.Remove("a") also removes the forward key mapped to "a".
        /// </summary>
        public IDictionary<TValue, TKey> ReverseDictionary
        {
            get
            {
                return reverseDictionary;
            }
        }

        #region IDictionary<TKey,TValue> Members

        public void Add(TKey key, TValue value)
        {
            baseDictionary.Add(key, value);
        }

        public bool ContainsKey(TKey key)
        {
            return baseDictionary.ContainsKey(key);
        }

        public ICollection<TKey> Keys
        {
            get
            {
                return baseDictionary.Keys;
            }
        }

        public bool Remove(TKey key)
        {
            return baseDictionary.Remove(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return baseDictionary.TryGetValue(key, out value);
        }

        public ICollection<TValue> Values
        {
            get
            {
                return baseDictionary.Values;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                return baseDictionary[key];
            }
            set
            {
                baseDictionary[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            baseDictionary.Add(item);
        }

        public void Clear()
        {
            baseDictionary.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return baseDictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            baseDictionary.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return baseDictionary.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // The components always report false.
                return baseDictionary.IsReadOnly;
            }
        }

        /// <summary>
        /// Throws ApplicationException when the key exists with a different value, rather than
        /// returning false.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return baseDictionary.Remove(item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return baseDictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return baseDictionary.GetEnumerator();
        }

        #endregion
    }
}
