/*
 * Drives the modal options dialog. The constructor connects view-model change events, command
 * bindings and view events, then sets the dialog's DataContext. Start loads the view model from
 * the data model, snapshots the live-thumbnail flag and the render device configuration, and shows
 * the dialog. Only when the dialog returns true does it write the view model back and pass any
 * changed settings on to the document and main window controllers. Auto-size values are checked
 * when the view asks for verification, and each reset command asks for confirmation through
 * notifications before it acts.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Services;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.PowerByResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.UI.Options;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
   /// <summary>
   /// Built once per dialog; after construction, Start is its only public entry point.
   /// </summary>
   class OptionsController
   {
      #region Constructors

      public OptionsController(OptionsWindow view, OptionsViewModel viewModel, ISystemInfo systemInfo, ICudaInfo cudaInfo, INotifications notifications, IUserSettings userSettings, IAutoPaintingManager autoPaintingManager, IUserApplicationDataFolders userApplicationDataFolders, IMainDocumentController mainDocumentController, IMainWindowController mainWindowController)
      {
         this.view = view;
         this.viewModel = viewModel;
         this.systemInfo = systemInfo;
         this.cudaInfo = cudaInfo;
         this.notifications = notifications;
         this.userSettings = userSettings;
         this.autoPaintingManager = autoPaintingManager;
         this.userApplicationDataFolders = userApplicationDataFolders;
         this.mainDocumentController = mainDocumentController;
         this.mainWindowController = mainWindowController;

         viewModel.PropertyChanged += ViewModelPropertyChanged;
         SetupBindings();
         SetupCommands();
         // Sets the warning's visibility from the starting MaximumResolution; after this, only
         // ViewModelPropertyChanged calls it again.
         DoResolutionWarningCheck();

         viewModel.ProjectIsloaded = mainDocumentController.ProjectIsLoaded;

         this.view.DataContext = viewModel; 
         
         view.UseCurrentProjectAsDefaultClicked += ViewUseCurrentProjectAsDefaultClicked;
         view.DataVerificationRequested += OnViewDataVerificationRequested;
      }

      private void SetupCommands()
      {
         viewModel.ToggleQueueState = new DelegateCommand(OnToggleQueueState); 
      }

      /// <summary>
      /// Any service state other than Running leads to a start attempt. A negative result from the
      /// admin prompt shows an error. CurrentQueueState is raised in every case, so the dialog
      /// re-reads the service state whether or not the attempt worked.
      /// </summary>
      private void OnToggleQueueState()
      {
         if (ServicesUtility.GetCurrentServiceState(ServicesUtility.QUEUE_SERVICE_NAME) == WindowsServiceState.Running)
         {
            // We are running. Stop it.
            if (ServicesUtility.PromptForAdminToStopQueueService() < 0)
            {
               notifications.Show(CommonResource.C_Service_Error,
                  ApplicationLayerResource.OC_Unable_to_stop_the_Queue_Service_Notification,
                  NotificationButtons.Ok, NotificationTypes.GenericError);
            }
         }
         else // We are not running. Start it.
         {
            if (ServicesUtility.PromptForAdminToStartQueueService() < 0)
            {
               notifications.Show(CommonResource.C_Service_Error,
                  ApplicationLayerResource.OC_Unable_to_start_the_Queue_Server_Notification,                  
                  NotificationButtons.Ok, NotificationTypes.GenericError);
            }
         }

         viewModel.RaisePropertyChanged("CurrentQueueState");
      }

      /// <summary>
      /// The checks run in order and stop at the first failure, and DataVerified is set to true
      /// only when all of them pass. The positive-value check comes before the ratio, so the
      /// division never runs with a minimum of zero. Example: with power-of-ten factors on, a
      /// minimum of 100 and a maximum of 500 give a ratio of 5, which is under 10 and fails, while
      /// 100 and 1000 pass.
      /// </summary>
      void OnViewDataVerificationRequested(object sender, OptionsWindow.OptionsWindowEventArgs e)
      {
         if (viewModel.AutoSizeMinLongestEdge > viewModel.AutoSizeMaxLongestEdge)
         {
            notifications.Show(ApplicationLayerResource.OC_Auto_Size_Minimum_Longest_Notification, NotificationButtons.Ok, NotificationTypes.GenericError);
            return;
         }

         if (viewModel.AutoSizeMinLongestEdge <= 0 || viewModel.AutoSizeMaxLongestEdge <= 0)
         {
            notifications.Show(ApplicationLayerResource.OC_Auto_Size_Minimum_Longest_Edge_Length_Notification, NotificationButtons.Ok, NotificationTypes.GenericError);
            return;
         }

         if (viewModel.AutoSizeUsingPowerOfTenFactors && (viewModel.AutoSizeMaxLongestEdge / viewModel.AutoSizeMinLongestEdge) < 10)
         {
            notifications.Show(ApplicationLayerResource.OC_When_Auto_Size_Use_Power_Notification, NotificationButtons.Ok, NotificationTypes.GenericError);
            return;
         }

         e.DataVerified = true;
      }

      private void ViewUseCurrentProjectAsDefaultClicked(object sender, EventArgs e)
      {
         viewModel.DefaultProjectPath = viewModel.ProjectFilePath;
      }

      private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "MaximumResolution")
         {
            DoResolutionWarningCheck();
         }
      }
   
      /// <summary>
      /// Compares the chosen cap with the recommended width worked out from the system and CUDA
      /// info. Unlimited always warns and 480x270 never does. Each named cap warns when the
      /// recommended width is below the cap's width, and any other value warns below 960. Example:
      /// a recommended width of 1920 with the 2880x1620 cap gives 1920 &lt; 2880, so the warning is
      /// shown.
      /// </summary>
      private void DoResolutionWarningCheck()
      {
         var recommendedResolution = ViewportResolutionSelector.DetermineRecommendedResolution(systemInfo, cudaInfo);
         var showResolutionWarning = false;
         switch (viewModel.MaximumResolution)
         {
            case MaxResolutions.Unlimited:
               showResolutionWarning = true;
               break;
            case MaxResolutions.Max3840X2160:
               showResolutionWarning = recommendedResolution.X < 3840;
               break;
            case MaxResolutions.Max2880X1620:
               showResolutionWarning = recommendedResolution.X < 2880;
               break;
            case MaxResolutions.Max1920X1080:
               showResolutionWarning = recommendedResolution.X < 1920;
               break;
            case MaxResolutions.Max480X270:
               showResolutionWarning = false;
               break;
            default:
               showResolutionWarning = recommendedResolution.X < 960;
               break;
         }

         view.ResolutionWarningTextBlock.Visibility = showResolutionWarning ? Visibility.Visible : Visibility.Collapsed;
      }
      
      private void SetupBindings()
      {
         view.CommandBindings.Add(new CommandBinding(Daldarix.UI.Commands.MainCommands.ResetAllSettings, HandleResetAllSettings));
         view.CommandBindings.Add(new CommandBinding(Daldarix.UI.Commands.MainCommands.ResetAutoPaintData, HandleResetAutoPaintData));
         view.CommandBindings.Add(new CommandBinding(Daldarix.UI.Commands.MainCommands.ShowSystemInfo, HandleShowSystemInfo));
         view.CommandBindings.Add(new CommandBinding(Daldarix.UI.Commands.MainCommands.ResetCacheData, ExecuteResetCacheData));
      }

      /// <summary>
      /// Cancelling leaves everything untouched. After confirmation, a failure to delete the layout
      /// file is swallowed, so the settings reset and the shutdown still go ahead.
      /// </summary>
      private void HandleResetAllSettings(object sender, ExecutedRoutedEventArgs e)
      {
         e.Handled = true;
         var message = ApplicationLayerResource.OC_This_will_reset_all_of_your_settings_Notifications_New;
         var result = notifications.Show(message, NotificationButtons.OkCancel, NotificationTypes.GenericWarning);

         if (result != NotificationResult.OK)
         {
            return;
         }
          
         var layoutFile = Path.Combine(userApplicationDataFolders.ProductFolder, "InterfaceLayout.xml");

         try
         {
            File.Delete(layoutFile);
         }
         catch{}

         // The settings are reset and saved in the application's Exit event, which runs during the
         // shutdown that follows, not while this handler is running.
         Application.Current.Exit += (s, args) => userSettings.ResetAndSave();

         Application.Current.Shutdown();
      }

      private void HandleResetAutoPaintData(object sender, ExecutedRoutedEventArgs e)
      {
         e.Handled = true;
         var message = ApplicationLayerResource.OC_will_erase_Auto_Paint_data_Notification;
         var result = notifications.Show(message, NotificationButtons.OkCancel, NotificationTypes.GenericWarning);

         if (result != NotificationResult.OK)
         {
            return;
         }

         //Reset Auto painting Data
         autoPaintingManager.EraseAllEntries();
         // The flags are cleared and change notifications are raised for both storage and
         // percentage, so the bound displays reflect the erased data.
         viewModel.AutoPaintDataPresent = false;
         viewModel.CurrentAutoPaintStorage = 0;
         viewModel.RaisePropertyChanged("CurrentAutoPaintStorage");
         viewModel.RaisePropertyChanged("AutoPaintStorageUsedPercentage");
      }

      /// <summary>
      /// Deletes each file and, recursively, each subfolder directly inside DefaultCachePath, but
      /// keeps the folder itself. The first exception stops the deletion and leaves the remaining
      /// entries in place. The finally block raises the storage notifications either way, so a
      /// partial deletion still shows up.
      /// </summary>
      private void ExecuteResetCacheData(object sender, ExecutedRoutedEventArgs e)
      {
         e.Handled = true;
         var result = notifications.Show(PowerByResource.Delete_Cache_Warn, NotificationButtons.OkCancel,
            NotificationTypes.GenericWarning);
         if (result == NotificationResult.OK)
         {
            try
            {
               foreach (string file in Directory.GetFiles(viewModel.DefaultCachePath))
               {
                  File.Delete(file);
               }
               foreach (var dir in Directory.GetDirectories(viewModel.DefaultCachePath))
               {
                  Directory.Delete(dir, true);
               }
            }
            catch (Exception)
            {
               notifications.Show(PowerByResource.Delete_Cache_Error, NotificationButtons.Ok, NotificationTypes.GenericError);
            }
            finally
            {
               viewModel.RaisePropertyChanged("CacheStorageUsedPercentage");
               viewModel.RaisePropertyChanged("CurrentCacheStorage");
            }
         }
      }

      private void HandleShowSystemInfo(object sender, ExecutedRoutedEventArgs e)
      {
         mainWindowController.ShowSystemInfo();
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// The snapshots are taken after CopyDataModelToViewModel, so they hold the stored values
      /// that the post-dialog comparisons are measured against.
      /// </summary>
      public void Start()
      {
         viewModel.CopyDataModelToViewModel();

         originalEnableLiveThumbnails = viewModel.EnableLiveThumbnailUpdate;
         // A clone is stored instead of the live object, so the later Equals check compares the
         // edited configuration with this separate value.
         _originalRenderDeviceConfiguration = (IRenderDeviceConfiguration)viewModel.RenderDeviceMode.DeviceConfiguration.Clone();

         var _ = viewModel.RenderEngine;

         view.Owner = Application.Current.MainWindow;
         view.WindowStartupLocation = WindowStartupLocation.CenterOwner;

         // ShowDialog returns a nullable bool. False or null skips the write-back, so edits made
         // in the dialog never reach the data model.
         var result = view.ShowDialog();

         if (result == true)
         {
            viewModel.CopyViewModelToDataModel();

            // The document controller is told only when the flag actually changed and a project is
            // loaded.
            if (viewModel.EnableLiveThumbnailUpdate != originalEnableLiveThumbnails && 
                mainDocumentController != null &&
                mainDocumentController.ProjectIsLoaded)
            {
               mainDocumentController.OnEnableLiveThumbnailUpdateChanged(viewModel.EnableLiveThumbnailUpdate);
            }

            if (viewModel.RenderEngine != viewModel.PendingRenderEngine)
            {
               mainWindowController.ChangeRenderEngine();
            }

            // The static Equals also copes with either side being null.
            if (!Equals(viewModel.RenderDeviceMode.DeviceConfiguration, _originalRenderDeviceConfiguration))
            {
               mainWindowController.ChangeDeviceConfiguration(viewModel.RenderDeviceMode.DeviceConfiguration);
            }

            // When autosave is on and a folder is set, this makes sure an Assets subfolder exists
            // inside it, using the settings value as it stands after the write-back.
            if (viewModel.IsAutosaveEnabled && !string.IsNullOrEmpty(userSettings.AutosaveFolder))
            {
               if (!Directory.Exists(Path.Combine(userSettings.AutosaveFolder, "Assets")))
               {
                  Directory.CreateDirectory(Path.Combine(userSettings.AutosaveFolder, "Assets"));
               }
            }
         }
      }

      #endregion

      #region Private Members

      private readonly OptionsWindow view;
      private readonly OptionsViewModel viewModel;
      private readonly ISystemInfo systemInfo;
      private readonly ICudaInfo cudaInfo;
      private readonly INotifications notifications;
      private readonly IUserSettings userSettings;
      private readonly IAutoPaintingManager autoPaintingManager;
      private readonly IUserApplicationDataFolders userApplicationDataFolders;
      private readonly IMainDocumentController mainDocumentController;
      private readonly IMainWindowController mainWindowController;

      /// <summary>
      /// Set in Start and compared once the dialog closes with a true result.
      /// </summary>
      private IRenderDeviceConfiguration _originalRenderDeviceConfiguration;
      private bool originalEnableLiveThumbnails;
      #endregion

   }
}
