/*
 * Coordinates opening, creating, saving, closing and rendering project documents for the main
 * window, and must be used from the thread that created it, since most public entry points call
 * VerifyAccess whenever a Dispatcher exists. Incoming files are routed by extension to the image
 * viewer, the project loader or the model importer. Projects are created, loaded or merged either
 * on a background thread or inline, depending on longJobManager.EnableThreading, with UI updates
 * posted back through DelayInvoke. Two local flags are set by event handlers and cleared on new
 * projects and saves; together with undoRedoManager.IsModified they decide whether closing prompts
 * to save. Rendering pauses the viewport renderers, gathers options from a shared view model and
 * optional dialog, then branches into snapshot, raster, queued, live inline or offline output.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Daldarix.Cloud.Common;
using Daldarix.Common.AppFramework;
using Daldarix.Common.AppFramework.Modes;
using CaptureMode = Daldarix.Common.AppFramework.Modes.CaptureMode;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Animation;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Presentation.BasicControls.Notifications;
using Daldarix.Raytrace.Neuray.Viewer.Drawing;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.ApplicationLayer.RasterRender;
using Daldarix.Rendering.ApplicationLayer.RenderJob;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI.Rendering;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using PathSettings = Daldarix.Common.Base.PathSettings;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public partial class DocumentManager : System.Windows.Threading.DispatcherObject, IDocumentManager
    {
        /// <summary>
        /// Shared logger for download, load, assimilation and save failures.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger();

        #region Members

        /// <summary>
        /// The document whose template creation, file load, folder load, save, LoadFailed and
        /// Shutdown operations this class drives.
        /// </summary>
        private readonly IProjectDocument projectDocument;
        /// <summary>
        /// Creates the progress jobs shown while a project is downloaded or assimilated.
        /// </summary>
        private readonly IProgressManager progressManager;
        /// <summary>
        /// Service lookup for document-wide objects such as the easy mode view model, rendering
        /// options, undo/redo data provider, renderer managers and the PDM vault controller.
        /// </summary>
        private readonly IDocumentBaseContext documentContext;
        /// <summary>
        /// Used to close viewports before a load, find the visible viewport's context, open the
        /// image viewer, initialize the renderer API manager and own the rendering options dialog.
        /// </summary>
        private readonly IMainWindowController mainWindowController;
        /// <summary>
        /// Its LoadingDocument and LoadingDocumentInfo drive the loading indicator; it also exposes
        /// the current document, the current viewport and renderer pausing.
        /// </summary>
        private readonly MainWindowViewModel mainWindowViewModel;
        private readonly IUserSettings userSettings;
        /// <summary>
        /// EnableThreading decides whether work runs on other threads; RunLongJob runs a job with
        /// optional success, failure and cancel callbacks.
        /// </summary>
        private readonly ILongJobManager longJobManager;
        /// <summary>
        /// Model file importer; its ImportFinished event sets modelImportedSinceLastSaved.
        /// </summary>
        private readonly IDataModelImporter dataModelImporter;
        /// <summary>
        /// Receives every project path that is opened or saved through the non-3dcc paths.
        /// </summary>
        private readonly IRecentDocumentsManager recentDocumentsManager;
        private readonly INotifications notifications;
        /// <summary>
        /// IsModified is the main dirty flag; it backs IsCurrentDocumentDirty and is cleared when
        /// the user discards changes on close.
        /// </summary>
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IFileDialogManager fileDialogManager;
        /// <summary>
        /// Merges another project file into the visible viewport's currents when
        /// OpenProjectInternal is asked not to load a new project.
        /// </summary>
        private readonly ProjectAssimilationManager projectAssimilationManager;
        /// <summary>
        /// Set by any finished import and cleared when a project is created from a template or
        /// saved.
        /// </summary>
        private bool modelImportedSinceLastSaved;
        /// <summary>
        /// Set by any change to the project's render job collection; Closing treats it like an
        /// undo/redo modification when deciding whether to prompt.
        /// </summary>
        private bool jobAddedSinceLastSaved;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the collaborators and subscribes to the importer and document events that
        /// maintain the two unsaved flags.
        /// </summary>
        public DocumentManager([NotNull] IProjectDocument projectDocument,
                               [NotNull] IDocumentBaseContext documentContext,
                               [NotNull] MainWindowViewModel mainWindowViewModel,
                               [NotNull] INotifications notifications,
                               [NotNull] IRecentDocumentsManager recentDocumentsManager,
                               [NotNull] IDataModelImporter dataModelImporter,
                               [NotNull] IUserSettings userSettings,
                               [NotNull] ILongJobManager longJobManager,
                               [NotNull] IMainWindowController mainWindowController,
                               [NotNull] IUndoRedoManager undoRedoManager,
                               [NotNull] IFileDialogManager fileDialogManager,
                               [NotNull] IProgressManager progressManager,
                               [NotNull] ProjectAssimilationManager projectAssimilationManager)
        {
            this.projectDocument = projectDocument;
            this.progressManager = progressManager;
            this.projectAssimilationManager = projectAssimilationManager;
            this.documentContext = documentContext;
            this.userSettings = userSettings;
            this.dataModelImporter = dataModelImporter;
            this.mainWindowController = mainWindowController;
            this.mainWindowViewModel = mainWindowViewModel;
            this.notifications = notifications;
            this.recentDocumentsManager = recentDocumentsManager;
            this.longJobManager = longJobManager;
            this.undoRedoManager = undoRedoManager;
            this.fileDialogManager = fileDialogManager;

            this.dataModelImporter.ImportFinished += DataModelImporterOnImportFinished;
            // The render job subscription is made in this handler, after the document reports that
            // it is initialized, rather than in the constructor.
            this.projectDocument.Initialized += ProjectDocumentOnInitialized;
        }

        private void ProjectDocumentOnInitialized(object sender, EventArgs e)
        {
            // Each Initialized raise adds another handler to the project's RenderJobs collection;
            // any change, whether add, remove or reset, marks jobs as unsaved.
            documentContext.Get<IUndoRedoDataProvider>().Project.RenderJobs.CollectionChanged +=
                (o, args) => { jobAddedSinceLastSaved = true; };
        }

        private void DataModelImporterOnImportFinished(object sender,
                                                       DataModelImportFinishedEventArgs e)
        {
            // The event data is not inspected, so every finished import sets the flag.
            modelImportedSinceLastSaved = true;
        }

        #endregion

        #region Properties

        public bool IsCurrentDocumentDirty
        {
            // Reflects only the undo/redo state; jobAddedSinceLastSaved is not part of this value,
            // although Closing also checks it.
            get { return undoRedoManager.IsModified; }
        }

        public SamplesAndRecentDocumentsManager RecentDocumentsManager
        {
            // Returns null when the injected manager is not a SamplesAndRecentDocumentsManager,
            // because of the as cast.
            get { return recentDocumentsManager as SamplesAndRecentDocumentsManager; }
        }

        #endregion

        #region Methods

        public void ClearDocumentDirtyFlag()
        {
            // Clears only the undo/redo flag; the two local unsaved flags keep their values.
            undoRedoManager.IsModified = false;
        }

        /// <summary>
        /// Handles exactly one local file and picks its handler by lowercase extension: image
        /// formats open the image viewer, .bif and .svpj open as a project, and every other
        /// extension starts a new project that imports the file as a model. Example: "Scene.PNG"
        /// becomes ".png" and opens the image viewer.
        /// </summary>
        public void OpenFile(DataModelImporterOptions importerOptions)
        {
            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                // VerifyAccess throws InvalidOperationException when called from a thread other
                // than the one that owns the dispatcher.
                VerifyAccess();
            }

            // Zero or several URIs are ignored here, although NewProjectWithModelFiles itself
            // accepts several.
            if (importerOptions.SourceUris.Count != 1)
            {
                return;
            }
            string file = importerOptions.SourceUris[0].LocalPath;
            // A missing file or a path with no extension returns silently without any
            // notification.
            if (!File.Exists(file))
            {
                return;
            }

            string extension = Path.GetExtension(file);
            if (string.IsNullOrEmpty(extension))
            {
                return;
            }

            // Lowercasing lets ".JPG" or ".Svpj" match the cases below.
            extension = extension.ToLowerInvariant();
            switch (extension)
            {
                case ".jpeg":
                case ".jpg":
                case ".png":
                case ".tif":
                case ".tiff":
                case ".tga":
                case ".dds":
                case ".hdr":
                case ".gif":
                case ".bmp":
                case ".psd":
                case ".exr":
                case ".bw":
                case ".rgba":
                case ".rgb":
                case ".sgi":
                    mainWindowController.OpenImageViewer(file);
                    break;
                case ".bif":
                case ".svpj":
                    OpenProject(file);
                    break;
                default:
                    // Any unrecognized extension reaches the model importer, which decides whether
                    // it can read the file.
                    NewProjectWithModelFiles(importerOptions);
                    break;
            }
        }

        /// <summary>
        /// Downloads a web file as a long job, then feeds the local path back into
        /// OpenFile(DataModelImporterOptions), so the download is routed by its extension like a
        /// local file. Download exceptions go to DownloadFailed and cancellation goes to
        /// ProjectDownloadCanceled.
        /// </summary>
        public void OpenFile(IWebFileViewModel file)
        {
            LongJobDelegate<string> job;

            // Chooses between the helper download that reports its own progress and the view
            // model's plain DownloadFile call.
            if(WebFileDownloadHelper.DownloadFilesWithProgress)
            {
                job = delegate
                      {
                          return DownloadProjectFileAsync(file);
                      };
            }
            else
            {
                job = delegate
                      {
                          return DownloadProjectFile(file);
                      };
            }

            // Both job variants throw when the returned path is empty, so an empty result reaches
            // DownloadFailed instead of the success callback.
            longJobManager.RunLongJob(job,
                                      delegate(string filename)
                                      {
                                          OpenFile(new DataModelImporterOptions(filename));
                                      },
                                      DownloadFailed,
                                      delegate
                                      {
                                          ProjectDownloadCanceled(file);
                                      });
        }

        /// <summary>
        /// Wraps the view model's own download in a load-category progress job with a single task
        /// weighted 0.75; aborting the progress job cancels the download and notifies the user.
        /// </summary>
        private string DownloadProjectFile(IWebFileViewModel projectFile)
        {
            string result = null;

            ProgressJob job = new ProgressJob
                              {
                                  Description = ApplicationLayerResource.DM_Downloading_and_Opening_Project_ProgressState,
                                  Category = ProgressCategories.Load,
                                  AbortionDelegate = delegate
                                                     {
                                                         ProjectDownloadCanceled(projectFile);
                                                     }
                              };
            // The task, progress state and job are disposed before the empty-result check, so the
            // progress display is gone before the exception is thrown.
            using (job)
            {
                using (IProgressState progress = progressManager.CreateJob(job))
                {
                    using (progress.CreateTask(0.75f, ApplicationLayerResource.DM_Downloading_Project_ProgressState + projectFile.ParsingName))
                    {
                        result = projectFile.DownloadFile();
                    }
                }
            }

            if (string.IsNullOrEmpty(result))
            {
                // This English message reaches DownloadFailed, which logs it but shows the user a
                // generic download notification instead.
                throw new Exception(string.Format("The project file {0} failed to download properly. Please try again later.", projectFile.ParsingName));
            }

            return result;
        }

        /// <summary>
        /// Same flow as DownloadProjectFile, but the helper performs the download against the
        /// progress state and reports error text through OnDownloadFailed.
        /// </summary>
        private string DownloadProjectFileAsync(IWebFileViewModel projectFile)
        {
            string result = null;

            ProgressJob job = new ProgressJob
            {
                Description = ApplicationLayerResource.DM_Downloading_and_Opening_Project_ProgressState,
                Category = ProgressCategories.Load,
                AbortionDelegate = delegate
                {
                    ProjectDownloadCanceled(projectFile);
                }
            };
            using (job)
            {
                using (IProgressState progress = progressManager.CreateJob(job))
                {
                    result = WebFileDownloadHelper.DownloadWebFile("Project", projectFile, progress, OnDownloadFailed);
                }
            }

            if (string.IsNullOrEmpty(result))
            {
                throw new Exception(string.Format("The project file {0} failed to download properly. Please try again later.", projectFile.ParsingName));
            }

            return result;
        }

        /// <summary>
        /// Shows the error text supplied by the download helper; this is separate from the
        /// exception path handled by DownloadFailed.
        /// </summary>
        private void OnDownloadFailed(string err)
        {
            notifications.Show(ApplicationLayerResource.ALR_File_Download_Error_Notification, err, NotificationButtons.OK, NotificationTypes.AssetLoadingError);
        }

        private void DownloadFailed(Exception exception)
        {
            Log.Error("Error downloading document!", exception);
            // The exception detail goes only to the log; the user sees the generic download
            // notification.
            notifications.ShowException(ExceptionNotificationTypes.Download, null);
        }

        /// <summary>
        /// The message is built from the parsing name, the download is cancelled, and then the user
        /// is informed.
        /// </summary>
        private void ProjectDownloadCanceled(IWebFileViewModel webFile)
        {
            string message = string.Format(ApplicationLayerResource.DM_Download_of_project_was_canceled_Notification,
                                           webFile.ParsingName);
            webFile.CancelDownload();
            notifications.Show(message, NotificationButtons.OK, NotificationTypes.AssetInformation);
        }

        /// <summary>
        /// Starts a blank project from the template, showing the loading indicator and resetting
        /// the unsaved flags first; the indicator is set here but not cleared by this method.
        /// </summary>
        public void NewProject()
        {
            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            // Read once so that the flag checked below matches the one the threading choice was
            // based on.
            bool enableThreading = longJobManager.EnableThreading;
            mainWindowViewModel.LoadingDocumentInfo = ApplicationLayerResource.DM_Creating_New_Project_Info;
            mainWindowViewModel.LoadingDocument = true;
            modelImportedSinceLastSaved = false;
            jobAddedSinceLastSaved = false;
            if (enableThreading)
            {
                // A background thread does not keep the process alive on exit; it is not joined,
                // so NewProject returns before the template has loaded.
                Thread thread = new Thread(NewProjectFromTemplateInternal) { IsBackground = true };
                thread.Start();
            }
            else
            {
                NewProjectFromTemplateInternal();
            }
        }

        /// <summary>
        /// Loads the template titled "My Project": the user's default project file when it exists,
        /// otherwise the project embedded in this assembly; if loading the user's file throws
        /// anything, the embedded project is used instead.
        /// </summary>
        private void NewProjectFromTemplateInternal()
        {
            // Reset again because this also runs from NewProjectWithModelFilesInternal, possibly
            // later on a dispatcher callback.
            modelImportedSinceLastSaved = false;
            jobAddedSinceLastSaved = false;
            if (File.Exists(userSettings.DefaultProjectPath))
            {
                try
                {
                    projectDocument.NewProjectFromTemplate("My Project", userSettings.DefaultProjectPath);
                }
                catch
                {
                    // GetManifestResourceStream returns null when no resource with this exact
                    // manifest name exists in the executing assembly.
                    projectDocument.NewProjectFromTemplate("My Project", Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.Rendering.ApplicationLayer.Default Project.svpj"));
                }
            }
            else
            {
                projectDocument.NewProjectFromTemplate("My Project", Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.Rendering.ApplicationLayer.Default Project.svpj"));
            }
        }

        /// <summary>
        /// Shows a loading title and creates a new project into which the given model files are
        /// imported. Example: one URI ending in "part.step" gives the title "part.step"; three URIs
        /// give "3 models".
        /// </summary>
        public void NewProjectWithModelFiles(DataModelImporterOptions importerOptions)
        {
            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            modelImportedSinceLastSaved = false;
            jobAddedSinceLastSaved = false;
            string title = importerOptions.SourceUris.Count == 1
                          ? Path.GetFileName(importerOptions.SourceUris[0].LocalPath)
                          : importerOptions.SourceUris.Count + " models";
            mainWindowViewModel.LoadingDocumentInfo = ApplicationLayerResource.DM_Creating_New_Project_with_Info +
                                                      title;
            mainWindowViewModel.LoadingDocument = true;

            if (longJobManager.EnableThreading)
            {
                // With threading enabled the work is posted to the current dispatcher with a 275
                // ms delay rather than run on a new thread, so this call returns before the
                // project exists.
                DelayInvoke.OnCurrentDispatcher(new VoidDelegate(() =>
                {
                    NewProjectWithModelFilesInternal(importerOptions);
                }), TimeSpan.FromMilliseconds(275));
            }
            else
            {
                NewProjectWithModelFilesInternal(importerOptions);
            }
        }

        private void NewProjectWithModelFilesInternal(DataModelImporterOptions importerOptions)
        {
            // The template load completes first, and the import then runs afterwards; both execute
            // on the same thread.
            NewProjectFromTemplateInternal();
            dataModelImporter.Import(importerOptions);
        }

        /// <summary>
        /// Opens a project with palette mode turned off.
        /// </summary>
        public void OpenProject(string file) => OpenProject(file, false);

        /// <summary>
        /// Opens a project without any file browse or dialogs. To reduce flickering as
        /// everything gets created, the project is loaded on a separate background thread.
        /// </summary>
        /// <param name="file">project to load</param>
        public void OpenProjectFor3dcc(string file)
        {
            // Unlike OpenProject, a missing file throws here rather than showing a notification.
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("File not found: " + file);
            }

            // Palette mode is always off for this entry point.
            documentContext.Get<EasyModeViewModel>().IsPaletteMode = false;

            mainWindowViewModel.LoadingDocumentInfo =
                string.Format(ApplicationLayerResource.DM_Opening_Info, Path.GetFileName(file));
            mainWindowViewModel.LoadingDocument = true;

            // No logic to check windows, etc. for 3dcc use
            mainWindowController.CloseAllViewports();

            // Load project file on different thread
            Exception openEx = null;
            bool loadFinished = false;

            // The worker loads the file, logs and stores any exception in openEx, and in its
            // finally block posts a main-dispatcher action that re-enables editing and then sets
            // loadFinished for the polling loop below.
            Thread t = new Thread(() =>
            {
                try
                {
                    projectDocument.LoadProjectFile(file, false);
                }
                catch (Exception e)
                {
                    // Walks down through nested InvalidOperationException wrappers to find an
                    // XmlException; the walk starts from the inner exception, so the top-level
                    // exception itself is never tested. Example: IOE wrapping IOE wrapping
                    // XmlException logs the XmlException; a chain ending in null logs the original
                    // exception.
                    Exception original = e.InnerException;
                    while (original is InvalidOperationException)
                    {
                        original = original.InnerException;
                    }

                    if (original is XmlException)
                    {
                        Log.Error("Error deserializing Project XML!", original);
                    }
                    else
                    {
                        Log.Error("Error opening project!", e);
                    }

                    // Kept so the calling thread can rethrow it after the wait.
                    openEx = e;
                }
                finally
                {
                    DelayInvoke.OnMainDispatcher(new VoidDelegate(() =>
                    {
                        if (mainWindowViewModel.CurrentDocument != null)
                        {
                            mainWindowViewModel.CurrentDocument.DocumentEditingEnabled = true;
                        }
                    }), TimeSpan.Zero);
                    loadFinished = true;
                }
            }) { IsBackground = true };

            t.Start();

            //  stall until loading is done
            while (!loadFinished)
            {
                // The calling thread polls every 200 ms and pumps the dispatcher through DoEvents,
                // so UI work and the loader's posted callbacks keep running while it waits.
                Log.Debug("Waiting for load to finish...");

                DoEvents();
                Thread.Sleep(200);
            }

            // Everything is loaded
            mainWindowViewModel.LoadingDocument = false;

            // The load failure surfaces as an exception on the caller's thread, after the loading
            // indicator has already been cleared.
            if (openEx != null)
            {
                throw openEx;
            }

            Log.Info("Successfully loaded project: " + file);
        }

        /// <summary>
        /// Pushes a nested dispatcher frame and queues ExitFrame at Background priority, so queued
        /// work of higher priority, such as input and rendering, runs before the frame ends and
        /// control returns.
        /// </summary>
        private void DoEvents()
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Windows.Threading.DispatcherOperationCallback(ExitFrame), frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// Ends the nested frame pushed by DoEvents once the dispatcher reaches Background priority
        /// work.
        /// </summary>
        private object ExitFrame(object f)
        {
            ((System.Windows.Threading.DispatcherFrame)f).Continue = false;
            return null;
        }

        /// <summary>
        /// Sets palette mode, validates the file, closes all viewports, checks the file against the
        /// PDM vault and hands it to OpenProjectInternal as a new project. Failures thrown
        /// synchronously are reported here; failures on OpenProjectInternal's worker thread are
        /// reported by that method itself.
        /// </summary>
        public void OpenProject(string file, bool bPaletteMode)
        {
            documentContext.Get<EasyModeViewModel>().IsPaletteMode = bPaletteMode;

            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            if (!File.Exists(file))
            {
                // A missing file is reported by name and nothing else changes.
                notifications.Show(ApplicationLayerResource.DM_Cannot_find_project_file_Notification +
                                   Path.GetFileName(file),
                                   NotificationButtons.OK,
                                   NotificationTypes.GenericError);
                return;
            }

            mainWindowViewModel.LoadingDocumentInfo = string.Format(ApplicationLayerResource.DM_Opening_Info,
                                                                    Path.GetFileName(file));
            mainWindowViewModel.LoadingDocument = true;

            // CloseAllViewports returning false aborts the open and hides the loading indicator
            // again.
            if (!mainWindowController.CloseAllViewports())
            {
                mainWindowViewModel.LoadingDocument = false;
                return;
            }

            try
            {
                // The vault check runs before the load starts, inside the same try so its failures
                // are reported like load failures.
                PdmVaultFileCheck(file);
                OpenProjectInternal(file, true);
            }
            catch (Exception exception)
            {
                Log.Error("Error loading file " + file, exception);
                string message = string.Format(
                    ApplicationLayerResource.DM_Error_loading_document_Notification, file,
                    exception.Message);
                notifications.Show(message, NotificationButtons.OK, NotificationTypes.GenericError);
                // The document is told the load failed before the indicator is cleared.
                projectDocument.LoadFailed();
                mainWindowViewModel.LoadingDocument = false;
                return;
            }

            // Applied right after the load starts; with threading enabled the load may still be
            // running at this point.
            if (userSettings.StartEasyMode)
            {
                mainWindowViewModel.IsEasyModeActive = true;
            }
        }

        /// <summary>
        /// Opens a recovered project from a folder through LoadProjectFolder; a missing folder
        /// returns silently, and the folder is loaded only through a long job, which is started
        /// when EnableThreading is true.
        /// </summary>
        public void OpenShadowRecoverProject(string folderPath)
        {
            documentContext.Get<EasyModeViewModel>().IsPaletteMode = false;

            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            if (!Directory.Exists(folderPath))
            {
                return;
            }

            mainWindowViewModel.LoadingDocumentInfo = string.Format(ApplicationLayerResource.DM_Opening_Info,
                MainResource.AS_Recovered_Project);
            mainWindowViewModel.LoadingDocument = true;

            if (!mainWindowController.CloseAllViewports())
            {
                mainWindowViewModel.LoadingDocument = false;
                return;
            }

            try
            {
                if (longJobManager.EnableThreading)
                {
                    // No success or failure callback is passed; the catch below handles exceptions
                    // thrown out of RunLongJob itself.
                    longJobManager.RunLongJob(() => projectDocument.LoadProjectFolder(folderPath), null);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error loading file " + folderPath, e);

                projectDocument.LoadFailed();
                mainWindowViewModel.LoadingDocument = false;
                return;
            }

            if (userSettings.StartEasyMode)
            {
                mainWindowViewModel.IsEasyModeActive = true;
            }
        }

        /// <summary>
        /// Either loads the file as the new document (loadNewProject true) or merges it into the
        /// visible viewport's currents through the assimilation manager. With threading enabled all
        /// of this runs on a background thread and every UI change is posted to the main
        /// dispatcher. Either way the path is recorded as recent once the work has been started.
        /// </summary>
        private void OpenProjectInternal(string file, bool loadNewProject)
        {
            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            if (longJobManager.EnableThreading)
            {
                Thread thread = new Thread(() =>
                                           {
                                               try
                                               {
                                                   if (loadNewProject)
                                                   {
                                                       // In the threaded path the renderer API manager is
                                                       // initialized on the worker before the file is
                                                       // loaded.
                                                       mainWindowController.InitializeRendererApiManager(false);
                                                       projectDocument.LoadProjectFile(file, false);
                                                   }
                                                   else
                                                   {
                                                       // Editing is disabled while assimilating; the
                                                       // finally block below re-enables it.
                                                       DelayInvoke.OnMainDispatcher(new VoidDelegate(() =>
                                                       {
                                                           if (mainWindowViewModel.CurrentDocument != null)
                                                           {
                                                               mainWindowViewModel.CurrentDocument.DocumentEditingEnabled = false;
                                                           }
                                                       }), TimeSpan.Zero);

                                                       // With no visible viewport nothing is assimilated
                                                       // and no message is shown.
                                                       IContext viewContext = mainWindowController.FindVisibleViewportViewContext();
                                                       if (viewContext != null)
                                                       {
                                                           IProjectCurrents targetProjectCurrents = viewContext.Get<IProjectCurrents>();

                                                           using (IProgressState progress = progressManager.CreateJob(ApplicationLayerResource.DM_Assimilating_project_file_ProgressState))
                                                           {
                                                               // AssimilateProject runs on the worker and returns
                                                               // an action that is then posted to the main
                                                               // dispatcher; the progress job is disposed once that
                                                               // action is scheduled, not once it has run.
                                                               Action completionAction = projectAssimilationManager.AssimilateProject(file,
                                                                   ProjectAssimilationManager.SourceMode.All,
                                                                   ProjectAssimilationManager.TargetMode.MergeIntoCurrents,
                                                                   targetProjectCurrents,
                                                                   progress);

                                                               DelayInvoke.OnMainDispatcher(() =>
                                                               {
                                                                   SafelyExecuteAssimilationCompletionAction(completionAction, file);
                                                               }, TimeSpan.Zero);
                                                           }
                                                       }
                                                   }
                                               }
                                               catch (Exception exception)
                                               {
                                                   // Same unwrapping as in OpenProjectFor3dcc, so XML
                                                   // deserialization errors are logged by their own
                                                   // exception.
                                                   Exception original = exception.InnerException;
                                                   while (original is InvalidOperationException)
                                                   {
                                                       original = original.InnerException;
                                                   }

                                                   if (original is XmlException)
                                                   {
                                                       Log.Error("Error deserializing Project XML!", original);
                                                   }
                                                   else
                                                   {
                                                       Log.Error("Error opening project!", exception);
                                                   }

                                                   // All user-visible failure handling runs on the main
                                                   // dispatcher: the notification, LoadFailed, a vault
                                                   // check with an empty name and clearing the loading
                                                   // indicator.
                                                   DelayInvoke.OnMainDispatcher(new VoidDelegate(() =>
                                                   {
                                                       string message = string.Format(
                                                           ApplicationLayerResource.DM_Error_loading_document_Notification, file,
                                                           exception.Message);
                                                       notifications.Show(message, NotificationButtons.OK,
                                                           NotificationTypes.GenericError);
                                                       projectDocument.LoadFailed();
                                                       PdmVaultFileCheck(string.Empty);
                                                       mainWindowViewModel.LoadingDocument = false;
                                                   }), TimeSpan.Zero);
                                               }
                                               finally
                                               {
                                                   // Runs on success and on failure, so editing is
                                                   // re-enabled in both cases.
                                                   DelayInvoke.OnMainDispatcher(new VoidDelegate(() => 
                                                   {
                                                       if (mainWindowViewModel.CurrentDocument != null)
                                                       {
                                                           mainWindowViewModel.CurrentDocument.DocumentEditingEnabled = true;
                                                       }
                                                    }), TimeSpan.Zero);
                                               }
                                           }) { IsBackground = true };
                thread.Start();
            }
            else
            {
                if (loadNewProject)
                {
                    // The inline path has no try/catch and does not initialize the renderer API
                    // manager; exceptions propagate to OpenProject's catch.
                    projectDocument.LoadProjectFile(file, false);
                }
                else
                {
                    IContext viewContext = mainWindowController.FindVisibleViewportViewContext();
                    if (viewContext != null)
                    {
                        IProjectCurrents targetProjectCurrents = viewContext.Get<IProjectCurrents>();

                        using (IProgressState progress = progressManager.CreateJob(ApplicationLayerResource.DM_Assimilating_project_file_ProgressState))
                        {
                            // The inline assimilation is computed synchronously and its returned
                            // action is posted directly, without the
                            // SafelyExecuteAssimilationCompletionAction wrapper.
                            DelayInvoke.OnMainDispatcher(projectAssimilationManager.AssimilateProject(file,
                                ProjectAssimilationManager.SourceMode.All,
                                ProjectAssimilationManager.TargetMode.MergeIntoCurrents,
                                targetProjectCurrents,
                                progress), TimeSpan.Zero);
                        }
                    }
                }
            }

            // In the threaded path this runs before the worker has finished, and also when the
            // load later fails.
            recentDocumentsManager.NoteRecentDocument(file);
        }

        /// <summary>
        /// Runs the assimilation completion action on the main dispatcher; any exception is logged
        /// with the same XML unwrapping and reported through a notification posted to the
        /// dispatcher again. Unlike the load failure path, it does not call LoadFailed or clear the
        /// loading indicator.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Anything can explod here")]
        private void SafelyExecuteAssimilationCompletionAction(Action completionAction, string filename)
        {
            try
            {
                completionAction();
            }
            catch (Exception exception)
            {
                Exception original = exception.InnerException;
                while (original is InvalidOperationException)
                {
                    original = original.InnerException;
                }

                if (original is XmlException)
                {
                    Log.Error("Error deserializing Project XML!", original);
                }
                else
                {
                    Log.Error("Error opening project!", exception);
                }

                DelayInvoke.OnMainDispatcher(new VoidDelegate(() =>
                {
                    string message = string.Format(
                        ApplicationLayerResource.DM_Error_loading_document_Notification, filename,
                        exception.Message);
                    notifications.Show(message, NotificationButtons.OK,
                        NotificationTypes.GenericError);
                }), TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Takes the first view context found among the document context's descendants, itself
        /// included; returns null when there is none, and that null is what the save methods then
        /// pass on.
        /// </summary>
        private IProjectCurrents GetCurrentCurrents()
        {
            IViewBaseContext viewContext = documentContext.FindAllDescendentsInclusive<IViewBaseContext>()
               .FirstOrDefault();
            return viewContext != null ? viewContext.Get<IProjectCurrents>() : null;
        }

        /// <summary>
        /// Pauses all viewport renderers, obtains the rendering options, and then takes a snapshot,
        /// runs a raster render, or starts a queued, live or offline render. Every early exit
        /// unpauses the renderers; the raster path unpauses only in its completion callback.
        /// </summary>
        public void Render(bool showOptionsDialog, bool showInExternalWindow, IProjectCurrents projectCurrents)
        {
            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            //Trigger the survey notification popup if the user has not completed the survey and has rendered 10 times
            SurveyNotificationController SurveyController = new SurveyNotificationController(userSettings);
            SurveyController.Savesurvey(true);
            if (userSettings.SurveyCompleted == false)
            {
                if (SurveyController.Link.Equals(""))
                {
                    //if source return empty link, assume this is not an international version and supress the survey notification
                    userSettings.SurveyCompleted = true;
                }
                else
                {

                    // The survey dialog appears only when the stored launch count equals exactly
                    // 10; the count is not changed here.
                    if (userSettings.TimesRenderLaunched == 10)
                    {
                        SurveyNotification SurNot = new SurveyNotification(SurveyController);
                        SurNot.ShowDialog();
                    }
                }
            }

            // Paused with the Rendering reason, which every branch below undoes with the same
            // reason.
            mainWindowViewModel.PauseAllRenderers(RendererPausedReason.Rendering);

            RenderingOptionsViewModel renderingOptionsViewModel = null;
            renderingOptionsViewModel = GetRenderingUserOptionsFromDialog(showOptionsDialog);

            // A cancelled dialog and a save-only close both resume the renderers and stop.
            if (renderingOptionsViewModel == null)
            {
                mainWindowViewModel.UnpauseAllRenderers(RendererPausedReason.Rendering);
                return;
            }
            if (renderingOptionsViewModel.SaveSettingsOnly)
            {
                mainWindowViewModel.UnpauseAllRenderers(RendererPausedReason.Rendering);
                return;
            }

            if (renderingOptionsViewModel.CurrentCaptureMode == CaptureMode.Snapshot)
            {
                // Snapshot mode uses the visible viewport; Render and Hybrid display methods
                // capture rendered output, and any other method captures a drawing snapshot into
                // the output folder.
                IContext activeViewContext = mainWindowController.FindVisibleViewportViewContext();
                var snapshotManager = activeViewContext.Get<ISnapshotManager>();
                var viewportVm = activeViewContext.Get<ViewportViewModel>();
                if (viewportVm.DisplayMethod == DisplayMethodEnum.Render ||
                    (viewportVm.DisplayMethod == DisplayMethodEnum.Hybrid))
                {
                    snapshotManager.TakeRenderSnapshot(renderingOptionsViewModel.OutputFolder);
                }
                else // Raster
                {
                    snapshotManager.TakeDrawingSnapshot(renderingOptionsViewModel.OutputFolder);
                }
                mainWindowViewModel.UnpauseAllRenderers(RendererPausedReason.Rendering);
                return;
            }

            // Raster rendering pauses document updates and the viewport's raster drawing, and the
            // completion callback restores them; this method returns at once because the raster
            // render finishes through that callback.
            if (renderingOptionsViewModel.RenderingMethodViewModel.RenderingMethodMode == RenderingMethodEnum.Raster)
            {
                IContext activeViewContext = mainWindowController.FindVisibleViewportViewContext();

                IRendererDocumentManager neurayDocumentManager = documentContext.Get<IRendererDocumentManager>();
                neurayDocumentManager.PauseUpdates = true;
                NeurayProjectDrawingController rasterDisplayController = activeViewContext.GetService<NeurayProjectDrawingController>();
                rasterDisplayController.EnableDrawing = false;

                activeViewContext.Get<IRasterRenderer>().DoRasterRendering(renderingOptionsViewModel, () =>
                {
                    mainWindowViewModel.UnpauseAllRenderers(RendererPausedReason.Rendering);
                    neurayDocumentManager.PauseUpdates = false;
                    rasterDisplayController.EnableDrawing = true;
                });
                return;
            }

            //resume our normal renderers
            mainWindowViewModel.UnpauseAllRenderers(RendererPausedReason.Rendering);

            // The renderers are unpaused before the new render starts, so the viewports resume
            // while the output render is set up.
            RenderInNewViewport(renderingOptionsViewModel, projectCurrents);
        }

        /// <summary>
        /// Repeats a previous render job with its stored settings and returns whether it started.
        /// The output prefix has any trailing " (n)" removed and then gets a fresh prefix from
        /// GetOutputFilenamePrefix. Returns false for a null job, a missing controller, a failed
        /// running check or a failed Initialize.
        /// </summary>
        public bool RepeatRender(VizJobInfoVm jobInfoVm, IProjectCurrents projectCurrents)
        {
            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            if (jobInfoVm == null)
            {
                return false;
            }

            // The device configuration is cloned so the new render does not share the stored job's
            // configuration object.
            IRenderDefinition renderDefinition = jobInfoVm.RenderOutputSettings.ToRenderDefinition();

            IRenderDeviceConfiguration deviceConfig =
                    (IRenderDeviceConfiguration) jobInfoVm.DeviceConfiguration.Clone();

            // Matches one whitespace character, a parenthesised run of digits and the end.
            // Example: "Kitchen (12)" becomes "Kitchen", while "Kitchen(12)" stays unchanged
            // because the space is required.
            string regexString = Regex.Replace(renderDefinition.OutputPrefix, @"\s\([0-9]*\)$", string.Empty);
            string prefixName = RenderingOptionsViewModel.GetOutputFilenamePrefix(renderDefinition.OutputPath,
                                                                                  regexString, mainWindowController);

            renderDefinition.OutputPrefix = prefixName;
            // The project name is set to the same new prefix.
            renderDefinition.ProjectName = prefixName; 

            IRenderOutputController rendererOutputController;

            // Visualize jobs render inline through the document-level controller; offline and
            // queue jobs render from a saved copy.
            if (jobInfoVm.RenderApplication == RenderApplication.Visualize)
            {
                rendererOutputController = documentContext.Get<InlineRenderOutputController>();
            }
            else
            {
                // Both the offline and queue paths render from a saved copy of the project.
                bool offline = jobInfoVm.RenderApplication == RenderApplication.OfflineRenderer;

                // Save a copy of the current project
                string tempProjectDirectory = Path.Combine(PathSettings.FolderPaths.TempViz, "RenderJob" + DateTime.Now.Ticks);

                // Only the cameras, configurations, model sets and animation sets chosen in the
                // original job are written to the copy.
                projectDocument.SaveUnpackagedProjectData(projectCurrents, tempProjectDirectory, true,
                                                          jobInfoVm.JobInfo.RenderOutputSettings.OutputSettings.Cameras,
                                                          jobInfoVm.JobInfo.RenderOutputSettings.OutputSettings.Configurations,
                                                          jobInfoVm.JobInfo.RenderOutputSettings.OutputSettings.ModelSets,
                                                          jobInfoVm.JobInfo.RenderOutputSettings.OutputSettings.AnimationSets, false);
                renderDefinition.Filename = tempProjectDirectory;

                // Get the RenderOutputController 
                IHierarchicalContext viewContext =
                        mainWindowViewModel.CurrentViewport.Context as IHierarchicalContext;
                // Resolves to null when the current viewport's context is not hierarchical, which
                // makes the check below return false.
                rendererOutputController = offline
                                               ? viewContext != null
                                                     ? viewContext.Get<OfflineRenderOutputController>()
                                                     : null
                                               : viewContext != null
                                                     ? viewContext.Get<QueueRenderOutputController>()
                                                     : null;
            }

            // The running check also applies to the inline controller used for Visualize jobs.
            if (rendererOutputController == null || !rendererOutputController.CheckOfflineRunning())
            {
                return false;
            }

            if (!rendererOutputController.Initialize(projectCurrents, renderDefinition,
                                                     deviceConfig, mainWindowViewModel.ProductSettings))
            {
                return false;
            }

            rendererOutputController.StartRenderingInNewViewport(null);

            return true;
        }

        /// <summary>
        /// Reads the output folder without showing a dialog; InitializeForRender still runs on the
        /// shared options view model as a side effect.
        /// </summary>
        public string GetOutputFolderFromRenderingOptions()
        {
            RenderingOptionsViewModel renderingOptions = GetRenderingUserOptionsFromDialog(false);

            return renderingOptions != null ? renderingOptions.OutputFolder : string.Empty;
        }

        /// <summary>
        /// Chooses the output controller, render definition and device configuration for one of
        /// three cases, queued, live inline or offline, and then initializes and starts the render.
        /// Queued and offline renders read from a fresh copy of the project saved under TempViz;
        /// live renders read the project's data store directly.
        /// </summary>
        private void RenderInNewViewport(RenderingOptionsViewModel renderingOptionsViewModel, IProjectCurrents projectCurrents)
        {
            IRenderOutputController rendererOutputController = null;
            IRenderDefinition renderDefinition;
            IRenderDeviceConfiguration deviceConfiguration;

            // dynamically discover if animation and make animation flag 
            bool isAnimationRender = renderingOptionsViewModel.CurrentRenderMode == CaptureMode.Animation
                ? true
                : Enumerable.Any<ICameraSequenceAnimationDataModel>(projectCurrents.CurrentAnimationSet.Animations.OfType<ICameraSequenceAnimationDataModel>());

            // Queued renders work from a saved copy of the project in a new temporary folder.
            if (renderingOptionsViewModel.IsForQueuedRender)
            {
                // Save a copy of the current project
                string tempProjectDirectory = Path.Combine(PathSettings.FolderPaths.TempViz, "RenderJob" + DateTime.Now.Ticks);
                projectDocument.SaveUnpackagedProjectData(projectCurrents, tempProjectDirectory, true,
                                                          null, null, null, null, false);
                // The queue controller comes from the current viewport's context, cast directly to
                // IHierarchicalContext.
                rendererOutputController = ((IHierarchicalContext)mainWindowViewModel.CurrentViewport.Context).Get<QueueRenderOutputController>();
                // The queued render uses the dialog's filename prefix, whereas the live and
                // offline branches use the project's file name.
                renderDefinition = renderingOptionsViewModel.BuildRenderDefinition(renderingOptionsViewModel.OutputFilenamePrefix, tempProjectDirectory, false);
                renderDefinition.RenderApplication = RenderApplication.Queue;
                deviceConfiguration = renderingOptionsViewModel.RenderDeviceModeViewModel.DeviceConfiguration;
            }
            else if (userSettings.IsLiveRender)
            {
                rendererOutputController = documentContext.Get<InlineRenderOutputController>();
                if (rendererOutputController == null)
                {
                    return;
                }
                if (!rendererOutputController.CheckOfflineRunning())
                {
                    return;
                }
                var undoRedoProvider = documentContext.Get<IUndoRedoDataProvider>();
                // The live render points at the undo/redo data store's root directory instead of a
                // saved copy.
                renderDefinition = renderingOptionsViewModel.BuildRenderDefinition(Path.GetFileNameWithoutExtension(projectDocument.Filename), undoRedoProvider.ProjectDataStore.RootDirectory, false);
                renderDefinition.RenderApplication = RenderApplication.Visualize;
                // The device configuration is copied from user settings for the active renderer
                // API.
                deviceConfiguration = RenderDeviceConfiguration.CopyFromUserSettings(userSettings, documentContext.Get<IRendererApiManager>().RendererApi);
            }
            else
            {
                var viewContext = mainWindowViewModel.CurrentViewport.Context as IHierarchicalContext;
                if (viewContext != null)
                {
                    rendererOutputController = viewContext.Get<OfflineRenderOutputController>();
                }
                // UserPausedRendering is set before the controller checks, so it stays set even
                // when this branch returns early.
                mainWindowViewModel.UserPausedRendering = true;
                if (rendererOutputController == null)
                {
                    return;
                }
                if (!rendererOutputController.CheckOfflineRunning())
                {
                    return;
                }
                
                // Save a copy of the current project
                string tempProjectDirectory = Path.Combine(PathSettings.FolderPaths.TempViz, "RenderJob" + DateTime.Now.Ticks);
                // DateTime.Now.Ticks gives each render its own folder name; the folder is created
                // before the project copy is written.
                Directory.CreateDirectory(tempProjectDirectory);
                projectDocument.SaveUnpackagedProjectData(projectCurrents, tempProjectDirectory, true,
                                                          null, null, null, null, false);

                renderDefinition = renderingOptionsViewModel.BuildRenderDefinition(Path.GetFileNameWithoutExtension(projectDocument.Filename),
                                                                                   tempProjectDirectory, false);
                renderDefinition.RenderApplication = RenderApplication.OfflineRenderer;
                // UseforOffline selects the user-settings device configuration over the one chosen
                // in the dialog.
                if (renderingOptionsViewModel.RenderDeviceModeViewModel.UseforOffline)
                {
                    deviceConfiguration = RenderDeviceConfiguration.CopyFromUserSettings(userSettings, documentContext.Get<IRendererApiManager>().RendererApi);
                }
                else
                {
                    deviceConfiguration = renderingOptionsViewModel.RenderDeviceModeViewModel.DeviceConfiguration;
                }
            }

            // A failed Initialize stops silently without a notification.
            if (!rendererOutputController.Initialize(projectCurrents, renderDefinition,
                deviceConfiguration, mainWindowViewModel.ProductSettings))
            {
                return;
            }

            rendererOutputController.StartRenderingInNewViewport(null);
        }

        /// <summary>
        /// Returns the shared document-level options view model after calling InitializeForRender;
        /// with the dialog it returns null when the user does not accept, otherwise the view model
        /// carrying the window's save-only and queued choices.
        /// </summary>
        private RenderingOptionsViewModel GetRenderingUserOptionsFromDialog(bool showOptionsDialog)
        {
            // Apply the user chosen options to the Renderer
            RenderingOptionsViewModel renderingOptionsViewModel = documentContext.Get<RenderingOptionsViewModel>();
            renderingOptionsViewModel.InitializeForRender();

            if (!showOptionsDialog)
            {
                return renderingOptionsViewModel;
            }

            RenderingOptionsWindow renderingOptionsWindow = new RenderingOptionsWindow
            {
                DataContext = renderingOptionsViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = mainWindowController.Window
            };
            bool? dialogResult = renderingOptionsWindow.ShowDialog();
            
            // ShowDialog returning false or null both count as a cancel, which Render treats as an
            // abort.
            if (!dialogResult.HasValue || !dialogResult.Value)
            {
                return null;
            }
            
            // Copying these flags onto the view model lets Render branch on them without access to
            // the window.
            renderingOptionsViewModel.SaveSettingsOnly = renderingOptionsWindow.SaveAndClose;
            renderingOptionsViewModel.IsForQueuedRender = renderingOptionsWindow.IsForQueuedRender;
            return renderingOptionsViewModel;
        }

        public void UnloadProjectDocument()
        {
            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            // The PDM vault is shut down before the document itself.
            PdmShutdown();
            projectDocument.Shutdown();
        }

        private void PdmVaultFileCheck(string filename)
        {
            documentContext.Get<PDMVaultController>().PdmVaultFileCheck(filename);
        }

        private void PdmShutdown()
        {
            documentContext.Get<PDMVaultController>().PdmShutdown();
        }

        /// <summary>
        /// Saves to the confirmed filename, falling back to Save As when the name is unconfirmed or
        /// the existing file is read-only and the user agrees. The asynchronous save reports
        /// failures through SaveFailed, and the unsaved flags are cleared once the save has been
        /// started.
        /// </summary>
        public void SaveProject(bool synchronous = false)
        {
            if (!projectDocument.FilenameConfirmed)
            {
                SaveProjectAs(synchronous);
                return;
            }

            if (File.Exists(projectDocument.Filename) &&
                (File.GetAttributes(projectDocument.Filename) & FileAttributes.ReadOnly) != 0)
            {
                NotificationResult result = notifications.Show(ApplicationLayerResource.DM_The_project_filename_specified_Message,
                                                               NotificationButtons.OKCancel,
                                                               NotificationTypes.GenericQuestion);
                if (result == NotificationResult.OK)
                {
                    SaveProjectAs(synchronous);
                }

                return;
            }

            // Captured in a local so the long job saves to the name current at the time of the
            // call.
            string projectFilename = projectDocument.Filename;

            if (synchronous)
            {
                projectDocument.SaveProjectFile(GetCurrentCurrents(), projectFilename, false);
            }
            else
            {
                try
                {
                    // Failures inside the job go to SaveFailed; the catch below only sees
                    // exceptions thrown while starting the job.
                    longJobManager.RunLongJob(() => projectDocument.SaveProjectFile(GetCurrentCurrents(), projectFilename, false),
                                              null,
                                              SaveFailed);
                }
                catch (Exception e)
                {
                    Log.Error("Error saving project!", e);
                }
            }

            modelImportedSinceLastSaved = false;
            jobAddedSinceLastSaved = false;
        }

        /// <summary>
        /// Saves synchronously to the given path without the read-only check, recent list, vault
        /// check or flag reset.
        /// </summary>
        public void SaveProjectAsFor3dcc(string filename)
        {
            projectDocument.SaveProjectFile(GetCurrentCurrents(), filename, false);
        }

        /// <summary>
        /// The exception detail is logged; the user sees the generic saving notification.
        /// </summary>
        private void SaveFailed(Exception exception)
        {
            Log.Error("Error saving document!", exception);
            notifications.ShowException(ExceptionNotificationTypes.Saving, null);
        }

        /// <summary>
        /// Prepares the shared save dialog and saves to the chosen path. An unsaved project starts
        /// in the projects folder with the untitled name; an .svpj keeps its name; an old .bif
        /// keeps its base name with the default project extension. If the chosen file exists and is
        /// read-only, accepting the prompt reopens this dialog through SaveProjectAs(false).
        /// </summary>
        public void SaveProjectAs(bool synchronous = false)
        {
            System.Windows.Forms.SaveFileDialog dlg = fileDialogManager.SaveProjectFileDialog;
            dlg.AddExtension = true;
            
            if (string.IsNullOrEmpty(projectDocument.Filename))
            {
                dlg.InitialDirectory = userSettings.ProjectsFolder;
                dlg.FileName = ApplicationLayerResource.DM_Untitled_Project_Sldvpj_Filename;
            }
            else
            {
                dlg.InitialDirectory = Path.GetDirectoryName(projectDocument.Filename);
                if (!IsOldBIFFile)
                {   // svpj
                    dlg.FileName = Path.GetFileName(projectDocument.Filename);
                }
                else
                {   // bif
                    // Example: "Old.bif" becomes "Old" and then gets the default project
                    // extension; Path.ChangeExtension adds the dot when needed.
                    dlg.FileName = Path.ChangeExtension(Path.GetFileNameWithoutExtension(projectDocument.Filename), DaldarixFileOperations.PROJECT_DEFAULT_FILE_EXTENSION);
                }
            }

            // Cancelling the dialog returns without saving and without touching the unsaved flags.
            if (dlg.ShowDialog(fileDialogManager.Win32Window) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            if (File.Exists(dlg.FileName) &&
                (File.GetAttributes(dlg.FileName) & FileAttributes.ReadOnly) != 0)
            {
                NotificationResult result = notifications.Show(ApplicationLayerResource.DM_The_project_filename_specified_Message,
                                                               NotificationButtons.OKCancel,
                                                               NotificationTypes.GenericQuestion);
                if (result == NotificationResult.OK)
                {
                    // The retry always runs asynchronously, whatever was passed as synchronous.
                    SaveProjectAs(false);
                }

                return;
            }

            SaveProjectAs(dlg.FileName, synchronous);
        }

        /// <summary>
        /// Saves to the given path and then records it as recent and checks it against the PDM
        /// vault. In the asynchronous path those follow-up steps run in the success callback, so
        /// they are skipped when the save fails; no failure callback is passed.
        /// </summary>
        public void SaveProjectAs(string fileName, bool synchronous = false)
        {
            if (modelImportedSinceLastSaved)
            {
                modelImportedSinceLastSaved = true;
            }

            if (synchronous)
            {
                projectDocument.SaveProjectFile(GetCurrentCurrents(), fileName, false);
                recentDocumentsManager.NoteRecentDocument(fileName);
                PdmVaultFileCheck(fileName);
            }
            else
            {
                longJobManager.RunLongJob(() => { projectDocument.SaveProjectFile(GetCurrentCurrents(), fileName, false); },
                                          () => { recentDocumentsManager.NoteRecentDocument(fileName);
                                                  PdmVaultFileCheck(fileName); });
            }
            // Both unsaved flags are cleared once the save has been started, in either mode.
            modelImportedSinceLastSaved = false;
            jobAddedSinceLastSaved = false;
        }

        /// <summary>
        /// False until the filename is confirmed; otherwise compares the extension with the
        /// unsupported project extension ignoring case, so ".BIF" also matches.
        /// </summary>
        public bool IsOldBIFFile
        {
            get
            {
                if (!projectDocument.FilenameConfirmed)
                {
                    return false;
                }

                return string.Compare(Path.GetExtension(projectDocument.Filename), DaldarixFileOperations.PROJECT_UNSUPPORTED_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        /// <summary>
        /// Sets eventArgs.ClosingOptions to decide whether the document may close. An inline render
        /// in progress always cancels; a project with no undo/redo changes and no job changes
        /// leaves ClosingOptions untouched. When changes exist, the user is either told saving is
        /// not allowed, asked Yes/No/Cancel, or the changes are dropped without a prompt when the
        /// save warning is disabled.
        /// </summary>
        public void Closing(DocumentClosingEventArgs eventArgs,
                            IInputElement inputElement)
        {
            // Make sure we are running in the same thread as when we were created
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            if (mainWindowViewModel.CurrentDocument != null &&
                mainWindowViewModel.CurrentDocument.IsInlineRendering)
            {
                notifications.Show(ApplicationLayerResource.DM_Rendering_in_progress_Notification,
                                   NotificationButtons.OK, NotificationTypes.GenericWarning);
                eventArgs.ClosingOptions = DocumentClosingOptions.Cancel;
                return;
            }

            if (undoRedoManager.IsModified ||
                jobAddedSinceLastSaved)
            {
                string filename = Path.GetFileName(projectDocument.Filename);
                if (string.IsNullOrEmpty(filename))
                {
                    // An empty name falls back to the localized untitled filename used in the
                    // prompts.
                    filename = ApplicationLayerResource.DM_Untitled_Project_Sldvpj_Filename;
                }

                string checkOutReason;
                // GetIsSavingAllowed supplies the reason shown when the document cannot be saved,
                // for example because of its check-out state.
                if (mainWindowViewModel.CurrentDocument != null &&
                    !mainWindowViewModel.CurrentDocument.GetIsSavingAllowed(out checkOutReason))
                {
                    string message =
                        string.Format(ApplicationLayerResource.DM_Cannot_Save_Becuase__Wish_To_Exit_Anyway,
                                      filename,
                                      checkOutReason);
                    NotificationResult result = notifications.Show(message, NotificationButtons.OKCancel,
                                                                   NotificationTypes.GenericWarning);
                    if (result == NotificationResult.OK)
                    {
                        // Clearing IsModified means later dirty checks no longer see these changes
                        // once the user agrees to exit.
                        undoRedoManager.IsModified = false;
                        eventArgs.ClosingOptions = DocumentClosingOptions.Close;
                    }
                    else
                    {
                        eventArgs.ClosingOptions = DocumentClosingOptions.Cancel;
                    }
                    return;
                }

                if (mainWindowViewModel.CurrentDocument != null &&
                    mainWindowViewModel.CurrentDocument.ShowSaveWarningDialog)
                {
                    NotificationResult result =
                        notifications.Show(
                                           string.Format(ApplicationLayerResource.DM_Save_Changes_Before_Closing_Notification, filename),
                                           NotificationButtons.YesNoCancel, NotificationTypes.GenericQuestion);
                    if (result == NotificationResult.Yes)
                    {
                        // SaveAndClose is chosen before saving; the actual close is issued by
                        // SaveAndClose through ApplicationCommands.Close.
                        eventArgs.ClosingOptions = DocumentClosingOptions.SaveAndClose;
                        if (projectDocument.FilenameConfirmed)
                        {
                            SaveAndClose(projectDocument.Filename, inputElement);
                        }
                        else
                        {
                            SaveProjectAsAndClose(inputElement);
                        }
                    }
                    else if (result == NotificationResult.No)
                    {
                        // Both the undo/redo flag and the job flag are cleared so the discarded
                        // changes do not prompt again.
                        undoRedoManager.IsModified = false;
                        jobAddedSinceLastSaved = false;
                        eventArgs.ClosingOptions = DocumentClosingOptions.Close;
                    }
                    else if (result == NotificationResult.Cancel)
                    {
                        eventArgs.ClosingOptions = DocumentClosingOptions.Cancel;
                    }
                }
                else
                {
                    // With the save warning disabled, changes are discarded and the document
                    // closes without asking.
                    undoRedoManager.IsModified = false;
                    eventArgs.ClosingOptions = DocumentClosingOptions.Close;
                }
            }
        }

        [SuppressMessage("Microsoft.Usage",
                         "CA1806:DoNotIgnoreMethodResults",
                         MessageId =
                                 "System.Windows.Input.ApplicationCommands.Close.Execute(System.Object,System.Windows.IInputElement)",
                         Justification = "We don't feel like it.")]
        private void SaveProjectAsAndClose(IInputElement inputElement)
        {
            System.Windows.Forms.SaveFileDialog dlg = fileDialogManager.SaveProjectFileDialog;
            dlg.AddExtension = true;
            dlg.FileName = projectDocument.Filename;

            if (dlg.ShowDialog(fileDialogManager.Win32Window) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            dlg.InitialDirectory = Path.GetDirectoryName(dlg.FileName);
            string filename = dlg.FileName;

            SaveAndClose(filename, inputElement);
        }

        [SuppressMessage("Microsoft.Usage",
                         "CA1806:DoNotIgnoreMethodResults",
                         MessageId =
                                 "System.Windows.Input.ApplicationCommands.Close.Execute(System.Object,System.Windows.IInputElement)",
                         Justification = "We don't feel like it.")]
        private void SaveAndClose(string filename, IInputElement inputElement)
        {
            if (File.Exists(filename) &&
                (File.GetAttributes(filename) & FileAttributes.ReadOnly) != 0)
            {
                NotificationResult result = notifications.Show(ApplicationLayerResource.DM_The_project_filename_specified_Message,
                                                               NotificationButtons.OKCancel,
                                                               NotificationTypes.GenericQuestion);
                if (result == NotificationResult.OK)
                {
                    SaveProjectAs(false);
                }

                return;
            }

            // Synchronous, so a save failure throws out of this method and the Close command is
            // not executed.
            projectDocument.SaveProjectFile(GetCurrentCurrents(), filename, false);
            jobAddedSinceLastSaved = false;
            recentDocumentsManager.NoteRecentDocument(filename);

            ApplicationCommands.Close.Execute(this, inputElement);
        }

        #endregion
    }
}
