using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Service that knows how to build asset wrappers.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAssetWrapperBuilder
    {
        /// <summary>
        /// Determines whether this object can build asset wrappers for the given asset.
        /// </summary>
        /// <param name="asset">Asset framework object</param>
        /// <returns>True if asset wrapper can be built</returns>
        bool CanBuildAssetWrapper(object asset);

        /// <summary>
        /// Builds the asset wrapper for the given asset.
        /// </summary>
        /// <param name="dataModel">IAssetHandleDataModel used to hold asset wrapper information</param>
        /// <param name="asset">Asset framework object</param>
        IAssetWrapper BuildAssetWrapper(IAssetHandleDataModel dataModel, object asset, bool initSymmetryFromMesh = false);
    }
}
