using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// A context menu of command items; each item hands the menu's DataContext (the node the menu
    /// was built for) to its command as the parameter.
    /// </summary>
    public abstract class CommandContextMenu : ContextMenu
    {
        protected MenuItem AddCommand(ICommand command)
        {
            var item = new MenuItem { Command = command };
            item.SetBinding(MenuItem.CommandParameterProperty, new Binding());
            Items.Add(item);
            return item;
        }

        protected void AddSeparator()
        {
            Items.Add(new Separator());
        }

        protected void AddEditCommands()
        {
            AddSeparator();
            AddCommand(ApplicationCommands.Cut);
            AddCommand(ApplicationCommands.Copy);
            AddCommand(ApplicationCommands.Paste);
            AddCommand(Commands.MainCommands.Duplicate);
            AddCommand(ApplicationCommands.Delete);
        }
    }
}
