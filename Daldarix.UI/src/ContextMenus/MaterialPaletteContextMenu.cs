/*
 * Builds the appearance palette's background menu. Creating, loading, importing and pasting
 * appearances come first. A separator then sets off the whole-palette maintenance commands:
 * unifying duplicates, deleting unused items, refreshing textures and building all thumbnails.
 */
using System.Windows.Input;
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of the appearance palette's background, where no appearance was picked.
    /// </summary>
    public class MaterialPaletteContextMenu : CommandContextMenu
    {
        public MaterialPaletteContextMenu()
        {
            AddCommand(MaterialCommands.NewAppearance);
            AddCommand(MaterialCommands.Load);
            AddCommand(MaterialCommands.ImportAppearance);
            AddCommand(ApplicationCommands.Paste);
            AddSeparator();
            AddCommand(MaterialCommands.UnifyIdenticalMaterials);
            AddCommand(MaterialCommands.UnifyIdenticalTextures);
            AddCommand(MaterialCommands.DeleteAllUnusedMaterialsAndTextures);
            AddCommand(MaterialCommands.RefreshAllTexturesFromDisk);
            AddCommand(ThumbnailCommands.BuildAllMaterialThumbnails);
        }
    }
}
