/*
 * Holds one imported data source so it can be reused for later retessellation, together with an
 * estimate of its memory size. StoreData replaces the held source when it is given a different
 * instance. It sizes the new source by summing mesh and NURBS byte estimates over all its node
 * data, and empties the cache instead if that sum exceeds MaxSizeBytes. RetrieveData returns the
 * held source only when it contains every requested node id, and otherwise returns null. Clear
 * resets both the source and the size.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Util;

namespace Daldarix.Common.Import.Data
{
    public class ImportDataCache
    {
        private static readonly ILog Log = LogManager.GetLogger();

        private IImportDataSource cachedImportDataSource;

        public ImportDataCache()
        {
            CurrentSizeBytes = 0;
            // With long.MaxValue as the limit, StoreData never clears on size until a caller
            // lowers MaxSizeBytes.
            MaxSizeBytes = long.MaxValue;
        }

        /// <summary>
        /// Estimated number of bytes of memory currently used by the cached data.
        /// </summary>
        public long CurrentSizeBytes { get; private set; }

        /// <summary>
        /// Max. number of bytes.
        /// </summary>
        public long MaxSizeBytes { get; set; }

        public void StoreData(IImportDataSource importedData)
        {
            // This is a reference comparison, so storing the instance already held skips the size
            // estimate and the log entirely.
            if (importedData != cachedImportDataSource)
            {
                var sizeEstimate = importedData.GetAllData().Sum(nodeData => nodeData.MeshData.EstimateBytes() + nodeData.NurbsSurfaceData.EstimateBytes());

                if (sizeEstimate > MaxSizeBytes)
                {
                    // 1.048576e6 is 1024 × 1024, so for example 2097152 bytes is logged as
                    // "2.00MB".
                    Log.Warn("Imported data is larger than maximum cache limit (" +
                        (sizeEstimate/1.048576e6).ToString("0.00") + "MB > " + (MaxSizeBytes/1.048576e6).ToString("0.00") +
                        "MB); clearing cache.");
                    Clear();
                    return;
                }

                cachedImportDataSource = importedData;
                CurrentSizeBytes = sizeEstimate;

                Log.Debug("Caching most recently imported data for future retessellation. Cache size = " +
                    (CurrentSizeBytes/1.048576e6).ToString("0.00") + "MB.");
            }
        }

        public IImportDataSource RetrieveData(IEnumerable<SceneNodeId> requestedNodeIds)
        {
            // An empty requestedNodeIds satisfies All, so any held source is returned for it.
            if (cachedImportDataSource == null || !requestedNodeIds.All(cachedImportDataSource.ContainsData))
            {
                return null;
            }
            return cachedImportDataSource;
        }

        public void Clear()
        {
            cachedImportDataSource = null;
            CurrentSizeBytes = 0;

            Log.Debug("Cache cleared.");
        }
    }
}
