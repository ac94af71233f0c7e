using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class ListExtensions
    {
        /// <summary>
        /// Indexes the list on each step, so items added or removed while iterating change what is
        /// yielded rather than throwing.
        /// </summary>
        public static IEnumerable<T> Iterate<T>(this IList<T> items,
                                                bool backwards = false)
        {
            if (backwards)
            {
                for (var i = items.Count - 1;
                     i >= 0;
                     --i)
                {
                    yield return items[i];
                }
            }
            else
            {
                for (var i = 0;
                     i < items.Count;
                     ++i)
                {
                    yield return items[i];
                }
            }
        }

        public static IEnumerable<T> Iterate<T>(this IEnumerable<T> items,
                                                bool backwards = false)
        {
            // Copies the sequence first so the backwards walk can index it; the source is
            // enumerated once, in full.
            var list = items.ToList();
            return list.Iterate(backwards);
        }

        public static IEnumerator<T> GetEnumeratorFrom<T>(this IList<T> items,
                                                          T item)
        {
            // Equality follows IndexOf, so with duplicates the enumerator is positioned at the
            // first match.
            var index = items.IndexOf(item);
            var enumerator = items.GetEnumerator();
            // Returns null, not an empty enumerator, when the item is absent; callers must check.
            if (index < 0)
            {
                return null;
            }
            // Advances index + 1 times so Current is the found item itself, not the one before it.
            // Example: index 2 means three MoveNext calls.
            for (var i = 0; i <= index; i++)
            {
                enumerator.MoveNext();
            }
            return enumerator;
        }

        public static IEnumerator<T> GetEnumeratorFrom<T>(this IEnumerable<T> items,
                                                          T item)
        {
            var list = items.ToList();
            return list.GetEnumeratorFrom(item);
        }

        /// <summary>
        /// Extension method for a List. Adds a value to the list if it is unique and
        /// returns its position in the list.
        /// </summary>
        /// <typeparam name="T">Value type, T of the List.</typeparam>
        /// <param name="self">List.</param>
        /// <param name="val">New Value.</param>
        /// <returns>Position of (new) value.</returns>
        public static int AddUnique<T>(this List<T> self, T val)
        {
            // Calls Equals on each element, so a null element in the list throws
            // NullReferenceException.
            var existingIndex = self.FindIndex(arg => arg.Equals(val));
            if (existingIndex >= 0)
            {
                // value exists, return existing index.
                return existingIndex;
            }
            else
            {
                // add new value and return it's index.
                self.Add(val);
                return self.Count - 1;
            }
        }

        /// <summary>
        /// Extension method for a List. Adds only "unique" values to the list
        /// as defined by <see cref="AddUnique{T}(List{T}, T)" />.
        /// </summary>
        /// <typeparam name="T">Value type, T of the List.</typeparam>
        /// <param name="self">List.</param>
        /// <param name="vals">New Values.</param>
        public static void AddUniqueRange<T>(this List<T> self, IList<T> vals)
        {
            // Duplicates within vals are also collapsed, since each one is checked against the
            // growing list.
            for (var i = 0; i < vals.Count(); i++)
            {
                self.AddUnique(vals[ i ]);
            }
        }
    }
}
