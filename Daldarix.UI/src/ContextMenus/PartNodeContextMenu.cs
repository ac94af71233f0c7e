/*
 * Builds the menu for one part node: showing it alone, moving it to a new group, splitting,
 * creating and applying a new appearance, then the edit commands.
 */
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of a part node.
    /// </summary>
    public class PartNodeContextMenu : TreeViewCommandContextMenu
    {
        public PartNodeContextMenu()
        {
            AddCommand(ModelCommands.ShowOnly);
            AddCommand(ModelCommands.MovePartToNewGroup);
            AddCommand(ModelCommands.SelectPartToSplit);
            AddCommand(MaterialCommands.CreateNewAndApplyMaterialToSelection);
            AddEditCommands();
        }
    }
}
