/*
 * Creates the main window and attaches the command handlers when the object builder finishes
 * building this controller, and detaches them when the builder tears it down. OnBuiltUp must run
 * before ShowWindow, because Window stays null until then.
 */
using System.Windows.Threading;
using Microsoft.Practices.ObjectBuilder;

namespace Boost.NordaTor
{
    public class BoostNordaTorController : DispatcherObject, IBoostNordaTorController, IBuilderAware
    {
        private readonly IBoostSettings boostSettings;
        private readonly IHubManager hubManager;
        private readonly BoostMainViewModel mainViewModel;
        private readonly BoostCommandHandlers boostCommandHandlers;

        /// <summary>
        /// Set in OnBuiltUp and also installed as the application's MainWindow, which is the window
        /// the window commands in BoostCommandHandlers act on.
        /// </summary>
        public BoostMainWindow Window { get; private set; }

        #region Construction

        public BoostNordaTorController(BoostMainViewModel mainViewModel, IBoostSettings boostSettings, IHubManager hubManager,
                                       BoostCommandHandlers boostCommandHandlers)
        {
            this.mainViewModel = mainViewModel;
            this.boostSettings = boostSettings;
            this.hubManager = hubManager;
            this.boostCommandHandlers = boostCommandHandlers;
        }

        #endregion

        #region IBuilderAware Members

        public void OnBuiltUp(string id)
        {
            // Workaround for pinning issues where the host application doesn't identify itself properly.
            System.Windows.Application.Current.MainWindow = Window = new BoostMainWindow { DataContext = mainViewModel };

            // The same bindings are attached to the window, the taskbar icon and the icon's
            // context menu, so a command raised from any of the three finds a handler.
            boostCommandHandlers.AttachCommandBindings(Window);

            // Attach command bindings to the task bar icon and its context menu
            var taskBarIcon = System.Windows.Application.Current.FindResource("NotifyIcon") as Hardcodet.Wpf.TaskbarNotification.TaskbarIcon;
            // FindResource throws when the key is missing, so this check only covers a resource
            // that exists but is not a TaskbarIcon.
            if (taskBarIcon != null)
            {
                boostCommandHandlers.AttachCommandBindings(taskBarIcon);
                boostCommandHandlers.AttachCommandBindings(taskBarIcon.ContextMenu);
            }
        }

        public void OnTearingDown()
        {
            // Mirrors OnBuiltUp in the same order, so the handlers stop answering commands from
            // these three elements.
            boostCommandHandlers.DetachCommandBindings(Window);

            // Detach command bindings on the task bar icon and its context menu
            var taskBarIcon = System.Windows.Application.Current.FindResource("NotifyIcon") as Hardcodet.Wpf.TaskbarNotification.TaskbarIcon;
            if (taskBarIcon != null)
            {
                boostCommandHandlers.DetachCommandBindings(taskBarIcon);
                boostCommandHandlers.DetachCommandBindings(taskBarIcon.ContextMenu);
            }
        }

        #endregion

        #region Public methods

        public void ShowWindow()
        {
            // Activate after Show brings a window that was hidden to the taskbar back to the
            // foreground.
            Window.Show();
            Window.Activate();
        }

        #endregion
    
    }
}
