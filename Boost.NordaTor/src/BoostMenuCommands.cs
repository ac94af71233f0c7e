/*
 * Declares the routed UI commands used by the application's menus and taskbar icon. Each command
 * is one static instance carrying localized display text from a resource class, a command name,
 * and this class as its owner type. BoostCommandHandlers binds each instance to its handler, and
 * WPF routes an invocation to the element whose command bindings handle that instance.
 */
using System.Windows.Input;
using Daldarix.LocalizationResources.BoostResources;
using Daldarix.LocalizationResources.UICommandResources;

namespace Boost.NordaTor
{
    /// <summary>
    /// The fields are static readonly so that every binding and every reference share the same
    /// command object. WPF matches command bindings by instance, so a newly created command with
    /// the same name would not reach these handlers.
    /// </summary>
    public static class BoostMenuCommands
    {
        // Program specific commands
        public static readonly RoutedCommand CancelRender = new RoutedUICommand(
            BoostResource.BSDS_CancelRender, "CancelRender", typeof(BoostMenuCommands));

        public static readonly RoutedCommand DisableNode = new RoutedUICommand(
            BoostResource.BSDS_DisableNode, "DisableNode", typeof(BoostMenuCommands));

        public static readonly RoutedCommand EnableNode = new RoutedUICommand(
            BoostResource.BSDS_EnableNode, "EnableNode", typeof(BoostMenuCommands));

        public static readonly RoutedCommand OpenHistory = new RoutedUICommand(
            BoostResource.BSDS_History, "OpenHistory", typeof(BoostMenuCommands));

        public static readonly RoutedCommand OpenSettings = new RoutedUICommand(
            BoostResource.BSDS_Settings, "OpenSettings", typeof(BoostMenuCommands));
        
        public static readonly RoutedCommand HideToTaskbar = new RoutedUICommand(
            BoostResource.BSDS_HideToToolbar, "HideToTaskbar", typeof(BoostMenuCommands));
    
        public static readonly RoutedCommand ShowWindow = new RoutedUICommand(
            BoostResource.BSDS_ShowWindow, "ShowWindow", typeof(BoostMenuCommands));
        
        public static readonly RoutedCommand Exit = new RoutedUICommand(
            BoostResource.BSDS_Exit, "Exit", typeof(BoostMenuCommands));

        // Help commands
        public static readonly RoutedCommand OpenBoostHelp = new RoutedUICommand(
            UICommandResource.BoostCommands_Open_Boost_Help_Command, "OpenBoostHelp", typeof(BoostMenuCommands));

        // License commands
        public static readonly RoutedCommand CheckForUpdates = new RoutedUICommand(
            UICommandResource.MainCommands_Check_For_Updates_Command, "CheckForUpdates", typeof (BoostMenuCommands));

        /// <summary>
        /// Release notes, What's New and About take their text from the shared UI command
        /// resources. The program-specific commands above take theirs from the Boost resources.
        /// </summary>
        public static readonly RoutedCommand ShowReleaseNotes = new RoutedUICommand(
            UICommandResource.MainCommands_Show_Release_Notes_Command, "ShowReleaseNotes", typeof(BoostMenuCommands));

        public static readonly RoutedCommand ShowWhatsNew = new RoutedUICommand(
            UICommandResource.MainCommands_Show_Whats_New_Command, "ShowWhatsNew", typeof(BoostMenuCommands));

        public static readonly RoutedCommand OpenAboutBoost = new RoutedUICommand(
            UICommandResource.BoostCommands_Open_About_Boost_Command, "OpenAboutBoost", typeof(BoostMenuCommands));

        public static readonly RoutedCommand ActivateLicense = new RoutedUICommand(
            UICommandResource.MainCommands_Check_For_Updates_Command, "CheckForUpdates", typeof(BoostMenuCommands));

        public static readonly RoutedCommand DeactivateLicense = new RoutedUICommand(
            UICommandResource.MainCommands_Check_For_Updates_Command, "CheckForUpdates", typeof(BoostMenuCommands));

        /// <summary>
        /// The name passed here differs from the field name. That string is what RoutedCommand.Name
        /// reports, while bindings match on the field's instance.
        /// </summary>
        public static readonly RoutedCommand ShowNetworkLicenseManager = new RoutedUICommand(
            UICommandResource.MainCommands_Show_Network_License_Manager_Command, "ShowSolidNetWorkLicenseManager", typeof(BoostMenuCommands));

        public static readonly RoutedCommand OnlineLicenseLogin = new RoutedUICommand(
            UICommandResource.MainCommands_Online_License_Login_Command, "Login", typeof(BoostMenuCommands));

        public static readonly RoutedCommand OnlineLicenseLogoff = new RoutedUICommand(
            UICommandResource.MainCommands_Online_License_Logoff_Command, "Logout", typeof(BoostMenuCommands));

        /// <summary>
        /// The online licensing commands count as executable whenever they are reached, because
        /// their bindings have no CanExecute handler.
        /// </summary>
        public static readonly RoutedCommand OnlineLicenseTakeLicenseOffline = new RoutedUICommand(
            UICommandResource.MainCommands_Online_License_TakeLicenseOffline_Command, "TakeLicenseOffline",
            typeof(BoostMenuCommands));
   }
}
