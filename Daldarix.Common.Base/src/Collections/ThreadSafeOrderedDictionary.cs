/*
 * Puts a typed, lock-guarded face on the non-generic OrderedDictionary, which keeps entries in
 * insertion order and allows access by position. Keys and values are stored as object and cast
 * back to TKey and TValue on the way out. Order matters here: TryPopValue takes the entry at
 * position 0, and UpdateOrder rearranges entries by rebuilding the whole collection under the
 * lock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Daldarix.Common.Base.Collections
{
    public class ThreadSafeOrderedDictionary<TKey, TValue>
    {
        private readonly object syncObj = new object();
        private readonly OrderedDictionary internalDictionary = new OrderedDictionary();

        public void Add(TKey key, TValue value)
        {
            lock (syncObj)
            {
                internalDictionary.Add(key, value);
            }
        }

        /// <summary>
        /// Contains is checked first so that the return value tells the caller whether anything was
        /// removed, since OrderedDictionary.Remove returns nothing.
        /// </summary>
        public bool Remove(TKey key)
        {
            bool returnVal = false;
            lock (syncObj)
            {
                if (internalDictionary.Contains(key))
                {
                    internalDictionary.Remove(key);
                    returnVal = true;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// value is preset to default so the out parameter is assigned even when the key is
        /// missing.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (syncObj)
            {
                value = default(TValue);

                bool valueFound = internalDictionary.Contains(key);
                if (valueFound)
                {
                    value = (TValue)internalDictionary[key];
                }

                return valueFound;
            }
        }

        /// <summary>
        /// Yields the value at position 0, the earliest surviving entry, or default(TValue) when
        /// the collection is empty.
        /// </summary>
        public TValue TryGetValue()
        {
            lock (syncObj)
            {
                var result = from TValue val
                             in internalDictionary.Values
                             select val;

                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// Pops the front entry: it reads the first value, then RemoveAt(0) deletes that same
        /// position, giving first-in, first-out behavior for entries added with Add.
        /// </summary>
        public bool TryPopValue(out TValue value)
        {
            lock (syncObj)
            {
                value = default(TValue);

                if (internalDictionary.Values.Count <= 0)
                {
                    return false;
                }

                var result = from TValue val
                             in internalDictionary.Values
                             select val;

                value = result.FirstOrDefault();

                internalDictionary.RemoveAt(0);

                return true;
            }
        }

        public bool TryPopValue(TKey key, out TValue value)
        {
            lock (syncObj)
            {
                value = default(TValue);

                bool valueFound = internalDictionary.Contains(key);

                if (valueFound)
                {
                    value = (TValue)internalDictionary[key];
                    internalDictionary.Remove(key);
                }

                return valueFound;
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (syncObj)
            {
                return internalDictionary.Contains(key);
            }
        }

        /// <summary>
        /// Linear scan comparing each stored value through value.Equals.
        /// </summary>
        public bool ContainsValue(TValue value)
        {
            lock (syncObj)
            {
                var result = from val in internalDictionary.Values.Cast<TValue>() where value.Equals(val) select val;

                return result.ToList().Count > 0;
            }
        }

        public int Count
        {
            get
            {
                lock (syncObj)
                {
                    return internalDictionary.Count;
                }
            }
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                lock (syncObj)
                {
                    var result = from TKey keys
                                 in internalDictionary.Keys
                                 select keys;

                    return result;
                }
            }
        }

        /// <summary>
        /// Snapshot into a plain Dictionary, which does not promise to keep this collection's
        /// ordering.
        /// </summary>
        public Dictionary<TKey, TValue> Clone()
        {
            Dictionary<TKey, TValue> clone = new Dictionary<TKey, TValue>();

            lock (syncObj)
            {
                foreach (TKey key in internalDictionary.Keys)
                {
                    clone.Add(key, (TValue)internalDictionary[key]);
                }
            }

            return clone;
        }

        public void Clear()
        {
            lock (syncObj)
            {
                internalDictionary.Clear();
            }
        }

        /// <summary>
        /// Reorders only the keys named in orderedKeys. Walking the current order, an unlisted key
        /// keeps its slot, and each slot held by a listed key is filled with the next listed key
        /// present here. Example: keys a, b, c, d with orderedKeys [d, b] become a, d, c, b. A null
        /// list, or one with fewer than two keys, returns without change.
        /// </summary>
        public void UpdateOrder(IList<TKey> orderedKeys)
        {
            if (orderedKeys == null || orderedKeys.Count() <= 1)
                return;

            OrderedDictionary clonedDictionary = new OrderedDictionary();
            int i = 0;

            lock (syncObj)
            {
                foreach (TKey key in internalDictionary.Keys)
                {
                    if (orderedKeys.Contains(key))
                    {
                        if (i < orderedKeys.Count)
                        {
                            TKey newKey = orderedKeys[i];

                            bool skipToNext = false;
                            // Skips listed keys that are not in the collection, so each filled
                            // slot receives a key that exists.
                            while (!internalDictionary.Contains(newKey))
                            {
                                i = i + 1;

                                if (i >= orderedKeys.Count)
                                {
                                    skipToNext = true;
                                    break;
                                }

                                newKey = orderedKeys[i];
                            }

                            if (!skipToNext)
                            {
                                clonedDictionary.Add(newKey, internalDictionary[newKey]);

                                i = i + 1;
                            }
                        }
                        else
                        {
                            //Ignore the rest of the keys in the list, since the size of the list which limits the number of reorders is obviously limited.
                        }
                    }
                    else
                    {
                        clonedDictionary.Add(key, internalDictionary[key]);
                    }
                }

                // Contents are swapped by clearing and re-adding from the copy; because this stays
                // inside the lock, other callers never see the emptied state.
                internalDictionary.Clear();

                foreach (DictionaryEntry s in clonedDictionary)
                {
                    internalDictionary.Add(s.Key, s.Value);
                }
            }
        }

        /// <summary>
        /// Replaces the value in place, keeping the entry's position; a missing key throws instead
        /// of being appended.
        /// </summary>
        public void UpdateValue(TKey key, TValue updatedValue)
        {
            lock (syncObj)
            {
                if (!internalDictionary.Contains(key))
                    throw new KeyNotFoundException();

                internalDictionary[key] = updatedValue;
            }
        }
    }
}
