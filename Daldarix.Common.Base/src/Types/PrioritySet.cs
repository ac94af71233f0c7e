/*
 * Map from int priority to one item each, kept sorted by priority. It tracks the highest key in
 * maxpriority so GetTopActor can index it directly. HighestPriorityChanged is raised when the item
 * at the top priority is replaced, when a new higher priority is added, or when the top entry is
 * removed. Setting an existing priority replaces its item.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Types
{
    public class PrioritySet<T> where T : class
    {

        public event EventHandler HighestPriorityChanged;

        void OnHighestPriorityChanged()
        {
            if (HighestPriorityChanged != null)
                HighestPriorityChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// SortedList keeps keys ascending, so Values run from lowest to highest priority.
        /// </summary>
        private readonly SortedList<int, T> list = new SortedList<int, T>();
        /// <summary>
        /// -1 means empty; the first entry added to an empty set always becomes maxpriority.
        /// </summary>
        private int maxpriority = -1;

        public T GetTopActor()
        {
            if (list.Count == 0)
                return null;
            return list[maxpriority];
        }

        public List<T> GetTopDownList()
        {
            List<T> orderedlist = new List<T>();
            orderedlist.AddRange(list.Values);
            // Reversed so the highest priority comes first. For example, priorities 1, 5 and 3
            // yield the items for 5, 3, 1.
            orderedlist.Reverse();
            return orderedlist;
        }

        public void SetEntry(int priority, T actor)
        {
            if (HasEntry(priority))
            {
                // T is a class, so this compares references, and setting the same object again
                // raises no event.
                if (list[priority] != actor)
                {
                    list[priority] = actor;
                    if (priority == maxpriority)
                        OnHighestPriorityChanged();
                }
            }
            else
            {
                list.Add(priority, actor);
                // Adding a priority below the current top leaves maxpriority unchanged and raises
                // no event.
                if (list.Count == 1 || priority > maxpriority)
                {
                    maxpriority = priority;
                    OnHighestPriorityChanged();
                }
            }
        }

        public void RemoveEntry(int priority)
        {
            if (!HasEntry(priority))
                return;
            list.Remove(priority);
            // Removing the top entry rescans the keys and always raises the event, even if the set
            // is now empty.
            if (priority == maxpriority)
            {
                maxpriority = SearchForMaxPriority();
                OnHighestPriorityChanged();
            }
        }

        public bool HasEntry(int priority)
        {
            return list.ContainsKey(priority);
        }

        int SearchForMaxPriority()
        {
            // Returned unchanged when no keys remain.
            int currmax = -10000;
            foreach (int key in list.Keys)
            {
                if (key > currmax)
                    currmax = key;
            }
            return currmax;
        }
    }
}
