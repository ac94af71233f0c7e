/*
 * Maps keys to values held only through WeakReference, so an entry disappears once its value is
 * garbage collected. A stored null is replaced by a shared sentinel object, which stays reachable,
 * and is read back as default(TValue). Dead entries are removed lazily by the indexer,
 * TryGetValue, Count and Values, while ContainsKey only tests liveness.
 */
using System;
using System.Collections.Generic;
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
    public class WeakDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, WeakReference> items = new Dictionary<TKey, WeakReference>();
        /// <summary>
        /// The sentinel is static and therefore always strongly reachable. A weak reference to it
        /// never dies, so a key added with a null value stays present.
        /// </summary>
        private static readonly object nullValue = new Object();

        public TValue this[TKey key]
        {
            get { return this.Get(key); }
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an absent key, but returns default(TValue)
        /// for a collected value. It therefore cannot tell a collected value from a stored null.
        /// </summary>
        private TValue Get(TKey key)
        {
            WeakReference wr;
            if (items.TryGetValue(key, out wr))
                return ProcessResult(key, wr);
            
            throw new KeyNotFoundException();
        }

        private TValue ProcessResult(TKey key, WeakReference weakRef)
        {
            // Target is read once into a local, which keeps the object alive through the checks
            // and the cast below.
            object target = weakRef.Target;
            if (target == null)
            {
                // A collected value removes its entry, so the next lookup of this key throws.
                this.items.Remove(key);
                return default(TValue);
            }

            if (target == nullValue)
            {
                return default(TValue);
            }

            return (TValue)target;
        }

        public void Add(TKey key, TValue value)
        {
            // Both the null check and the duplicate check run before anything is written.
            if (key == null)
                throw new ArgumentNullException("key");

            // A key with a dead reference counts as absent, and its stale entry is replaced.
            if (this.ContainsKey(key))
                throw new ArgumentException("Dictionary already contains key");

            // Assigning through the indexer overwrites a stale dead entry for this key, where
            // Dictionary.Add would throw.
            items[key] = CreateWeakRef(value);
        }

        public bool ContainsKey(TKey key)
        {
            WeakReference wr;
            // A stored null counts as alive, so ContainsKey returns true for it. Dead entries are
            // reported absent but not removed.
            return (this.items.TryGetValue(key, out wr) && wr.IsAlive);
        }

        /// <summary>
        /// Returns true with default(TValue) for a stored null. A collected value returns false and
        /// removes the entry.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            value = default(TValue);

            WeakReference wr;
            if (items.TryGetValue(key, out wr))
            {
                object target = wr.Target;

                if (target == null)
                {
                    items.Remove(key);
                    return false;
                }

                if (target == nullValue)
                {
                    return true;
                }

                value = (TValue)target;
                return true;
            }

            return false;
        }

        public int Count
        {
            get { return this.GetCount(); }
        }

        private int GetCount()
        {
            // Dead keys are gathered first and removed afterwards, because a Dictionary cannot be
            // modified while it is being enumerated.
            List<TKey> removeMe = new List<TKey>();
            foreach (KeyValuePair<TKey, WeakReference> kvp in items)
            {
                if (kvp.Value.Target == null)
                {
                    removeMe.Add(kvp.Key);
                }
            }

            foreach (TKey key in removeMe)
            {
                items.Remove(key);
            }

            // The count can drop again at any time as the collector runs, so it holds only at the
            // moment it is read.
            return items.Count;
        }

        public IEnumerable<TValue> Values
        {
            get
            {
                // The returned list is a snapshot holding strong references, so the listed values
                // stay alive while the caller keeps the list.
                List<TValue> values = new List<TValue>();
                List<TKey> removeMe = new List<TKey>();

                foreach (KeyValuePair<TKey, WeakReference> kvp in items)
                {
                    object target = kvp.Value.Target;
                    if (target == null)
                    {
                        removeMe.Add(kvp.Key);
                    }
                    else
                    {
                        // Target is read once; a stored null comes back as default(TValue).
                        values.Add(target == nullValue ? default(TValue) : (TValue)target);
                    }
                }

                foreach (TKey key in removeMe)
                {
                    this.items.Remove(key);
                }

                return values;
            }
        }

        private WeakReference CreateWeakRef(object value)
        {
            // A null value is swapped for the sentinel, so that a null weak target always means
            // "collected".
            if (value == null)
                value = nullValue;

            return new WeakReference(value);
        }
    }
}
