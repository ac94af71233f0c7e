/*
 * Runs the application's first-start flow: it creates shared data folders, decides whether a setup
 * window is needed, checks the machine against minimum requirements, and then shows a modal window
 * where the user picks a content folder location. Start is the only entry point. It builds the
 * window, then attaches the Browse and Continue command handlers, then offers the render-engine
 * choice, and only then blocks on ShowDialog. The Continue handler creates the folder and saves
 * user and shared settings, and only on success sets the dialog result that makes Start return
 * true.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Daldarix.UI.Configuration;
using Daldarix.Common.Base.PathSettings;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Presentation.BasicControls.FolderBrowser;
using LANLETRA.ProRender.Visualize.Api;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Common.Base.Types;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
	internal class FirstRunController
	{
		readonly IUserSettings userSettings;
		readonly IUserApplicationDataFolders userApplicationDataFolders;
		readonly FirstRunViewModel viewModel;
		private readonly IComposerProductSettings productSettings;
		readonly ISystemInfo systemInfo;
		readonly INotifications notifications;
		readonly ICommandLine commandLine;

		/// <summary>
		/// Created only inside Start. BrowseForFolder uses it as the owner of the folder dialog,
		/// and the Continue handler closes it.
		/// </summary>
		FirstRunWindow firstRunWindow;

		static readonly ILog Log = LogManager.GetLogger();

		public FirstRunController(IUserSettings userSettings, FirstRunViewModel viewModel, IComposerProductSettings productSettings,
			ISystemInfo systemInfo, INotifications notifications, ICommandLine commandLine)
		{
			this.productSettings = productSettings;
			this.userSettings = userSettings;
			this.viewModel = viewModel;
			this.systemInfo = systemInfo;
			this.notifications = notifications;
			this.commandLine = commandLine;

			userApplicationDataFolders = new UserApplicationDataFolders();
		}

		public bool WillShow { get { return viewModel.ShowWindow; } }

		/// <summary>
		/// Returns true when no window is needed or when the user finishes the dialog with
		/// Continue. Returns false when the system check fails without the bypass option, or when
		/// the window closes any other way.
		/// </summary>
		public bool Start()
		{
			// Runs before the ShowWindow test, so the common folders are ensured on every start,
			// not just the first.
			CreateCommonDataFolders();

			if (!viewModel.ShowWindow)
				return true;

            // Passing the "bypasssystemcheck" command-line option (any value, as long as GetOption
            // returns non-null) lets a failing machine go on. The failure notification is still
            // shown first, because PassesSystemCheck runs before the option is read.
            if (!PassesSystemCheck() && commandLine.GetOption("bypasssystemcheck") == null)
			{
				return false;
			}

			firstRunWindow = new FirstRunWindow
			{
				DataContext = viewModel,
				Title = productSettings.SkuSettings.ProductSkuFullName
			};

			SetupBindings();
			// If a listed render device is found, this can show a Yes/No notification before the
			// first-run window appears.
			SetupProRender();

			// ShowDialog returns bool?, so a null result is treated the same as false.
			var result = firstRunWindow.ShowDialog();
			if (result == true)
				return true;
			return false;
		}

		/// <summary>
		/// Evaluates all four requirements up front, then reports only the first failure in the
		/// order disk, OS, processor, memory. The user therefore sees one message per attempt. Any
		/// level other than Fail counts as passing.
		/// </summary>
		bool PassesSystemCheck()
		{
			var diskRequirement = SystemRequirements.DiskSpaceRequirement(systemInfo.DiskSpaceAvailable);
			var operatingSystemRequirement = SystemRequirements.OperatingSystemRequirement(systemInfo.OperatingSystemVersionMajor, systemInfo.OperatingSystemVersionMinor, systemInfo.OperatingSystemLatestServicePack);
			var processorRequirement = SystemRequirements.ProcessorRequirement(systemInfo.ProcessorName,
				systemInfo.ProcessorClockSpeed, systemInfo.NumberOfLogicalProcessors);
			var systemMemoryRequirement = SystemRequirements.SystemMemoryRequirement(systemInfo.SystemMemory);

			if (diskRequirement == CapabilityLevel.Fail)
			{
				notifications.Show(ApplicationLayerResource.FRC_system_not_meet_the_minimum_hard_drive_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
				return false;
			}

			if (operatingSystemRequirement == CapabilityLevel.Fail)
			{
				notifications.Show(ApplicationLayerResource.FRC_system_not_meet_the_minimum_Operating_system_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
				return false;
			}

			if (processorRequirement == CapabilityLevel.Fail)
			{
				notifications.Show(ApplicationLayerResource.FRC_system_not_meet_the_minimum_cpu_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
				return false;
			}

            if (systemMemoryRequirement == CapabilityLevel.Fail)
            {
                notifications.Show(ApplicationLayerResource.FRC_system_not_meet_the_minimum_memory_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
                return false;
            }
            return true;
		}

		void CreateCommonDataFolders()
		{
			var paths = new[] { FolderPaths.LocalAppDataViz, FolderPaths.ProgramDataViz, FolderPaths.TempViz };
			foreach (var path in paths)
			{
				// A folder that cannot be created is only logged as a warning, and the loop goes
				// on to the next path.
				try
				{
					if (!Directory.Exists(path))
						Directory.CreateDirectory(path);
				}
				catch (Exception x)
				{
					Log.Warn("Could not create non-existing directory: " + path,x);
				}
			}
		}

		/// <summary>
		/// The inner catch reports folder-creation failures with a permission message that includes
		/// the path. The outer catch returns false silently for failures while saving settings.
		/// </summary>
		bool CreateDocumentsFolder(string documentsFolder)
		{
			try
			{
				try
				{
					Directory.CreateDirectory(documentsFolder);
				}
				catch (Exception)
				{
					notifications.Show(ApplicationLayerResource.FRC_Unable_to_create_content_folder_Notification, string.Format(ApplicationLayerResource.FRC_It_appears_you_dont_have_permission_Notification, documentsFolder), NotificationButtons.OK, NotificationTypes.GenericError);
					return false;
				}
				// SetAllFolders must run before the SharedApplicationSettings block, because that
				// block reads ImagesFolder and ProjectsFolder back from userSettings.
				userSettings.SetAllFolders(documentsFolder, productSettings);
				userSettings.Save();

				new SharedApplicationSettings(userApplicationDataFolders)
				{
					ImagesFolder = userSettings.ImagesFolder,
					ProjectsFolder = userSettings.ProjectsFolder
				}.Save();
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		bool SetupFolders(string selectedPath)
		{
			// Don't let user select the root of a volume (unless it's also a regular drive, like C: or X:)
			if (selectedPath.StartsWith(@"\\."))
			{
				// Any selection that starts with \\. is refused here, before any directory
				// creation is tried.
				notifications.Show(ApplicationLayerResource.FirstRunController_SetupFolders_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
				return false;
			}
			
			if (CreateDocumentsFolder(selectedPath))
			{
				return true;
			}

			// If we could not setup the files system and folders then don't allow the user to save the first-run configuration yet
			userSettings.Save();
			return false;
		}
		private bool BrowseForFolder()
		{
			var fasd = new WpfFolderBrowserDialog();
			fasd.Description = string.Format(ApplicationLayerResource.FRC_Please_choose_a_location_Description, productSettings.DefaultContentFolderName);
			fasd.ShowNewFolderButton = true;
			fasd.SelectedPath = viewModel.ContentFolderParentLocation;

			// A cancelled or dismissed dialog (null or false) keeps the previous
			// ContentFolderParentLocation.
			var result = fasd.ShowDialog(firstRunWindow);
			if (result == null || result == false)
			{
				return false;
			}

			viewModel.ContentFolderParentLocation = fasd.SelectedPath;
			return true;
		}

		void SetupBindings()
		{
			firstRunWindow.CommandBindings.Add(new CommandBinding(FirstRunCommands.Browse, (sender,args) => BrowseForFolder(),
				(sender, e) => e.CanExecute = true));

			// The content folder is the chosen parent plus the product's default folder name. For
			// example, a parent of D:\Work and a name of Content give D:\Work\Content. The window
			// stays open when setup fails. Setting DialogResult to true is what makes ShowDialog
			// in Start return true.
			firstRunWindow.CommandBindings.Add(new CommandBinding(FirstRunCommands.Continue, (sender, args) =>
				{
					if (!SetupFolders(Path.Combine(viewModel.ContentFolderParentLocation, productSettings.DefaultContentFolderName)))
						return;
					firstRunWindow.DialogResult = true;
					firstRunWindow.Close();
				}, (sender, e) => e.CanExecute = viewModel.CanContinue));
		}

		/// <summary>
		/// Exceptions from device detection or from saving settings are logged and swallowed, so
		/// the render-engine offer never stops the first-run flow. Yes sets both
		/// PendingRenderEngine and RenderEngine before saving.
		/// </summary>
		void SetupProRender()
		{
			try
			{
				if (!RprVizApi.HasWhiteListedRenderDevice)
					return;
				var result = notifications.Show(ApplicationLayerResource.FRC_LANLETRA_Device_Detected_Notification, NotificationButtons.YesNo, NotificationTypes.GenericQuestion);
				if (result == NotificationResult.Yes)
				{
					userSettings.PendingRenderEngine = RenderEngine.ProRender;
					userSettings.RenderEngine = RenderEngine.ProRender;
					userSettings.Save();
				}
			}
			catch (Exception e)
			{
				Log.Error("Could not override ProRender user-setting:" + e.Message);
			}
		}
	}
}
