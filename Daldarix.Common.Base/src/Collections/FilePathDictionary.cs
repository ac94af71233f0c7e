/*
 * Wraps a Dictionary whose string keys compare by ordinal value ignoring case. Keys that differ
 * only in letter case, such as "Data/File.TXT" and "data/file.txt", refer to one entry. Every
 * member forwards to that inner dictionary. Keys are not otherwise normalised, so different
 * separators or relative segments still make distinct keys.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Collections
{
    public class FilePathDictionary<T> : IDictionary<string, T>
    {
		/// <summary>
		/// OrdinalIgnoreCase compares characters without culture rules; a null key makes the inner
		/// dictionary throw.
		/// </summary>
		private readonly Dictionary<string, T> baseDictionary = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

		public FilePathDictionary()
        {
        }

        public void Add(string key, T value)
        {
            baseDictionary.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return baseDictionary.ContainsKey(key);
        }

        public ICollection<string> Keys => baseDictionary.Keys;

        public bool Remove(string key)
        {
            return baseDictionary.Remove(key);
        }

        public bool TryGetValue(string key, out T value)
        {
            return baseDictionary.TryGetValue(key, out value);
        }

        public ICollection<T> Values => baseDictionary.Values;

        public T this[string key] {
            get => baseDictionary[key];

            set => baseDictionary[key] = value;
        }

        public void Add(KeyValuePair<string, T> item)
        {
            baseDictionary.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            baseDictionary.Clear();
        }

        public bool Contains(KeyValuePair<string, T> item)
        {
            // Only the key is checked; the value in item is ignored.
            return baseDictionary.ContainsKey(item.Key);
        }

        public void CopyTo(KeyValuePair<string, T>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, T>>)baseDictionary).CopyTo(array, arrayIndex);
        }

        public int Count => baseDictionary.Count;

        public bool IsReadOnly => false;

        public bool Remove(KeyValuePair<string, T> item)
        {
            // Because Contains ignores the value, a pair with a matching key but a different value
            // still removes that entry.
            if (Contains(item))
            {
                return baseDictionary.Remove(item.Key);
            }

            return false;
        }

        public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, T>> GetEnumerator()
        {
            return baseDictionary.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return baseDictionary.GetEnumerator();
        }
    }
}
