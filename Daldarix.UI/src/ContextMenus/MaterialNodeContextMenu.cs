/*
 * Builds the menu for one appearance node: applying, saving and refreshing textures, a thumbnail
 * build, then the shared edit commands added by the base menu.
 */
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of an appearance node.
    /// </summary>
    public class MaterialNodeContextMenu : CommandContextMenu
    {
        public MaterialNodeContextMenu()
        {
            AddCommand(MaterialCommands.ApplyMaterialToSelection);
            AddCommand(MaterialCommands.SaveToFile);
            AddCommand(MaterialCommands.RefreshMaterialTexturesFromDisk);
            AddCommand(ThumbnailCommands.BuildThumbnail);
            AddEditCommands();
        }
    }
}
