/*
 * Keeps values in a hash dictionary plus a list of the same keys sorted by the supplied comparer.
 * A key that is not registered can then be placed between two registered neighbours by binary
 * search. TryGetValue and the indexer getter resolve such a key to one neighbour through the value
 * selector and return that neighbour's value. GetPreviousKey and GetNextKey walk the sorted list.
 * Add, the indexer setter and Clear rebuild the sorted list, and both Remove overloads delete the
 * key from both collections, so the two always change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Daldarix.Common.Base.Types.Interfaces;

namespace Daldarix.Common.Base.Collections
{
	/// <summary>
	/// Dictionary implementation to provide value selection queries based on keys using a selection function.
	/// </summary>
	/// <typeparam name="KeyType">Key type for dictionary, common key type can be an IComparable.</typeparam>
	/// <typeparam name="ValueType">Value type for dictionary.</typeparam>
	[Serializable]
    public class ComparableKeyDictionary<KeyType, ValueType>
        : IComparableKeyDictionary<KeyType, ValueType>, IDictionary<KeyType, ValueType>
        where KeyType : IComparable
    {
        // fields
        private readonly IComparer<KeyType> comparer;
        /// <summary>
        /// Holds the dictionary's keys in comparer order; BinarySearch and the index arithmetic
        /// below depend on it staying sorted and matching the dictionary exactly.
        /// </summary>
        private readonly List<KeyType> sortedKeys = new List<KeyType>();
        private readonly Dictionary<KeyType, ValueType> dictionary = new Dictionary<KeyType, ValueType>();
        /// <summary>
        /// Picks between the two registered keys that enclose a requested key that is not
        /// registered; callers index the dictionary with its answer, so it has to return a
        /// registered key.
        /// </summary>
        private readonly IValueSelector<KeyType> valueSelector;

        // constructors
        public ComparableKeyDictionary(IComparer<KeyType> comparer, IValueSelector<KeyType> valueSelector)
        {
            this.comparer = comparer;
            this.valueSelector = valueSelector;
        }

        // properties
        public KeyType MinKeyValue => dictionary.Keys.Count == 0 ? default(KeyType) : sortedKeys[0];
        /// <summary>
        /// Both ends come from sortedKeys; on an empty dictionary they fall back to
        /// default(KeyType).
        /// </summary>
        public KeyType MaxKeyValue => dictionary.Keys.Count == 0 ? default(KeyType) : sortedKeys[sortedKeys.Count - 1];

        /// <summary>
        /// Keys at or below the smallest key throw, since CompareTo &lt; 1 means not greater. With
        /// keys 10, 20, 30: 20 gives 10 by position, 25 gives 20 from its neighbours, and 35 finds
        /// no neighbours and throws ArgumentException. CompareTo and the comparer need to order
        /// keys alike.
        /// </summary>
        public KeyType GetPreviousKey(KeyType basisKey)
        {
            if(basisKey.CompareTo(MinKeyValue) < 1)
            {
                throw new ArgumentOutOfRangeException("basisKey", "Requested previous key from min- key");
            }

            if (ContainsKey(basisKey))
            {
                // IndexOf is a linear scan; the index is at least 1 here because the key is above
                // the minimum.
                return sortedKeys[sortedKeys.IndexOf(basisKey) - 1];
            }

            KeyType precedingKey;
            KeyType succeedingKey;

            if (!TryGetSurroudingKeys(basisKey, out precedingKey, out succeedingKey))
            {
                throw new ArgumentException("Unable to determine next key.");
            }

            return precedingKey;
        }

        /// <summary>
        /// Keys at or above the largest key throw. With keys 10, 20, 30: 20 and 25 both give 30,
        /// while 5 finds no neighbour and throws.
        /// </summary>
        public KeyType GetNextKey(KeyType basisKey)
        {
            if (basisKey.CompareTo(MaxKeyValue) > -1)
            {
                throw new ArgumentOutOfRangeException("basisKey", "Requested next key from max+ key");
            }

            if (ContainsKey(basisKey))
            {
                return sortedKeys[sortedKeys.IndexOf(basisKey) + 1];
            }

            KeyType precedingKey;
            KeyType succeedingKey;

            if (!TryGetSurroudingKeys(basisKey, out precedingKey, out succeedingKey))
            {
                throw new ArgumentException("Unable to determine next key.");
            }

            return succeedingKey;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate before the sorted list is touched, so both stay in
        /// step; each successful add re-sorts all keys.
        /// </summary>
        public void Add(KeyType key, ValueType value)
        {
            dictionary.Add(key, value);
            UpdateSortedKeys();
        }

        public bool ContainsKey(KeyType key)
        {
            return dictionary.ContainsKey(key);
        }

        public ICollection<KeyType> Keys { get { return dictionary.Keys; } }

        public bool Remove(KeyType key)
        {
            if (!dictionary.Remove(key))
            {
                return false;
            }

            // Removing from a sorted list keeps it sorted, so no rebuild is needed.
            sortedKeys.Remove(key);

            return true;
        }

        public bool TryGetValue(KeyType key, out ValueType value)
        {
            KeyType resolvedKey;
            // A missing key between two registered keys still succeeds, for example 15 with keys
            // 10 and 20 yields whichever the selector picks. It returns false only for keys below
            // the minimum, above the maximum, or when the dictionary is empty.
            if (TryResolveKey(key, out resolvedKey))
            {
                value = dictionary[resolvedKey];
                return true;
            }

            value = default(ValueType);
            return false;
        }

        public ICollection<ValueType> Values => dictionary.Values;

        public ValueType this[KeyType key] {
            get
            {
                KeyType resolvedKey;
                // Resolves like TryGetValue, but the failure cases throw
                // ArgumentOutOfRangeException.
                if (TryResolveKey(key, out resolvedKey))
                {
                    return dictionary[resolvedKey];
                }

                throw new ArgumentOutOfRangeException("key");
            }

            set
            {
                // Stores under the exact key with no resolution, then rebuilds the sorted keys.
                dictionary[key] = value;
                UpdateSortedKeys();
            }
        }

        public void Add(KeyValuePair<KeyType, ValueType> item)
        {
            dictionary.Add(item.Key, item.Value);
            UpdateSortedKeys();
        }

        public void Clear()
        {
            dictionary.Clear();
            UpdateSortedKeys();
        }

        public bool Contains(KeyValuePair<KeyType, ValueType> item)
        {
            // Matches only the exact key, not a resolved neighbour.
            return ContainsKey(item.Key) && dictionary[item.Key].Equals(item.Value);
        }

        public void CopyTo(KeyValuePair<KeyType, ValueType>[] array, int arrayIndex)
        {
            foreach (KeyType key in dictionary.Keys)
            {
                array[arrayIndex++] = new KeyValuePair<KeyType, ValueType>(key, dictionary[key]);
            }
        }

        public int Count => dictionary.Keys.Count;

        public bool IsReadOnly => false;

        public bool Remove(KeyValuePair<KeyType, ValueType> item)
        {
            if (Contains(item))
            {
                dictionary.Remove(item.Key);
                sortedKeys.Remove(item.Key);
                return true;
            }

            // Unlike Remove(key), a missing or mismatched pair throws instead of returning false.
            throw new ArgumentException("Could not find item matching description.");
        }

        public IEnumerator<KeyValuePair<KeyType, ValueType>> GetEnumerator()
        {
            return dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return dictionary.GetEnumerator();
        }

        private bool TryGetSurroudingKeys(KeyType desiredKey, out KeyType precedingKey, out KeyType succeedingKey)
        {
            // For a missing key BinarySearch returns the bitwise complement of its insertion
            // point. With keys 10, 20, 30 and 25 it returns ~2, so matchIndex 2 gives neighbours
            // 20 and 30.
            int matchIndex = sortedKeys.BinarySearch(desiredKey, comparer);
            if (matchIndex < 0)
            {
                matchIndex = ~matchIndex;
            }
            else
            {
                throw new ArgumentException("Attempt to get surrounding keys on registered key value");
            }

            // Fails when one side has no neighbour: an empty list, an insertion point past the end
            // (35 gives 3) or before the first key (5 gives 0).
            if (sortedKeys.Count == 0 ||
                matchIndex >= sortedKeys.Count ||
                matchIndex == 0 && desiredKey.CompareTo(sortedKeys[0]) < 0)
            {
                precedingKey = default(KeyType);
                succeedingKey = default(KeyType);

                return false;
            }

            precedingKey = sortedKeys[matchIndex - 1];
            succeedingKey = sortedKeys[matchIndex];

            return true;
        }

        private bool TryResolveKey(KeyType desiredKey, out KeyType resolvedKey)
        {
            // Answering registered keys here keeps them away from TryGetSurroudingKeys, which
            // throws for them.
            if (ContainsKey(desiredKey))
            {
                resolvedKey = desiredKey;
                return true;
            }

            KeyType precedingKey;
            KeyType succeedingKey;

            if (!TryGetSurroudingKeys(desiredKey, out precedingKey, out succeedingKey))
            {
                resolvedKey = default(KeyType);
                return false;
            }

            // A neighbour that Equals the requested key is used as is; only otherwise is the
            // selector asked.
            if (desiredKey.Equals(precedingKey))
            {
                resolvedKey = precedingKey;
            }
            else if (desiredKey.Equals(succeedingKey))
            {
                resolvedKey = succeedingKey;
            }
            else
            {
                resolvedKey = valueSelector.SelectValue(desiredKey, precedingKey, succeedingKey);
            }

            return true;
        }

        private void UpdateSortedKeys()
        {
            // Full rebuild on every call, costing O(n log n); after Clear it leaves the list
            // empty.
            sortedKeys.Clear();
            sortedKeys.AddRange(dictionary.Keys);
            sortedKeys.Sort(comparer);
        }
    }
}
