/*
 * Builds the model tree's background menu. Import comes first, then a Create submenu with one item
 * per primitive command, then paste. After a separator come the tree-wide commands: show all,
 * expand all, collapse all and building all thumbnails.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.LocalizationResources.ContextMenuResources;
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of the model tree's background: import, the primitives to create, and the
    /// tree's show, expand and collapse commands.
    /// </summary>
    public class ModelPaletteContextMenu : CommandContextMenu
    {
        public ModelPaletteContextMenu()
        {
            AddCommand(ModelCommands.Import);
            // The primitives go into one submenu, whose header comes from the localized resources.
            var create = new MenuItem { Header = ContextMenuResource.CM_Create };
            foreach (ICommand command in new ICommand[]
            {
                ModelCommands.CreateArc, ModelCommands.CreateArrow, ModelCommands.CreateBox, ModelCommands.CreateCircle,
                ModelCommands.CreateCone, ModelCommands.CreateCube, ModelCommands.CreateCylinder, ModelCommands.CreateLine,
                ModelCommands.CreateLineSquare, ModelCommands.CreateGrid, ModelCommands.CreateGumdrop, ModelCommands.CreateRoundGumdrop,
                ModelCommands.CreateOpenCylinder, ModelCommands.CreateOpenBox, ModelCommands.CreateSphere, ModelCommands.CreateTorus,
                ModelCommands.CreateTube, ModelCommands.CreatePlane, ModelCommands.CreatePlaneHighTes, ModelCommands.CreateWall,
                ModelCommands.CreateWallHighTes
            })
            {
                // Only Command is set, so WPF takes each item's header from the command when it is
                // a RoutedUICommand.
                create.Items.Add(new MenuItem { Command = command });
            }
            // Added right after Import, so the submenu is the second entry.
            Items.Add(create);
            AddCommand(ApplicationCommands.Paste);
            AddSeparator();
            AddCommand(ModelCommands.ShowAllModelsAndParts);
            AddCommand(ModelCommands.ExpandAll);
            AddCommand(ModelCommands.CollapseAll);
            AddCommand(ThumbnailCommands.BuildAllModelAndPartsThumbnails);
        }
    }
}
