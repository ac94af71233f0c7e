/*
 * Wraps a generic Dictionary so that each operation runs under one private lock, serializing
 * callers one call at a time. Steps that must not interleave with other threads, such as
 * read-then-remove, are offered as single calls (TryPopValue). Clone hands out a separate snapshot
 * the caller can use without the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Base.Collections
{
    public class ThreadSafeDictionary<TKey, TValue>
    {
        private readonly object syncObj = new object();
        private readonly Dictionary<TKey, TValue> internalDictionary = new Dictionary<TKey, TValue>();

        public void Add(TKey key, TValue value)
        {
            lock (syncObj)
            {
                internalDictionary.Add(key, value);
            }
        }

        public bool Remove(TKey key)
        {
            lock (syncObj)
            {
                return internalDictionary.Remove(key);
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (syncObj)
            {
                return internalDictionary.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Returns the value of whichever pair the dictionary enumerates first; when it is empty,
        /// FirstOrDefault yields a default pair, so the result is default(TValue), which cannot be
        /// told apart from a stored default.
        /// </summary>
        public TValue TryGetValue()
        {
            lock (syncObj)
            {
                var result = internalDictionary.FirstOrDefault();

                return result.Value;
            }
        }

        /// <summary>
        /// Removes and returns the first key in the dictionary's enumeration order, which a
        /// Dictionary does not tie to insertion order; the count check makes an empty dictionary
        /// return false with a default value.
        /// </summary>
        public bool TryPopValue(out TValue value)
        {
            lock (syncObj)
            {
                if (internalDictionary.Count == 0)
                {
                    value = default(TValue);
                    return false;
                }

                var firstKey = internalDictionary.Keys.FirstOrDefault();
                bool valueFound = internalDictionary.TryGetValue(firstKey, out value);

                if (valueFound)
                {
                    internalDictionary.Remove(firstKey);
                }

                return valueFound;
            }
        }

        /// <summary>
        /// Lookup and removal share one lock, so two threads popping the same key cannot both
        /// receive its value.
        /// </summary>
        public bool TryPopValue(TKey key, out TValue value)
        {
            lock (syncObj)
            {
                bool valueFound = internalDictionary.TryGetValue(key, out value);

                if (valueFound)
                {
                    internalDictionary.Remove(key);
                }

                return valueFound;
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (syncObj)
            {
                return internalDictionary.ContainsKey(key);
            }
        }

        public bool ContainsValue(TValue value)
        {
            lock (syncObj)
            {
                return internalDictionary.ContainsValue(value);
            }
        }

        public int Count
        {
            get
            {
                lock (syncObj)
                {
                    return internalDictionary.Count();
                }
            }
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                lock (syncObj)
                {
                    return internalDictionary.Keys;
                }
            }
        }

        /// <summary>
        /// Copies the pairs into a new, unsynchronized Dictionary; for reference types the value
        /// objects themselves are shared with this one.
        /// </summary>
        public Dictionary<TKey, TValue> Clone()
        {
            Dictionary<TKey, TValue> clone = new Dictionary<TKey, TValue>();

            lock (syncObj)
            {
                foreach (TKey key in internalDictionary.Keys)
                {
                    clone.Add(key, internalDictionary[key]);
                }
            }

            return clone;
        }

        /// <summary>
        /// Unlike the indexer, it will not create a missing key: an absent key throws
        /// KeyNotFoundException.
        /// </summary>
        public void UpdateValue(TKey key, TValue updatedValue)
        {
            lock (syncObj)
            {
                if (!internalDictionary.ContainsKey(key))
                    throw new KeyNotFoundException();

                internalDictionary[key] = updatedValue;
            }
        }

        public void Clear()
        {
            lock (syncObj)
            {
                internalDictionary.Clear();
            }
        }
    }
}
