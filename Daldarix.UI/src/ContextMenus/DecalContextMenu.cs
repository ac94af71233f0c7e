using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of a decal node.
    /// </summary>
    public class DecalContextMenu : CommandContextMenu
    {
        public DecalContextMenu()
        {
            AddCommand(DecalCommands.DecalJumpToMaterial);
            AddCommand(DecalCommands.DecalReload);
            AddCommand(DecalCommands.ExportDecal);
            AddEditCommands();
        }
    }
}
