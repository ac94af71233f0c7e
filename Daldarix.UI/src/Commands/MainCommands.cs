/*
 * Defines the application's shared WPF routed commands as static fields, each pairing display
 * text, mostly read from resource class properties, with a name and an owner type. The commands
 * carry no behavior of their own. Menus, buttons and key bindings reference these instances, and a
 * window acts on one only where a CommandBinding for that instance decides whether it can run and
 * what it does. Every field is set once, in declaration order, when the class is first touched, so
 * each instance is shared by the whole application for its lifetime.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.UI.Commands
{
	/// <summary>
	/// Main application commands exposed globally for use in XAML
	/// </summary>
	[Obfuscation(Exclude=true)]
	public static class MainCommands
	{
		/// <summary>
		/// Text is read from the resource property during type initialization, so later changes to
		/// what that property returns never reach the command. The RoutedCommand constructor throws
		/// on an empty name or a null owner type, and any such throw here would surface as a
		/// TypeInitializationException on first use of any field, leaving the whole class unusable
		/// afterwards.
		/// </summary>
		public static readonly RoutedUICommand OpenProject = new RoutedUICommand(UICommandResource.MainCommands_Open_Project_Command, "OpenProject", typeof(MainCommands));
		/// <summary>
		/// The registered names OpenRecent and RemoveRecent are shorter than their field names, so
		/// code matching on Name must use these strings and not the field names.
		/// </summary>
		public static readonly RoutedUICommand OpenRecentDocument = new RoutedUICommand(UICommandResource.MainCommands_Open_Recent_Command, "OpenRecent", typeof(MainCommands));
        public static readonly RoutedUICommand RemoveRecentDocument = new RoutedUICommand(UICommandResource.MainCommands_Remove_Recent_Command, "RemoveRecent", typeof(MainCommands));
		/// <summary>
		/// Download, open and retry are distinct instances, and routing compares instances rather
		/// than names, so a binding for one never catches another and each needs its own handler.
		/// </summary>
		public static readonly RoutedUICommand DownloadSampleDocument = new RoutedUICommand(UICommandResource.Download_Sample_Command, "DownloadSample", typeof(MainCommands));
		public static readonly RoutedUICommand OpenSampleDocument = new RoutedUICommand(UICommandResource.Open_Sample_Command, "OpenSample", typeof(MainCommands));
		public static readonly RoutedUICommand RetryLoadSamplesAndRefresh = new RoutedUICommand(UICommandResource.Retry_LoadSamples_And_Refresh_Command, "RetryLoadSamplesAndRefresh", typeof(MainCommands)); 

		public static readonly RoutedUICommand OpenShareEmail = new RoutedUICommand(UICommandResource.Open_Sample_Command, "OpenShareEmail", typeof(MainCommands));
        public static readonly RoutedUICommand OpenBetaEmail = new RoutedUICommand(UICommandResource.Open_Beta_Email_Command, "OpenBetaEmail", typeof(MainCommands));

		/// <summary>
		/// Direction is carried by which of the two instances arrives, not by a parameter, so a
		/// handler bound to both must check the command it receives.
		/// </summary>
		public static readonly RoutedUICommand NextTipOfTheDay = new RoutedUICommand(UICommandResource.NextTipOfTheDay, "NextTipOfTheDay", typeof(MainCommands));
		public static readonly RoutedUICommand PreviousTipOfTheDay = new RoutedUICommand(UICommandResource.PreviousTipOfTheDay, "PreviousTipOfTheDay", typeof(MainCommands));

        /// <summary>
        /// This field is registered under the plural name ViewTutorials, so a lookup by Name has to
        /// use that spelling.
        /// </summary>
        public static readonly RoutedUICommand ViewTutorial = new RoutedUICommand(UICommandResource.ViewTutorials, "ViewTutorials", typeof(MainCommands));
        public static readonly RoutedUICommand NextTutorial = new RoutedUICommand(UICommandResource.Next_Tutorial, "NextTutorial", typeof(MainCommands));
        public static readonly RoutedUICommand PreviousTutorial = new RoutedUICommand(UICommandResource.Previouis_Tutorial, "PreviousTutorial", typeof(MainCommands));
        /// <summary>
        /// Text comes from the main window resource set rather than the command resources, as it
        /// also does for OpenDefaultOverride and SaveWithOptions further down.
        /// </summary>
        public static readonly RoutedUICommand OpenTutorialOverview = new RoutedUICommand(MainResource.MW_Help_VisualizeTutorials, "OpenTutorialOverview", typeof(MainCommands));

		/// <summary>
		/// Neither reimport command holds a model reference, so which model the specific variant
		/// reloads has to come from the command parameter or the handler's own state.
		/// </summary>
		public static readonly RoutedUICommand ReimportExisting = new RoutedUICommand(UICommandResource.MainCommands_Reload_from_sources_Command, "ReimportExisting", typeof (MainCommands));
		public static readonly RoutedUICommand ReimportSpecificModel = new RoutedUICommand(UICommandResource.MainCommands_Reload_specific_Model_from_Source_Command, "ReimportSpecificModel", typeof(MainCommands));
        /// <summary>
        /// Import, Exit, Screenshot, Render and Duplicate take their labels from the common
        /// resource set, so they follow that shared entry rather than a command-specific one.
        /// </summary>
        public static readonly RoutedUICommand Import = new RoutedUICommand(CommonResource.C_Import, "Import", typeof(MainCommands));
        public static readonly RoutedUICommand Export = new RoutedUICommand(UICommandResource.MainCommands_Export_Command, "Export", typeof(MainCommands));
        public static readonly RoutedUICommand ExportSelected = new RoutedUICommand(UICommandResource.MainCommands_Export_Selected_Command, "ExportSelected", typeof(MainCommands));
		public static readonly RoutedUICommand Exit = new RoutedUICommand(CommonResource.C_Exit, "Exit", typeof(MainCommands));
      
		/// <summary>
		/// The Command suffix on the field is dropped in the registered name ViewportDoubleClick.
		/// </summary>
		public static readonly RoutedUICommand ViewportDoubleClickCommand = new RoutedUICommand(UICommandResource.MainCommands_Viewport_Double_Click_Command, "ViewportDoubleClick", typeof(MainCommands));

		public static readonly RoutedUICommand ToggleAllowAllRenderingModes = new RoutedUICommand(UICommandResource.MainCommands_Toggle_Allow_All_Rendering_Modes_Command, "ToggleAllowAllRenderingModes", typeof(MainCommands));

        public static readonly RoutedUICommand RemoveUnreferencedItems = new RoutedUICommand(UICommandResource.MainCommands_Remove_All_Unreferenced_Items_Command, "RemoveUnreferencedItems", typeof(MainCommands));
        /// <summary>
        /// Showing the conversion dialog and converting the selection are separate instances, so
        /// CanExecute for one has no effect on the other.
        /// </summary>
        public static readonly RoutedUICommand ShowConvertAllLegacyAssetsDialog = new RoutedUICommand(UICommandResource.MainCommands_Show_Convert_All_Legacy_Assets_Command, "ShowConvertAllLegacyAssetsDialog", typeof(MainCommands));
        public static readonly RoutedUICommand ConvertSelectedLegacyAssets = new RoutedUICommand(UICommandResource.MainCommands_Convert_All_Legacy_Assets_Command, "ConvertSelectedLegacyAssets", typeof(MainCommands));

		public static readonly RoutedUICommand ShowReleaseNotes = new RoutedUICommand(UICommandResource.MainCommands_Show_Release_Notes_Command, "ShowReleaseNotes", typeof(MainCommands));
        public static readonly RoutedUICommand ShowWhatsNew = new RoutedUICommand(UICommandResource.MainCommands_Show_Whats_New_Command, "ShowWhatsNew", typeof(MainCommands));
        /// <summary>
        /// Display text here is a fixed English literal instead of a resource lookup, so it stays
        /// the same under every UI culture; the same holds for the platform, cache and platform
        /// import commands below.
        /// </summary>
        public static readonly RoutedUICommand ShowWhatsNewPdf = new RoutedUICommand("Show Whats New PDF", "ShowWhatsNewPDF", typeof(MainCommands));

        public static readonly RoutedUICommand ToggleShowCameraPanel = new RoutedUICommand(UICommandResource.MainCommands_Show_Camera_Panel_Command, "ToggleShowCameraPanel", typeof(MainCommands));
        public static readonly RoutedUICommand ShowLibrary = new RoutedUICommand(UICommandResource.MainCommands_Show_Library_Command, "ShowLibrary", typeof(MainCommands));
		public static readonly RoutedUICommand ShowDocument = new RoutedUICommand(UICommandResource.MainCommands_Show_Document_Command, "ShowDocument", typeof(MainCommands));
        public static readonly RoutedUICommand ShowTimeline = new RoutedUICommand(UICommandResource.MainCommands_Show_Timeline_Command, "ShowTimeline", typeof(MainCommands));
        public static readonly RoutedUICommand ShowOutputViewer = new RoutedUICommand(UICommandResource.MainCommands_Show_Output_Viewer, "ShowOutputViewer", typeof(ViewCommands));
		public static readonly RoutedUICommand ShowProperties = new RoutedUICommand(UICommandResource.MainCommands_Show_Properties_Command, "ShowProperties", typeof(MainCommands));

        /// <summary>
        /// An empty gesture collection is supplied, so the command starts with no key gestures; any
        /// shortcut has to be added to its InputGestures or through a KeyBinding.
        /// </summary>
        public static readonly RoutedUICommand ToggleFloatingInterface = new RoutedUICommand(UICommandResource.MainCommands_Toggle_Floating_Interface_Command, "ToggleFloatingInterface", typeof(MainCommands), new InputGestureCollection() {});
        public static readonly RoutedCommand ToggleInterfaceLock = new RoutedUICommand(UICommandResource.MainCommands_Lock_Interface_Command, "ToggleInterfaceLock", typeof(MainCommands));
		public static readonly RoutedUICommand ToggleFullScreen = new RoutedUICommand(UICommandResource.MainCommands_Full_Screen_Command, "ToggleFullScreen", typeof(MainCommands));
        public static readonly RoutedUICommand TogglePresentationMode = new RoutedUICommand(UICommandResource.MainCommands_Presentation_Mode_Command, "TogglePresentationMode", typeof(MainCommands));
        /// <summary>
        /// The field EscapeCommand is registered as ExitPresentationMode, so the field name and the
        /// Name string cannot be used interchangeably.
        /// </summary>
        public static readonly RoutedUICommand EscapeCommand = new RoutedUICommand(UICommandResource.MainCommands_Exit_Presentation_Mode_Command, "ExitPresentationMode", typeof(MainCommands));
        public static readonly RoutedUICommand TogglePresentationToolbar = new RoutedUICommand(UICommandResource.MainCommands_Toggle_Presentation_Toolbar_Command, "TogglePresentationToolbar", typeof(MainCommands));
        /// <summary>
        /// The field is named Show but registered as ToggleViewportSettingsWindow, so matching on
        /// Name must use the Toggle form.
        /// </summary>
        public static readonly RoutedUICommand ShowViewportSettingsWindow = new RoutedUICommand(UICommandResource.MainCommands_Show_Viewport_Settings_Command, "ToggleViewportSettingsWindow", typeof(MainCommands));

		public static readonly RoutedUICommand Screenshot = new RoutedUICommand(CommonResource.C_Screenshot, "Screenshot", typeof(MainCommands));
        public static readonly RoutedUICommand Render = new RoutedUICommand(CommonResource.C_Render, "Render", typeof(MainCommands));
        /// <summary>
        /// Render and RenderUsingCurrentSettings are distinct instances, so a handler can tell from
        /// the command alone whether the current settings are meant to be used.
        /// </summary>
        public static readonly RoutedUICommand RenderUsingCurrentSettings = new RoutedUICommand(UICommandResource.MainCommands_Render_Using_Current_Settings_Command, "RenderUsingCurrentSettings", typeof(MainCommands));

		public static readonly RoutedUICommand ShowPlugins = new RoutedUICommand(UICommandResource.MainCommands_Plug_ins_Command, "ShowPlugins", typeof(MainCommands));
		public static readonly RoutedUICommand ShowOptions = new RoutedUICommand(UICommandResource.MainCommands_Options_Command, "ShowOptions", typeof(MainCommands));

		/// <summary>
		/// Names in this license group contain spaces, which RoutedCommand accepts as any non-empty
		/// string; a lookup by Name must match the spaced text exactly, including its case.
		/// </summary>
		public static readonly RoutedUICommand InstallLicense = new RoutedUICommand(UICommandResource.MainCommands_Activate_License_Command, "Activate License", typeof(MainCommands));
        public static readonly RoutedUICommand UninstallLicense = new RoutedUICommand(UICommandResource.MainCommands_Deactivate_License_Command, "Deactivate License", typeof(MainCommands));
		public static readonly RoutedUICommand ShowNetworkLicenseManager = new RoutedUICommand(UICommandResource.MainCommands_Show_Network_License_Manager_Command, "Show SolidNetWork License Manager", typeof(MainCommands));
		public static readonly RoutedUICommand OnlineLincenseLogin = new RoutedUICommand(UICommandResource.MainCommands_Online_License_Login_Command, "Login", typeof(MainCommands));
        public static readonly RoutedUICommand OnlineLincenseLogoff = new RoutedUICommand(UICommandResource.MainCommands_Online_License_Logoff_Command, "Logout", typeof(MainCommands));
        public static readonly RoutedUICommand OnlineLincenseTakeLicenseOffline = new RoutedUICommand(UICommandResource.MainCommands_Online_License_TakeLicenseOffline_Command, "Take License Offline", typeof(MainCommands));
		/// <summary>
		/// Check for Updates and Update License Information are spaced names as well, unlike the
		/// identifier-style names used for most other commands here.
		/// </summary>
		public static readonly RoutedUICommand CheckForUpdates = new RoutedUICommand(UICommandResource.MainCommands_Check_For_Updates_Command, "Check for Updates", typeof(MainCommands));
        public static readonly RoutedUICommand UpdateLicenseInformation = new RoutedUICommand(UICommandResource.MainCommands_Updates_License_Information_Command, "Update License Information", typeof(MainCommands));

		public static readonly RoutedUICommand ShowHotKeys = new RoutedUICommand(UICommandResource.MainCommands_Show_Keyboard_Shortcuts_New_Command, "ShowHotKeys", typeof(MainCommands));
		/// <summary>
		/// The field ShowAboutWindow is registered simply as About.
		/// </summary>
		public static readonly RoutedUICommand ShowAboutWindow = new RoutedUICommand(UICommandResource.MainCommands_About_Command, "About", typeof(MainCommands));
		public static readonly RoutedUICommand ShowSystemInfo = new RoutedUICommand(UICommandResource.MainCommands_System_Info_Command, "ShowSystemInfo", typeof(MainCommands));
        public static readonly RoutedUICommand ShowApplicationLogs = new RoutedUICommand(UICommandResource.MainCommands_Application_Logs_Command, "ShowApplicationLogs", typeof(MainCommands));
        public static readonly RoutedUICommand ShowQueue = new RoutedUICommand(UICommandResource.MainCommands_Show_Queue_Command, "ShowQueue", typeof(MainCommands));
		/// <summary>
		/// ShowFolder is registered as ShowInFolder and Rename as Rename Object, so neither Name
		/// matches its field.
		/// </summary>
		public static readonly RoutedUICommand ShowFolder = new RoutedUICommand(UICommandResource.ShowInFolder_Command, "ShowInFolder", typeof(MainCommands));
		public static readonly RoutedUICommand Rename = new RoutedUICommand(UICommandResource.Rename_Object_Command, "Rename Object", typeof(MainCommands));
        public static readonly RoutedUICommand WorkOffline = new RoutedUICommand(UICommandResource.MainCommands_Work_Offline_Command, "WorkOffline", typeof(MainCommands));
		public static readonly RoutedUICommand OpenWebBrowser = new RoutedUICommand(UICommandResource.MainCommands_Web_Browser_Command, "OpenWebBrowser", typeof(MainCommands));
		/// <summary>
		/// Back, forward, reload and go are four separate instances, so a view that binds all four
		/// can disable back or forward on its own through CanExecute.
		/// </summary>
		public static readonly RoutedUICommand NavigateBack = new RoutedUICommand(UICommandResource.MainCommands_Go_Back_Command, "NavigateBack", typeof(MainCommands));
		public static readonly RoutedUICommand NavigateForward = new RoutedUICommand(UICommandResource.MainCommands_Go_Forward_Command, "NavigateForward", typeof(MainCommands));
		public static readonly RoutedUICommand Reload = new RoutedUICommand(UICommandResource.MainCommands_Reload_Command, "Reload", typeof(MainCommands));
		public static readonly RoutedUICommand NavigateTo = new RoutedUICommand(UICommandResource.MainCommands_Go_Command, "NavigateTo", typeof(MainCommands));

		public static readonly RoutedUICommand OpenImage = new RoutedUICommand(UICommandResource.MainCommands_Open_Image_Command, "OpenImage", typeof(MainCommands));

        public static readonly RoutedUICommand ShowImageViewer = new RoutedUICommand(UICommandResource.MainCommands_Show_Image_Viewer_Command, "ShowImageViewer", typeof(MainCommands));

		/// <summary>
		/// Opening and closing a viewport are separate commands; which viewport to close is not
		/// part of the command and must reach the handler through its parameter or state.
		/// </summary>
		public static readonly RoutedUICommand OpenViewport = new RoutedUICommand(UICommandResource.MainCommands_Open_Viewport_Command, "OpenViewport", typeof(MainCommands));
		public static readonly RoutedUICommand CloseViewport = new RoutedUICommand(UICommandResource.MainCommands_Close_Viewport_Command, "CloseViewport", typeof(MainCommands));

		public static readonly RoutedUICommand RebuildMaterialThumbnails = new RoutedUICommand(UICommandResource.MainCommands_Rebuild_Appearance_Thumbnails_Command, "RebuildMaterialThumbnails", typeof(MainCommands));

		/// <summary>
		/// These three maintenance commands have labels from the command resources like the rest
		/// and nothing here sets them apart from ordinary commands, so any restriction on who can
		/// run them lies in their bindings.
		/// </summary>
		public static readonly RoutedUICommand LaunchDebugger = new RoutedUICommand(UICommandResource.MainCommands_Launch_Debugger_Command, "LaunchDebugger", typeof(MainCommands));
        public static readonly RoutedUICommand ResetAllSettings = new RoutedUICommand(UICommandResource.MainCommands_Reset_All_Settings_Command, "ResetAllSettings", typeof(MainCommands));
        public static readonly RoutedUICommand ResetAutoPaintData = new RoutedUICommand(UICommandResource.MainCommands_Reset_Auto_Paint_Data_Command, "ResetAutoPaintData", typeof(MainCommands));

        /// <summary>
        /// Duplicate's label comes from the common resource set, the same source as Import and Exit
        /// above.
        /// </summary>
        public static readonly RoutedUICommand Duplicate = new RoutedUICommand(CommonResource.C_Duplicate, "Duplicate", typeof(MainCommands));

        /// <summary>
        /// The four render mode commands keep a Command suffix in both field and name and carry no
        /// mode value, so a handler picks the mode by which instance it receives.
        /// </summary>
        public static readonly RoutedUICommand FastRenderModeCommand = new RoutedUICommand(UICommandResource.MainCommands_Fast_Render_Mode_Command, "FastRenderModeCommand", typeof(MainCommands));
        public static readonly RoutedUICommand PreviewRenderModeCommand = new RoutedUICommand(UICommandResource.MainCommands_Preview_Render_Mode_Command, "PreviewRenderModeCommand", typeof(MainCommands));
        public static readonly RoutedUICommand AccurateRenderModeCommand = new RoutedUICommand(UICommandResource.MainCommands_Accurate_Render_Mode_Command, "AccurateRenderModeCommand", typeof(MainCommands));
        public static readonly RoutedUICommand ClusterRenderModeCommand = new RoutedUICommand(UICommandResource.MainCommands_Cluster_Render_Mode_Command, "ClusterRenderModeCommand", typeof(MainCommands));

        /// <summary>
        /// Literal text again, fixed for every UI culture, with a name that keeps the Command
        /// suffix.
        /// </summary>
        public static readonly RoutedUICommand Show3DExperiencePlatformCommand = new RoutedUICommand("Show 3DExperience Platform", "Show3DExperiencePlatformCommand", typeof(MainCommands));
        public static readonly RoutedUICommand ResetCacheData = new RoutedUICommand("Reset Cache Data", "ResetCacheDataCommand", typeof(MainCommands));
        public static readonly RoutedUICommand OpenDefaultOverride = new RoutedUICommand(MainResource.MW_PowerBy_Local_Open, "OpenDefaultOverride", typeof(MainCommands));
        /// <summary>
        /// Text for the save and default open commands comes from the main window resources, not
        /// the command resources.
        /// </summary>
        public static readonly RoutedUICommand SaveWithOptions = new RoutedUICommand(MainResource.MW_PowerBy_SaveAs, "SaveWithOptions", typeof(MainCommands));

        public static readonly RoutedUICommand ImportFromPlatform = new RoutedUICommand("Import From Platform", "ImportFromPlatform", typeof(MainCommands));

        /// <summary>
        /// The field spells Uv but the registered name is ToggleUVEditor, and Name comparisons with
        /// ordinary string equality are case-sensitive, so the casing matters.
        /// </summary>
        public static readonly RoutedUICommand ToggleUvEditor = new RoutedUICommand(UICommandResource.MainCommands_Toggle_UV_Editor, "ToggleUVEditor", typeof(MainCommands));
	}
}
