using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Collections
{
    /// <summary>
    ///     Wrapper class around dictionary. VizModels have a property that is in a generic collection form. With a simple
    ///     List/array, it is difficult to enforce unique clone names, nor
    ///     retrieve the values. This classes serves as a way to retrieve / enforce constraints.
    /// </summary>
    public class VizCollection<T>
    {
        /// <summary>
        /// Item names are the dictionary keys, so they are unique and compared by ordinal string
        /// equality.
        /// </summary>
        private Dictionary<string, T> _items;

        /// <summary>
        ///     Wrapper class around dictionary. VizModels have a property that is in a generic collection form. With a simple
        ///     List/array, it is difficult to enforce unique clone names, nor
        ///     retrieve the values. This classes serves as a way to retrieve / enforce constraints.
        /// </summary>
        public VizCollection()
        {
            _items = new Dictionary<string, T>();
        }

        /// <summary>
        ///     Add the item to the collection. Noop if item already in collection.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="item"></param>
        /// <param name="logger"></param>
        public void Add(string name, T item, ILog logger = null)
        {
            // A null name is silently ignored because a Dictionary cannot hold a null key.
            if(name == null)
            {
                return;
            }

            if(_items.ContainsKey(name))
            {
                if(logger == null)
                {
                    // A logger is fetched only when a duplicate actually occurs, so the common
                    // path never touches LogManager.
                    logger = LogManager.GetLogger();
                }
                logger.WarnFormat("Collection already contains an entry with name : {0}", name);
                // The existing item is kept; the new one is dropped, not swapped in. Use Update to
                // replace it.
                return;
            }

            _items.Add(name, item);
        }

        /// <summary>
        ///     Updates an existing item in the collection. The collection will contain the item until it is removed.
        /// </summary>
        /// <param name="name">String name of the item you would like to add to the collection.</param>
        /// <param name="item">Item to add to the collection.</param>
        public void Update(string name, T item)
        {
            // Update never inserts; an unknown name is ignored, so use Add for new items.
            if(name == null || !_items.ContainsKey(name))
            {
                return;
            }

            _items[name] = item;
        }

        /// <summary>
        ///     Removes an item from the collection. Noop if item is not in collection.
        /// </summary>
        /// <param name="name">Item to remove.</param>
        public void Remove(string name)
        {
            if(name == null || !_items.ContainsKey(name))
            {
                return;
            }

            _items.Remove(name);
        }

        /// <summary>
        ///     Gets the specified item from the collection. Returns null if the item is not in the collection.
        /// </summary>
        /// <param name="name">Name of item to get.</param>
        /// <returns></returns>
        public T Get(string name)
        {
            // For a reference T a miss returns null; for a value T it returns default, which
            // cannot be told apart from a stored default.
            T result = default(T);
            if(name != null)
            {
                _items.TryGetValue(name, out result);
            }

            return result;
        }

        /// <summary>
        ///     Gets the matching the predicate from the collection. Returns null if the item is not in the collection.
        /// </summary>
        /// <param name="predicate">Predicate to search the collection items by</param>
        /// <returns></returns>
        public T Get(Func<T, bool> predicate)
        {
            // Dictionary value order is not defined, so when several items match, which one is
            // returned is not guaranteed.
            return _items.Values.FirstOrDefault(predicate);
        }

        /// <summary>
        ///     Indicates whether the item is in the collection.
        /// </summary>
        /// <param name="name">Item name</param>
        /// <returns></returns>
        public bool Has(string name)
        {
            // Unlike the other members, a null name is not guarded here, and ContainsKey throws
            // ArgumentNullException for it.
            return _items.ContainsKey(name);
        }

        /// <summary>
        ///     Clears the collection. This is basically a helper method for resetting the collection.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        ///     Gets a copy of the collection contents.
        /// </summary>
        public IList<T> Items
        {
            get
            {
                // A new list is built on each get, so changing it does not affect the collection.
                return _items.Values.ToList();
            }
        }
    }
}
