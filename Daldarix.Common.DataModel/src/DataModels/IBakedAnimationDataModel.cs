using System.Reflection;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// An animation whose samples are stored in an asset.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IBakedAnimationDataModel : IAnimationDataModel, ITimeFrameDataModel, IAnimationVisualizable, IAssetHandleDataModel
    {
    }
}
