/*
 * Holds two switches for mesh acquisition: whether cached NURBS data is used and whether work runs
 * in parallel.
 */
namespace Daldarix.Common.Import.Asset
{
    using Daldarix.Common.Graphics.Interfaces.Asset;

    public class ProcessedMeshAcquisitionStrategy : IAssetAcquisitionStrategy
    {
        public bool UseCachedNURBS { get; set; }

        public bool RunInParallel { get; set; }
    }
}
