using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of the appearance of a part.
    /// </summary>
    public class PartMaterialContextMenu : CommandContextMenu
    {
        public PartMaterialContextMenu()
        {
            AddCommand(MaterialCommands.CreateNewAndApplyMaterialToSelection);
            AddCommand(MaterialCommands.ApplyMaterialToSelection);
        }
    }
}
