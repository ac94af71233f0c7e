/*
 * Connects the application's routed menu commands to the actions behind them. The constructor
 * stores its collaborators and registers one CommandBinding per BoostMenuCommands entry in the
 * inherited CommandBindings collection. BoostNordaTorController later attaches that collection to
 * the main window, the taskbar icon and the icon's context menu, so a command raised from any of
 * them reaches the same handler here. Render and node commands go to the hub manager or the
 * settings object, window commands act on the WPF main window, help commands open pages in the
 * default browser, and licensing commands go to the license controller. Exit, and a deactivation
 * that reports success, are the paths that end the application.
 */
using System.Windows;
using System.Windows.Input;
using Boost.Common;
using Boost.NordaTor.Controllers;
using Boost.NordaTor.Interfaces;
using Boost.NordaTor.UI;
using Boost.NordaTor.UI.About;
using Boost.NordaTor.UI.Settings;
using Daldarix.Common.AppFramework.CommandHandlers;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.PelbeTecWrapper;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Licensing.LicensingSolidworks;
using Daldarix.UI.Helpers;
using ICefApplication = Daldarix.Common.Interfaces.PelbeTecWrapper.ICefApplication;

namespace Boost.NordaTor
{
    /// <summary>
    /// Derives from CommandHandlersBase, which supplies the CommandBindings collection that the
    /// constructor fills.
    /// </summary>
    public class BoostCommandHandlers : CommandHandlersBase
    {
        #region Private Members

        private readonly IHubManager _hubManager;
        private readonly IBoostSettings _boostSettings;
        private readonly IBoostProductSettings _productSettings;
        private readonly ISharedApplicationSettings _sharedApplicationSettings;
        private readonly IBoostFileDialogManager _boostFileDialogManager;
        /// <summary>
        /// Target of every licensing and update command; DeactivateLicense also uses its boolean
        /// result to decide whether to shut down.
        /// </summary>
        private readonly SylerixLicenseController _licenseController;
        /// <summary>
        /// Only passed on to the About window controller; no other handler uses it.
        /// </summary>
        private readonly IMiscPluginManager<ICefApplication> _cefApplicationPlugin;

        #endregion

        #region Construction...

        /// <summary>
        /// The constructor for the BoostCommandHandlers
        /// </summary>
        /// <param name="boostSettings">The Boost settings</param>
        /// <param name="hubManager">The hub manager</param>
        /// <param name="productSettings">The product settings</param>
        /// <param name="sharedApplicationSettings">The shared application settings</param>
        /// <param name="boostFileDialogManager">The file dialog manager</param>
        /// <param name="licenseController">The license controller</param>
        public BoostCommandHandlers(IBoostSettings boostSettings,
            IHubManager hubManager,
            IBoostProductSettings productSettings,
            ISharedApplicationSettings sharedApplicationSettings,
            IBoostFileDialogManager boostFileDialogManager,
            SylerixLicenseController licenseController, IMiscPluginManager<ICefApplication> cefApplicationPlugin)
        {
            _boostSettings = boostSettings;
            _hubManager = hubManager;
            _productSettings = productSettings;
            _sharedApplicationSettings = sharedApplicationSettings;
            _boostFileDialogManager = boostFileDialogManager;
            _licenseController = licenseController;
            _cefApplicationPlugin = cefApplicationPlugin;

            // WPF enables or greys out a command according to its CanExecute handler. A binding
            // registered without one, such as most of those below, is treated as executable
            // whenever its Executed handler is reached.
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.CancelRender, CancelRender, CanCancelRender));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.DisableNode, DisableNode));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.EnableNode, EnableNode));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.OpenHistory, OpenHistory));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.OpenSettings, OpenSettings));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.HideToTaskbar, HideToTaskbar, CanHideToTaskbar));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.ShowWindow, ShowWindow, CanShowWindow));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.Exit, Exit));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.OpenBoostHelp, OpenBoostHelp));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.CheckForUpdates, CheckForUpdates));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.ShowReleaseNotes, ShowReleaseNotes));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.ShowWhatsNew, ShowWhatsNew));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.OpenAboutBoost, OpenAboutBoost));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.ActivateLicense, ActivateLicense));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.DeactivateLicense, DeactivateLicense));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.ShowNetworkLicenseManager, ShowNetworkLicenseManager));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.OnlineLicenseLogin, OnlineLicenseLogin));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.OnlineLicenseLogoff, OnlineLicenseLogoff));
            CommandBindings.Add(new CommandBinding(BoostMenuCommands.OnlineLicenseTakeLicenseOffline, OnlineLicenseTakeLicenseOffline));
        }

        #endregion

        private void CancelRender(object sender, ExecutedRoutedEventArgs e)
        {
            _hubManager.CancelRender();
        }

        /// <summary>
        /// Cancel is offered only while all three conditions hold: connected to the cluster, a
        /// render in progress, and cancellation allowed. The last flag is written by
        /// BoostHub.UpdateIsCancelEnabled. For example, if the hub is connected and rendering but
        /// IsCancelEnabled is false, the item stays disabled.
        /// </summary>
        private void CanCancelRender(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _hubManager.ClusterConnectionStatus == ClusterConnectionStatus.Connected &&
                           _hubManager.ClusterRenderingStatus == ClusterRenderingStatus.Rendering &&
                           _hubManager.IsCancelEnabled;
        }

        private void EnableNode(object sender, ExecutedRoutedEventArgs e)
        {
            // Enable and Disable only set the RenderEnabled flag; neither handler checks the
            // current value or contacts the hub manager.
            _boostSettings.RenderEnabled = true;
        }

        private void DisableNode(object sender, ExecutedRoutedEventArgs e)
        {
            _boostSettings.RenderEnabled = false;
        }

        private void OpenHistory(object sender, ExecutedRoutedEventArgs e)
        {
            // The history window comes from GetInstance with the hub manager rather than being
            // constructed here, and ShowOrActivateWindow is called on whatever it returns.
            BoostHistoryMenu.GetInstance(_hubManager).ShowOrActivateWindow();
        }

        private void OpenSettings(object sender, ExecutedRoutedEventArgs e)
        {
            // A new settings window and controller are created on every invocation, and the
            // settings, file dialog manager and hub manager are handed to that controller.
            var controller =
                new SettingsWindowController(new BoostSettingsWindow(), _boostSettings, _sharedApplicationSettings,
                                             _boostFileDialogManager, _hubManager);
            controller.ShowDialog();
        }

        private void HideToTaskbar(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Hide();
        }

        /// <summary>
        /// Hide and Show are kept mutually exclusive. Hiding is offered unless the main window is
        /// Hidden, and showing only when it is Hidden. A Collapsed main window therefore still
        /// offers Hide and does not offer Show.
        /// </summary>
        private void CanHideToTaskbar(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(System.Windows.Application.Current.MainWindow.Visibility == Visibility.Hidden);
        }

        private void ShowWindow(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Show();
        }

        private void CanShowWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = System.Windows.Application.Current.MainWindow.Visibility == Visibility.Hidden;
        }

        private void Exit(object sender, ExecutedRoutedEventArgs e)
        {
            // Dispose is called first and CanDispose is checked afterwards. The application shuts
            // down only when CanDispose then returns true; otherwise the command returns with the
            // process still running.
            _hubManager.Dispose();
            if (_hubManager.CanDispose())
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void OpenBoostHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // Builds a help address from the release year, a help-language name derived from the
            // current UI culture, and a fixed topic number. Process.Start then hands the address
            // to the shell, which opens it in the default browser.
            System.Diagnostics.Process.Start(string.Format("http://help.solidworks.com/Help.aspx?V={0}&L={1}&P=10&I={2}",
                                                            ProductVersionUtil.SolidworksReleaseYear,
                                                            LanguageSupportInfo.GetLanguageNameForHelp(
                                                                System.Globalization.CultureInfo.CurrentUICulture),
                                                            1020));
        }

        private void CheckForUpdates(object sender, ExecutedRoutedEventArgs e)
        {
            _licenseController.CheckForUpdates();
        }

        private void ShowReleaseNotes(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens a fixed page whose address has no version or language part.
            System.Diagnostics.Process.Start("http://www.solidworks.com/sw/support/Administration_guides/ServicePacks.html");
        }

        private void ShowWhatsNew(object sender, ExecutedRoutedEventArgs e)
        {
            // Follows the same pattern as OpenBoostHelp, but the address ends in a fixed page name
            // instead of a topic number.
            System.Diagnostics.Process.Start(string.Format("http://help.solidworks.com/Help.aspx?V={0}&L={1}&P=6&F=c_wn_visualize.htm",
                                                            ProductVersionUtil.SolidworksReleaseYear,
                                                            LanguageSupportInfo.GetLanguageNameForHelp(
                                                                System.Globalization.CultureInfo.CurrentUICulture)));
        }

        private void OpenAboutBoost(object sender, ExecutedRoutedEventArgs e)
        {
            // A new About window and controller are built on every invocation. Beyond the shared
            // settings, the controller receives the product settings and the CEF plugin manager.
            var controller = new AboutBoostWindowController(new AboutBoostWindow(), _productSettings, _sharedApplicationSettings, _cefApplicationPlugin);
            controller.ShowDialog();
        }

        private void ActivateLicense(object sender, ExecutedRoutedEventArgs e)
        {
            _licenseController.RunActivationWizard();
        }

        private void DeactivateLicense(object sender, ExecutedRoutedEventArgs e)
        {
            // Shutdown happens only when the deactivation wizard returns true. A false result
            // leaves the application running.
            if (_licenseController.RunDeactivationWizard())
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void ShowNetworkLicenseManager(object sender, ExecutedRoutedEventArgs e)
        {
            _licenseController.ShowSnlManager();
        }

        /// <summary>
        /// The online-license handlers add no checks of their own. Whether login, logoff or taking
        /// a license offline is possible is left entirely to the license controller.
        /// </summary>
        private void OnlineLicenseLogin(object sender, ExecutedRoutedEventArgs e)
        {
            _licenseController.Login();
        }

        private void OnlineLicenseLogoff(object sender, ExecutedRoutedEventArgs e)
        {
            _licenseController.Logoff();
        }

        private void OnlineLicenseTakeLicenseOffline(object sender, ExecutedRoutedEventArgs e)
        {
            _licenseController.TakeLicenseOffline();
        }
    }
}
