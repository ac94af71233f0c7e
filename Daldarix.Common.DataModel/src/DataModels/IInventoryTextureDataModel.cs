/*
 * Declares a texture data model that is both an asset handle and cloneable with GUIDs, with a
 * settable proxy image, read-only operations, settings and usage objects, and a transparency check
 * that takes a file name.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using System.Reflection;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Project.Nodes;
    using Exchange.Imaging.Types;

    [Obfuscation(Exclude = true)]
    public interface IInventoryTextureDataModel : IAssetHandleDataModel, ICloneableWithGuids
    {
        Image ProxyImage { get; set; }

        TextureOperations TextureOperations { get; }

        TextureSettings TextureSettings { get; }

        TextureUsage TextureUsage { get; }

        bool HasTransparency(string filename);
    }
}
