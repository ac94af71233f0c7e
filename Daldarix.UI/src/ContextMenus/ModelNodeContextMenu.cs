/*
 * Builds the menu for one model node. It offers showing it alone, mating, disconnecting and
 * merging models, turntable add and remove, a thumbnail build, then the shared edit commands.
 */
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of a model node.
    /// </summary>
    public class ModelNodeContextMenu : TreeViewCommandContextMenu
    {
        public ModelNodeContextMenu()
        {
            AddCommand(ModelCommands.ShowOnly);
            AddCommand(ModelCommands.MateToModel);
            AddCommand(ModelCommands.DisconnectFromModel);
            AddCommand(ModelCommands.MergeModels);
            AddCommand(TurntablePresentationCommands.AddTurntable);
            AddCommand(TurntablePresentationCommands.RemoveTurntable);
            AddCommand(ThumbnailCommands.BuildThumbnail);
            AddEditCommands();
        }
    }
}
