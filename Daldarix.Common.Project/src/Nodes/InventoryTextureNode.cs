/*
 * Inventory entry for a texture, whose image asset handle is kept in a TextureConstructionInfo
 * created with the node.
 */
namespace Daldarix.Common.Project.Nodes
{
    using System;
    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.Interfaces.Asset;

    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class InventoryTextureNode : InventoryNode
    {
        #region Fields, Methods and Properties
        public TextureConstructionInfo TextureConstructionInfo { get; set; }
        public TextureUsage TextureUsage { get; set; }
        #endregion

        #region Constructor
        public InventoryTextureNode()
        {
            TextureConstructionInfo = new TextureConstructionInfo();
        }
        #endregion

        public IAssetHandle GetAssetHandle()
        {
            return TextureConstructionInfo.ImageHandle;
        }

        public void DeleteAssetHandle()
        {
            // Clears only the image handle; the construction info object stays, and GetAssetHandle
            // returns null afterwards.
            TextureConstructionInfo.ImageHandle = null;
        }
    }
}
