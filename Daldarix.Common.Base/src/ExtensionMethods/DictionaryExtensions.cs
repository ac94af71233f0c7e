using System.Collections.Generic;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// True when both hold the same keys with equal values (by Equals).
        /// </summary>
        public static bool DictionaryEqual<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
        {
            if (ReferenceEquals(first, second)) return true;
            if (first == null || second == null || first.Count != second.Count) return false;

            foreach (var pair in first)
            {
                if (!second.TryGetValue(pair.Key, out var value) || !Equals(pair.Value, value))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the entries of source to target; a key both hold takes the source's value.
        /// </summary>
        public static void Merge<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            foreach (var pair in source)
            {
                target[pair.Key] = pair.Value;
            }
        }
    }
}
