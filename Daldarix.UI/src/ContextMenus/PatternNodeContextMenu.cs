namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of a pattern node.
    /// </summary>
    public class PatternNodeContextMenu : CommandContextMenu
    {
        public PatternNodeContextMenu()
        {
            AddEditCommands();
        }
    }
}
