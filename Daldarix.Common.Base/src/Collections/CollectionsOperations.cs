using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Base.Collections
{
    /// <summary>
    ///     Utility for getting differences in list, used in list-based undo
    /// </summary>
    public static class CollectionsOperations
    {
        /// <summary>
        ///     Chceks if list has identical items or not and returns the result.
        /// </summary>
        /// <typeparam name="T">List type</typeparam>
        /// <param name="listA">List A</param>
        /// <param name="listB">List B</param>
        /// <returns>If list has identical items returns true, else false</returns>
        public static bool ContainsIdenticalItems<T>(this ICollection<T> listA, ICollection<T> listB)
        {
            // Only membership is compared, not multiplicity; [1, 1, 2] and [1, 2, 2] count as
            // identical because each item of A is found in B and both counts are 3.
            if(listA.Count != listB.Count)
            {
                return false;
            }

            // We know both lists are same length now, only need to iterate one
            foreach(var item in listA)
            {
                // Contains on a list is a linear scan, so this costs O(n*m) for list inputs.
                if(!listB.Contains(item))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        ///     Finds the items that are different in both the lists. At the end of the function, this function populates the
        ///     itemsInAButNotB with items in list A, which are not part in list B. And so is for itemsInBButNotA
        /// </summary>
        /// <typeparam name="T">List type</typeparam>
        /// <param name="listA">List A</param>
        /// <param name="listB">List B</param>
        /// <param name="itemsInAButNotB">Items in listA but not listB</param>
        /// <param name="itemsInBButNotA">Items in listB but not listA</param>
        public static void GetDifferences<T>(ICollection<T> listA, ICollection<T> listB, out ICollection<T> itemsInAButNotB, out ICollection<T> itemsInBButNotA)
        {
            itemsInAButNotB = new List<T>();
            itemsInBButNotA = new List<T>();

            // Duplicates are kept; an item that appears twice in A and never in B is added twice.
            foreach(var item in listA)
            {
                if(!listB.Contains(item))
                {
                    itemsInAButNotB.Add(item);
                }
            }

            foreach(var item in listB)
            {
                if(!listA.Contains(item))
                {
                    itemsInBButNotA.Add(item);
                }
            }
        }

        /// <summary>
        /// Chunks the list in order; 10 items with a size of 4 gives chunks of 4, 4 and 2. A size
        /// of zero or less makes the loop never advance.
        /// </summary>
        public static IList<IList<T>> Split<T>(IList<T> list, int itemCountInSubList)
        {
            var subLists = new List<IList<T>>();
            for(var i = 0; i < list.Count; i += itemCountInSubList)
            {
                // The last chunk takes only what remains, so it can be shorter than the chunk
                // size.
                var streamSize = Math.Min(list.Count - i, itemCountInSubList);
                var subList = new List<T>(streamSize);
                for(var j = i; j < i + streamSize; j++)
                {
                    subList.Add(list[j]);
                }
                subLists.Add(subList);
            }

            return subLists;
        }
    }
}
