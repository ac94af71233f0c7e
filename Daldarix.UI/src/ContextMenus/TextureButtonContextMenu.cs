using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of the texture button of a material channel.
    /// </summary>
    public class TextureButtonContextMenu : CommandContextMenu
    {
        public TextureButtonContextMenu()
        {
            AddCommand(MaterialCommands.RefreshTextureImageFromDisk);
            AddCommand(MaterialCommands.RemoveAnyTexture);
        }
    }
}
