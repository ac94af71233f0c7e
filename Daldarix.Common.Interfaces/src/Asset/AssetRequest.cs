using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Progress;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// represents an assets of some kind to be loaded.
    /// 
    /// </summary>
    public interface IAssetHandle : ICloneable
    {
        /// <summary>
        /// guid of the interface to find it for the cache
        /// </summary>
        Guid Guid { get; set; }        
    }

    /// <summary>
    /// loads assets into memory
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAssetLoader
    {
        /// <summary>
        /// Loads a collection of asset requests.
        /// </summary>
        /// <param name="assetRequestQueue"></param>
        /// <param name="assetStore"></param>
        /// <param name="progressState"></param>
        /// <returns>A list of all the assets that have been loaded</returns>
        IDictionary<IAssetHandle, object> LoadAssets(
            ICollection<IAssetHandle> assetRequestQueue,
            IDataStore<IAssetHandle, object> assetStore,
            IProgressState progressState);
    }
}
