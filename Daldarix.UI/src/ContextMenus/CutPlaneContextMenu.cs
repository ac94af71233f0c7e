namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of a cut plane node.
    /// </summary>
    public class CutPlaneContextMenu : CommandContextMenu
    {
        public CutPlaneContextMenu()
        {
            AddEditCommands();
        }
    }
}
