/*
 * Background plate settings: a texture with its BackplateScale and texture operations, a
 * FillBackground flag, a Camera reference, and the same live-update pair of flags as the
 * background.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IBackgroundPlateDataModel : IBaseDataModel
    {
        IInventoryTextureDataModel Texture { get; }
        Float2 BackplateScale { get; }
        bool FillBackground { get; }
        ICameraDataModel Camera { get; }
        TextureOperations TextureOperations { get; }

        bool CanBeLiveUpdated { get; }
        bool AutoUpdate { get; }
    }
}
