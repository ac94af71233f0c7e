/*
 * An inventory part as an asset-backed data model that also implements IDrawState, exposing its
 * mesh construction info, mesh operations and mesh settings.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Project.Base;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IInventoryPartDataModel : IAssetHandleDataModel, IDrawState
    {
        MeshConstructionInfo MeshConstructionInfo { get; }
        MeshOperations MeshOperations { get; }
        MeshSettings MeshSettings { get; }
    }
}
