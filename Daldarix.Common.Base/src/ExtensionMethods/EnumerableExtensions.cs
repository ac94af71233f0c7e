using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        public static Int32 FindIndex<T>(this IEnumerable<T> items, Func<T, Boolean> predicate)
        {
            // Throws for null input, unlike ForEach below which quietly does nothing.
            if (items == null) { throw new ArgumentNullException("items"); }
            if (predicate == null) { throw new ArgumentNullException("predicate"); }

            // Index counts positions in enumeration order; -1 means no match.
            var retVal = 0;
            foreach (var item in items)
            {
                if (predicate(item)) return retVal;
                retVal++;
            }
            return -1;
        }

        /// <summary>
        /// ForEach extension method for enumerable lists.
        /// </summary>
        /// <param name="items"> The enumerable item</param>
        /// <param name="action"> The action you want to perform</param>
        /// <typeparam name="T"> Type of item in list</typeparam>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            // A null sequence is treated as empty; a null action still throws on the first item.
            if (items == null) return;
            foreach (var item in items) { action(item); }
        }
    }
}
