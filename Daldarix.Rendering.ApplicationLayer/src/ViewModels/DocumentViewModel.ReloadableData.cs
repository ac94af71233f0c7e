/*
 * Re-imports the source files behind a document's models and merges the fresh import results back
 * into the open document. Reload first resolves every service it needs, throwing on the first one
 * that is missing. It then hands a long job to the view model. The work delegate runs one
 * live-update import request per distinct model and collects the results in _results. A later
 * delegate applies each result to models and parts, the environment and animated cameras. Each of
 * the three follow-up delegates reactivates the optional file watcher and disposes the shared
 * import session, with DisposeImportSession allowing for a session that was never created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Material;
using Daldarix.Common.Import.Processors;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.Contexts;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public partial class DocumentViewModel : BaseViewModel
    {
        /// <summary>
        /// Static and keyed by the enclosing type; here it records failures from applying reload
        /// results, with the message at Error level and the whole exception at Debug level.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public partial class ReloadableData
        {
            /// <summary>
            /// Overwritten for each distinct model processed and passed to that model's live-update
            /// request, so after a reload it holds the URI of the last model's source.
            /// </summary>
            private Uri _sourceFileUri;

            /// <summary>
            /// The import and the merge are handed to docViewModel.longJobManager, so their timing
            /// is up to that manager; eventFiredWatcher, when given, is reactivated by whichever
            /// follow-up delegate runs.
            /// </summary>
            internal void Reload(IContext context, DocumentViewModel docViewModel, FileWatcher eventFiredWatcher = null)
            {
                // Notifications are resolved before the empty check because the empty case reports
                // to the user through them.
                var userNotifications = context.Get<INotifications>();

                if (userNotifications == null) 
                {
                    throw new Exception("LiveUpdate: Could not get UserNotifications from context.");
                }

                // With nothing to reload, the user gets an information notice and no job is
                // started.
                if (ImportFiles.Count == 0)
                {
                    userNotifications.Show(ApplicationLayerResource.DVM_LiveUpdate_could_not_find_Notification, NotificationButtons.OK, NotificationTypes.GenericInformation);
                    return;
                }

                // This and the following lookups all run before any job starts, so a missing
                // service fails with an exception naming it and leaves the document untouched.
                var animationDataProvider = context.GetService<IAnimationDataProvider>();

                if (animationDataProvider == null)
                {
                    throw new Exception("LiveUpdate: Could not get IAnimationDataProvider from context.");
                }

                var importPipeline = context.Get<IImportPipeline>();

                if (importPipeline == null)
                {
                    throw new Exception("LiveUpdate: Could not get ImportPipeline from context.");
                }

                var projectPackageDataStoreProvider = context.GetService<IProjectPackageDataStoreProvider>();

                if (projectPackageDataStoreProvider == null)
                {
                    throw new Exception("LiveUpdate: Could not get ProjectPackageDataStoreProvider from context.");
                }

                var undoRedoManager = context.Get<IUndoRedoManager>();

                if (undoRedoManager == null)
                {
                    throw new Exception("LiveUpdate: Could not get UndoRedoManager from context.");
                }

                var undoRedoDataProvider = context.Get<IUndoRedoDataProvider>();

                if (undoRedoDataProvider == null)
                {
                    throw new Exception("LiveUpdate: Could not get UndoRedoDataProvider from context.");
                }

                // Unlike the other lookups, this is a cast of the context itself; it supplies both
                // the import settings factory and the context tree searched for project currents.
                var mainDocumentContext = context as IMainDocumentContext;

                if (mainDocumentContext == null)
                {
                    throw new Exception("LiveUpdate: Could not get MainDocumentContext");
                }

                var assetWrapperBuilder = context.Get<IAssetWrapperBuilder>();

                if (assetWrapperBuilder == null)
                {
                    throw new Exception("LiveUpdate: Could not get AssetWrapper from context.");
                }

                var progressManager = context.Get<IProgressManager>();

                if (progressManager == null)
                {
                    throw new Exception("LiveUpdate: Could not get ProgressManager from context.");
                }

                var projectAssetAcquisitionManager = context.Get<IProjectAssetAcquisitionManager>();

                if (projectAssetAcquisitionManager == null)
                {
                    throw new Exception("LiveUpdate: Could not get ProjectAssetAcquisitionManager from context.");
                }

                var materialManager = context.Get<IMaterialManager>();

                if (materialManager == null)
                {
                    throw new Exception("LiveUpdate: Could not get MaterialManager from context.");
                }
               
                IProjectCurrents projectCurrents = null;
                // ProjectCurrents is read from the first IViewBaseContext among the main context
                // and its descendants; if there is no such context, or it has no currents, the
                // reload throws.
                var viewBaseContext = mainDocumentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault();
                if (viewBaseContext != null)
                {
                    projectCurrents = viewBaseContext.Get<IProjectCurrents>();
                }

                if (projectCurrents == null)
                {
                    throw new Exception("LiveUpdate: Could not get ProjectCurrents from context.");
                }
                // Declared outside the lambdas so the follow-up delegates can dispose the session
                // that the work delegate creates; it stays null if the work fails before
                // InitiateSession.
                IImportSession importSession = null;

                docViewModel.longJobManager.RunLongJob(() =>
                {
                    // Results from a previous reload are discarded, so only this run's results are
                    // applied.
                    _results.Clear();

                    importSession = importPipeline.InitiateSession();

                    var updateProgressJob = new ProgressJob
                    {
                        Description = ApplicationLayerResource.DVM_Updating_file_Description,
                        Category = ProgressCategories.Load
                    };

                    // One progress job covers every file in the loop and is disposed when the loop
                    // ends.
                    using (var updateProgress = progressManager.CreateJob(updateProgressJob))
                    {
                        var importedModels = new List<IModelInstanceDataModel>();

                        foreach (var item in ImportFiles)
                        {
                            // Several import entries can share one model, and only the first entry
                            // per model is re-imported; for example, three entries over two models
                            // give two requests.
                            if (!importedModels.Contains(item.Model))
                            {
                                importedModels.Add(item.Model);

                                // Flagged entries use their own Filename; otherwise the path
                                // stored in the model's import settings is used.
                                if (item.IgnoreFileCheckAndSubAssemblies)
                                {
                                    _sourceFileUri = new Uri(item.Filename);
                                }
                                else
                                {
                                    _sourceFileUri = new Uri(item.Model.ImportSettings.OriginalFilePath);
                                }

                                var importSettings = mainDocumentContext.CreateImportSettingsDataContext();

                                // Every grouping mode is offered to the settings context; the mode
                                // actually used is set below from the stored mapping.
                                importSettings.MaterialGroupingModes = new List<ImportMaterialMappingGroupingTypes>()
                                {
                                    ImportMaterialMappingGroupingTypes.Automatic,
                                    ImportMaterialMappingGroupingTypes.Material,
                                    ImportMaterialMappingGroupingTypes.GroupAndMaterial,
                                    ImportMaterialMappingGroupingTypes.Layer,
                                    ImportMaterialMappingGroupingTypes.MaterialAndLayer,
                                    ImportMaterialMappingGroupingTypes.LayerAndMaterial,
                                    ImportMaterialMappingGroupingTypes.Retain_Structure,
                                    ImportMaterialMappingGroupingTypes.Flatten
                                };

                                // Each flag repeats the choice stored with the model; with no
                                // stored settings, content flags default to true, instancing and
                                // platform import to false, and grouping to Automatic.
                                importSettings.ImportMaterials = item.Model.ImportSettings?.ImportMaterials ?? true;
                                importSettings.ImportAnimations = item.Model.ImportSettings?.ImportAnimations ?? true;
                                importSettings.ImportCameras = item.Model.ImportSettings?.ImportCameras ?? true;
                                importSettings.ImportScenes = item.Model.ImportSettings?.ImportScenes ?? true;
                                importSettings.ImportHdriBackgrounds = item.Model.ImportSettings?.ImportHdriBackgrounds ?? true;
                                importSettings.ImportBackplates = item.Model.ImportSettings?.ImportBackplates ?? true;
                                importSettings.ImportLights = item.Model.ImportSettings?.ImportLights ?? true;
                                importSettings.ImportDecals = item.Model.ImportSettings?.ImportDecals ?? true;
                                importSettings.MaterialGroupingMode = item.Model.ImportSettings?.ImportMapping ?? ImportMaterialMappingGroupingTypes.Automatic;
                                importSettings.EnableInstancing = item.Model.ImportSettings?.EnableInstancing ?? false;
                                importSettings.IsPlatformImport = item.Model.ImportSettings?.IsPlatformImport ?? false;
                                // Tessellation quality is a fixed value here rather than one taken
                                // from the stored settings.
                                importSettings.TessellationQuality = 0.1;
                                // A result of another type makes the explicit cast throw, while a
                                // null result passes the cast and is skipped below.
                                var result = (LiveUpdateRequestResults)importSession.ProcessRequest(new ImportRequestLiveUpdate(projectPackageDataStoreProvider, importSession, _sourceFileUri)
                                {
                                    Model = item.Model,
                                    ImportSettingsViewModel = importSettings,
                                    UndoRedoManager = undoRedoManager,
                                    DataProvider = undoRedoDataProvider,
                                    AssetWrapperBuilder = assetWrapperBuilder
                                }, updateProgress);

                                // The timestamp is written on the model as mapped into the
                                // animation data, using the last write time of that model's
                                // ImportFilePath.
                                var model = animationDataProvider.GetMappedDataModelDocumentToAnimation<IModelInstanceDataModel>(item.Model);
                                model.DataModelImportTimeStamp = new FileInfo(model.ImportFilePath).LastWriteTime;
                                if (result != null)
                                {
                                    _results.Add(result);
                                }
                            }
                        }
                    }
                }, () =>
                {
                    try
                    {
                        // Each collected result is applied in turn: models and parts first, then
                        // the environment, then animated cameras. All three steps use the same
                        // import session, which is why the session is disposed only afterwards.
                        foreach (var result in _results)
                        {
                            ModifyModelsAndParts(result, undoRedoManager, projectPackageDataStoreProvider, assetWrapperBuilder, undoRedoDataProvider, projectAssetAcquisitionManager, importSession, docViewModel, animationDataProvider, materialManager, projectCurrents);
                            ModifyEnvironment(result, undoRedoManager, undoRedoDataProvider, projectAssetAcquisitionManager, importSession, projectCurrents);
                            ModifyAnimatedCameras(result, undoRedoManager, projectAssetAcquisitionManager, importSession, projectCurrents, animationDataProvider);
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from any result stops the remaining results from being
                        // applied; it is logged and shown to the user, and the finally block still
                        // runs.
                        logger.Error(e.Message);

                        logger.Debug("Stacktrace: ", e);
                        userNotifications.Show(ApplicationLayerResource.DVM_LiveUpdate_failed_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
                    }
                    finally
                    {
                        // The watcher is reactivated whether or not applying the results
                        // succeeded, so it reports events again.
                        if (eventFiredWatcher != null)
                        {
                            eventFiredWatcher.ReactivateEvents();
                        }

                        DisposeImportSession(importSession);
                    }
                }, (Exception exception) =>
                {
                    // This delegate receives an exception; it tells the user the update failed and
                    // then does the same cleanup as the finally block above.
                    userNotifications.Show(ApplicationLayerResource.DVM_LiveUpdate_failed_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
                    if (eventFiredWatcher != null)
                    {
                        eventFiredWatcher.ReactivateEvents();
                    }

                    DisposeImportSession(importSession);
                }, () =>
                {
                    // The last delegate takes no arguments and only cleans up, without any
                    // notification.
                    if (eventFiredWatcher != null)
                    {
                        eventFiredWatcher.ReactivateEvents();
                    }

                    DisposeImportSession(importSession);
                });
            }

            /// <summary>
            /// Null-safe because the session is created only inside the work delegate, which may
            /// not have reached InitiateSession.
            /// </summary>
            private void DisposeImportSession(IImportSession importSession)
            {
                if (importSession != null)
                {
                    importSession.Dispose();
                }
            }
        }
    }
}
