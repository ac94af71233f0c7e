/*
 * Lets a node menu optionally carry expand-all and collapse-all entries. ShowTreeViewOptions adds
 * or removes them, and the non-null item fields serve as the flag.
 */
using System.Windows.Controls;
using Daldarix.UI.Commands;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// A node menu that, shown from the tree view, also expands and collapses the tree.
    /// </summary>
    public abstract class TreeViewCommandContextMenu : CommandContextMenu
    {
        private MenuItem expandAll;
        private MenuItem collapseAll;

        public bool ShowTreeViewOptions
        {
            get { return expandAll != null; }
            set
            {
                // Setting the current value again does nothing, so the entries are never added
                // twice or removed when absent.
                if (value == ShowTreeViewOptions)
                {
                    return;
                }
                if (value)
                {
                    // Appended after whatever the derived constructor added, so these entries end
                    // the menu.
                    expandAll = AddCommand(ModelCommands.ExpandAll);
                    collapseAll = AddCommand(ModelCommands.CollapseAll);
                }
                else
                {
                    Items.Remove(expandAll);
                    Items.Remove(collapseAll);
                    expandAll = null;
                    collapseAll = null;
                }
            }
        }
    }
}
