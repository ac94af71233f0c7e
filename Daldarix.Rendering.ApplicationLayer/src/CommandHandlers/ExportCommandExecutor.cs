/*
 * Exports project content or a chosen selection to a file whose format is picked from the save
 * path. Both export commands gather a list of data models and hand it to PromptUserAndExport,
 * which asks for a target file, checks that its extension is supported and then runs one progress
 * job with two tasks: assembling a scene from the models, then writing it with the exporter. A
 * failed export is logged and reported, a successful one is announced, and the scene builder is
 * cleaned up in either case. The export dialog's folder is remembered from one export to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.ExportResources;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Export;
using Daldarix.LorbeTra.Export.SceneAssembly;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    public class ExportCommandExecutor
    {
        private readonly ExporterManager exporterManager;
        private readonly ExchangeSceneProviderBuilder exchangeSceneBuilder;
        private readonly IUserWarnings userWarnings;
        private readonly INotifications notifications;
        private readonly IComposerProductSettings productSettings;
        private readonly IProgressManager progressManager;
        private readonly IProjectCurrents projectCurrents;
        private readonly IFileDialogManager fileDialogManager;
        private readonly DocumentViewModel documentViewModel;
        private readonly IUserSettings userSettings;

        public ExportCommandExecutor(ExporterManager exporterManager,
                                     ExchangeSceneProviderBuilder exchangeSceneBuilder,
                                     IUserWarnings userWarnings,
                                     IProgressManager progressManager,
                                     IProjectCurrents projectCurrents,
                                     IFileDialogManager fileDialogManager,
                                     INotifications notifications,
                                     IComposerProductSettings productSettings,
                                     DocumentViewModel documentViewModel,
                                     IUserSettings userSettings)
        {
            this.exporterManager = exporterManager;
            this.notifications = notifications;
            this.productSettings = productSettings;
            this.fileDialogManager = fileDialogManager;
            this.projectCurrents = projectCurrents;
            this.progressManager = progressManager;
            this.userWarnings = userWarnings;
            this.exchangeSceneBuilder = exchangeSceneBuilder;
            this.documentViewModel = documentViewModel;
            this.userSettings = userSettings;
        }

        #region Export Project

        /// <summary>
        /// The command is enabled purely by a product feature flag, whatever the current project
        /// holds; marking the event handled keeps the routed query from travelling further.
        /// </summary>
        public void CanExecuteExport(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = productSettings.FeatureSettings.SupportsProjectExport;
            e.Handled = true;
        }

        public void ExecuteExport(object sender, ExecutedRoutedEventArgs e)
        {
            // Gather the list of data models to export
            List<IBaseDataModel> dataModelsToExport = new List<IBaseDataModel>(projectCurrents.CurrentModelSet.Models);
            // Cameras are exported only when the product supports advanced camera parameters;
            // otherwise the list holds no camera at all, not even the current one.
            if (productSettings.FeatureSettings.SupportsAdvancedCameraParameters)
            {
                dataModelsToExport.Add(projectCurrents.CurrentCamera);
                if (userSettings.ExportAllCameras)
                {
                    foreach (CameraViewModel camera in documentViewModel.Cameras)
                    {
                        // The current camera was already added just above, so it is skipped here
                        // by Guid to avoid exporting it twice; with cameras A (current), B and C,
                        // the list gains A, then B and C.
                        if (camera.DataModel.Guid != projectCurrents.CurrentCamera.Guid)
                        {
                            dataModelsToExport.Add(camera.DataModel);
                        }
                    }
                }
            }
            // The light set, background and background plate are optional and are added only when
            // present, while the model set itself is expected to exist.
            if (projectCurrents.CurrentLightSet != null)
            {
                dataModelsToExport.AddRange(projectCurrents.CurrentLightSet.Lights);
            }
            if (projectCurrents.CurrentBackground != null)
            {
                dataModelsToExport.Add(projectCurrents.CurrentBackground);
            }
            if (projectCurrents.CurrentBackgroundPlate != null)
            {
                dataModelsToExport.Add(projectCurrents.CurrentBackgroundPlate);
            }
            if (projectCurrents.CurrentModelSet.Decals != null)
            {
                dataModelsToExport.AddRange(projectCurrents.CurrentModelSet.Decals);
            }
            // Every configuration in the document is exported in full, regardless of selection or
            // feature flags.
            foreach (ConfigurationViewModel configuration in documentViewModel.Configurations)
            {
                dataModelsToExport.Add(configuration.BaseDataModel);
            }

            // Prompt user and export
            PromptUserAndExport(dataModelsToExport);
        }

        #endregion

        #region Export Selected

        /// <summary>
        /// Enabled only for a non-empty selection made up entirely of model or part instances; for
        /// example, a model instance plus a light gives false, and a null or empty list also gives
        /// false.
        /// </summary>
        public void CanExecuteExportSelected(IList<IBaseDataModel> selectedDataModels, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = selectedDataModels != null &&
                           selectedDataModels.Any() &&
                           selectedDataModels.All(x => x is IModelInstanceDataModel || x is IPartInstanceDataModel);
            e.Handled = true;
        }

        /// <summary>
        /// Copies the selection into a list and exports it as is, relying on
        /// CanExecuteExportSelected having already limited what can reach this point.
        /// </summary>
        public void ExecuteExportSelected(IEnumerable<IBaseDataModel> selectedDataModels)
        {
            // Prompt user and export
            List<IBaseDataModel> dataModelsToExport = new List<IBaseDataModel>(selectedDataModels);
            PromptUserAndExport(dataModelsToExport);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Nothing is changed when the user cancels the dialog. After a confirmed choice, an
        /// unsupported extension stops the export with an error message, and the return from inside
        /// the using block still disposes the progress job.
        /// </summary>
        private void PromptUserAndExport(IEnumerable<IBaseDataModel> nodesToExport)
        {
            // Only the bare name of the previous choice is kept as the suggested file name, while
            // its folder is carried separately in InitialDirectory.
            if (!String.IsNullOrWhiteSpace(fileDialogManager.ExportFileDialog.FileName))
            {
                fileDialogManager.ExportFileDialog.FileName = Path.GetFileName(fileDialogManager.ExportFileDialog.FileName);
            }
            
            if (fileDialogManager.ExportFileDialog.ShowDialog(fileDialogManager.Win32Window) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Remembers the chosen folder so the next export dialog opens there.
            fileDialogManager.ExportFileDialog.InitialDirectory = Path.GetDirectoryName(fileDialogManager.ExportFileDialog.FileName);
            // Clears any earlier warnings before a new export starts collecting its own.
            userWarnings.Reset();
            using (IProgressState progressController = progressManager.CreateJob(ApplicationLayerResource.ECE_Exporting_scene_ProgressState))
            {
                Uri fileUri = new Uri(fileDialogManager.ExportFileDialog.FileName);
                if (!exporterManager.FileSaveSupportInfo.SupportsUri(fileUri))
                {
                    notifications.Show(ApplicationLayerResource.ECE_The_given_file_extension_is_not_supported_Notification,
                                                           NotificationButtons.OK,
                                                           NotificationTypes.GenericError);
                    return;
                }

                // The exporter info is chosen from the URI and passed to both the scene builder
                // and the export call, so the scene is assembled for the exporter that will write
                // it.
                SceneExporterInfo sceneExporterInfo = exporterManager.GetSceneExporterInfo(fileUri);

                ISceneProvider sceneProvider;
                // Assembly and export report progress as two tasks of the same job, each created
                // with its own fraction value.
                using (progressController.CreateTask(0.2f, ApplicationLayerResource.ECE_Assembling_scene_for_export_ProgressState))
                {
                    sceneProvider = exchangeSceneBuilder.BuildSceneProvider(nodesToExport, false, sceneExporterInfo, progressController);
                }

                using (progressController.CreateTask(1.0f, ApplicationLayerResource.ECE_Exporting_scene_ProgressState))
                {
                    try
                    {
                        exporterManager.Export(fileUri, sceneProvider, sceneExporterInfo, progressController);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Error exporting scene!", exception);
                        notifications.ShowException(ExceptionNotificationTypes.Export);
                        return;
                    }
                    finally
                    {
                        // Runs on success and on failure, so the builder's state from this export
                        // never lingers into the next one.
                        exchangeSceneBuilder.Cleanup();
                    }
                }

                // If we are here, there was no exception so we should notify of success.
                notifications.Show(string.Format(ExportResource.ECE_Export_of_completed_Notification, Path.GetFileName(fileUri.ToString())),
                                   NotificationButtons.OK,
                                   NotificationTypes.GenericInformation);
            }
        }

        #endregion
    }
}
