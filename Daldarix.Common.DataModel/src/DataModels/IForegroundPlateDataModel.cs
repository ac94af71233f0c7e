/*
 * Foreground plate settings: a texture, its FrontplateScale and texture operations, like the
 * background plate but without camera, fill or live-update members.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IForegroundPlateDataModel : IBaseDataModel
    {
        IInventoryTextureDataModel Texture { get; }
        Float2 FrontplateScale { get; }
        TextureOperations TextureOperations { get; }
    }
}
