using System.Windows;
using System.Windows.Input;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Commands that controls send to the application. BeginEditing and EndEditing bracket a
    /// continuous edit such as a drag, so the application can undo it in one step.
    /// </summary>
    public static class BasicCommands
    {
        public static readonly RoutedUICommand BeganEditingCommand =
            new RoutedUICommand("Began Editing", "BeganEditing", typeof(BasicCommands));

        public static readonly RoutedUICommand EndedEditingCommand =
            new RoutedUICommand("Ended Editing", "EndedEditing", typeof(BasicCommands));

        public static readonly RoutedUICommand DeselectAll =
            new RoutedUICommand(UICommandResource.BasicCommands_Deselect_All_Command, "DeselectAll", typeof(BasicCommands));

        public static readonly RoutedUICommand CopySettings =
            new RoutedUICommand("Copy Settings", "CopySettings", typeof(BasicCommands));

        public static readonly RoutedUICommand PasteSettings =
            new RoutedUICommand("Paste Settings", "PasteSettings", typeof(BasicCommands));

        public static void BeginEditing()
        {
            ExecuteOnMainWindow(BeganEditingCommand);
        }

        public static void EndEditing()
        {
            ExecuteOnMainWindow(EndedEditingCommand);
        }

        /// <summary>
        /// The application binds these commands on its main window; without one nothing happens.
        /// </summary>
        private static void ExecuteOnMainWindow(RoutedCommand command)
        {
            var target = Application.Current?.MainWindow;
            if (target != null && command.CanExecute(null, target))
            {
                command.Execute(null, target);
            }
        }
    }
}
