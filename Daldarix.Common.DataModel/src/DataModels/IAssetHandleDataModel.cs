/*
 * A data model backed by an asset, reached through its single AssetHandle property.
 */
using Daldarix.Common.Interfaces.Asset;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IAssetHandleDataModel : IBaseDataModel
    {
        IAssetHandle AssetHandle { get; }
    }
}
