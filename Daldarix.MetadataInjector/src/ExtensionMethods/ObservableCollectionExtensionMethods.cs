using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Daldarix.MetadataInjector.ExtensionMethods
{
    public static class ObservableCollectionExtensionMethods
    {
        /// <summary>
        /// Adds a range of items to the observable collection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="values"></param>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> values)
        {
            foreach (var v in values)
                collection.Add(v);
        }
    }
}
