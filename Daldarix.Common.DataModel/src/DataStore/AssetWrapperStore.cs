/*
 * Holds the wrapper for each asset handle model in a dictionary. ItemUpdated or ItemFlushed is
 * raised after each change, so listeners see the new contents. Keys are compared with the models'
 * own equality, and nothing is written to disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;

namespace Daldarix.Common.DataModel.DataStore
{
    /// <summary>
    /// The asset wrappers built for a project's asset handle models, kept in memory only.
    /// </summary>
    public class AssetWrapperStore : IDataStore<IAssetHandleDataModel, IAssetWrapper>
    {
        private readonly Dictionary<IAssetHandleDataModel, IAssetWrapper> wrappers = new Dictionary<IAssetHandleDataModel, IAssetWrapper>();

        public event EventHandler<DataStoreEventArgs<IAssetHandleDataModel>> ItemUpdated;
        public event EventHandler<DataStoreEventArgs<IAssetHandleDataModel>> ItemFlushed;

        public bool CanStore(IAssetHandleDataModel key)
        {
            return key != null;
        }

        public bool ContainsKey(IAssetHandleDataModel key)
        {
            return key != null && wrappers.ContainsKey(key);
        }

        public IAssetWrapper GetValue(IAssetHandleDataModel key)
        {
            // Throws KeyNotFoundException for a key that is not stored, so check ContainsKey
            // first.
            return wrappers[key];
        }

        public void UpdateKey(IAssetHandleDataModel source, IAssetHandleDataModel target)
        {
            // Source is read first, so a missing source throws before anything changes. An
            // existing entry for target is overwritten. Listeners hear the flush of source before
            // the update of target.
            IAssetWrapper wrapper = wrappers[source];
            wrappers.Remove(source);
            wrappers[target] = wrapper;
            ItemFlushed?.Invoke(this, new DataStoreEventArgs<IAssetHandleDataModel> { Key = source });
            ItemUpdated?.Invoke(this, new DataStoreEventArgs<IAssetHandleDataModel> { Key = target });
        }

        public void UpdateValue(IAssetHandleDataModel key, IAssetWrapper value)
        {
            wrappers[key] = value;
            ItemUpdated?.Invoke(this, new DataStoreEventArgs<IAssetHandleDataModel> { Key = key });
        }

        public void Flush(IAssetHandleDataModel key)
        {
            // ItemFlushed is raised only when something was removed, so flushing an absent key is
            // silent.
            if (wrappers.Remove(key))
            {
                ItemFlushed?.Invoke(this, new DataStoreEventArgs<IAssetHandleDataModel> { Key = key });
            }
        }

        public void FlushAll()
        {
            FlushAllExcept(Enumerable.Empty<IAssetHandleDataModel>());
        }

        public void FlushAllExcept(IEnumerable<IAssetHandleDataModel> keys)
        {
            // ToList takes a snapshot of the keys, because Flush removes entries from the
            // dictionary during the loop and would otherwise break the enumeration.
            foreach (IAssetHandleDataModel key in wrappers.Keys.Except(keys).ToList())
            {
                Flush(key);
            }
        }
    }
}
