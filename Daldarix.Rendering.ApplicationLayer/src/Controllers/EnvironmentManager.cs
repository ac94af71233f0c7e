/*
 * Creates, loads and replaces the scene's environment background and background plate, from local
 * files picked in a file dialog or from web files, and places an IES light at a picked viewport
 * point. Texture building and web downloads run through the long-job manager. Their success
 * callbacks map the document-side node to its animation-side counterpart, make it current,
 * optionally select it, flag the next frame as slow and queue a redraw. For web files a static
 * flag chooses between two worker methods, each wrapped in a progress job whose abortion delegate
 * cancels the download and notifies the user. Property edits go through the UI changer by
 * property-name string, and refreshing a texture from disk flushes its cached wrapper, handle and
 * thumbnail before reacquiring it.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;
using System.Windows;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Import;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Project.Base;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.CommandHandlers;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
	/// <summary>
	/// Coordinates environment, background plate and IES light creation for the application layer.
	/// It keeps no scene state of its own: the current background, plate and camera are read from
	/// and written to the injected animation currents, and the only non-injected member is the
	/// light helper built once in the constructor.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[Obfuscation(Exclude = true)]
	public class EnvironmentManager : IEnvironmentManager
	{
		private readonly IFileDialogManager fileDialogManager;
		private readonly IProjectDocumentHelpers projectDocumentHelpers;
		private readonly IObjectCreationManager objectCreationManager;
		private readonly IAnimationCurrents animationCurrents;
		private readonly ILongJobManager longJobManager;
		private readonly IFrameQueueing frameQueueing;
		private readonly ISlowFrameManager slowFrameManager;
		private readonly IProgressManager progressManager;
		private readonly IAnimationSelections animationSelections;
		private readonly IUiChanger uiChanger;
		private readonly IAnimationAssetAccessor animationAssetAccessor;
		private readonly IAnimationDataProvider animationDataProvider;
		private readonly IImportPipeline importPipeline;
		private readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;
		private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
		private readonly INotifications notifications;
		private readonly IContext context;
		private readonly DocumentViewModel documentViewModel;
		private readonly IProjectDrawingManager projectDrawingManager;
		private readonly ICameraManipulationManager cameraManipulationManager;
		private readonly IUndoRedoManager undoRedoManager;
		private readonly IProjectSelection projectSelection;
		/// <summary>
		/// Built in the constructor from five of the injected services and used only by
		/// NewIesLightFromPath.
		/// </summary>
		private LightCommandHelper lightCommandHelper;
		public EnvironmentManager(IProjectDocumentHelpers projectDocumentHelpers, IObjectCreationManager objectCreationManager,
			IFileDialogManager fileDialogManager, IAnimationCurrents animationCurrents,
			ILongJobManager longJobManager, IFrameQueueing frameQueueing, ISlowFrameManager slowFrameManager,
			IProgressManager progressManager, IAnimationSelections animationSelections, IUiChanger uiChanger, IAnimationAssetAccessor animationAssetAccessor, IAnimationDataProvider animationDataProvider,
			IImportPipeline importPipeline, IProjectPackageDataStoreProvider projectPackageDataStoreProvider,
			IProjectAssetAcquisitionManager projectAssetAcquisitionManager, INotifications notifications,
			IContext context, DocumentViewModel documentViewModel, IProjectDrawingManager projectDrawingManager,
			ICameraManipulationManager cameraManipulationManager, IUndoRedoManager undoRedoManager,
			IProjectSelection projectSelection)
		{
			this.fileDialogManager = fileDialogManager;
			this.animationDataProvider = animationDataProvider;
			this.notifications = notifications;
			this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
			this.importPipeline = importPipeline;
			this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
			this.animationAssetAccessor = animationAssetAccessor;
			this.uiChanger = uiChanger;
			this.animationSelections = animationSelections;
			this.progressManager = progressManager;
			this.projectDocumentHelpers = projectDocumentHelpers;
			this.objectCreationManager = objectCreationManager;
			this.animationCurrents = animationCurrents;
			this.longJobManager = longJobManager;
			this.frameQueueing = frameQueueing;
			this.slowFrameManager = slowFrameManager;
			this.context = context;
			this.documentViewModel = documentViewModel;
			this.projectDrawingManager = projectDrawingManager;
			this.cameraManipulationManager = cameraManipulationManager;
			this.undoRedoManager = undoRedoManager;
			this.projectSelection = projectSelection;
			// The helper is built from the constructor parameters rather than from the fields, so
			// where it sits among the assignments does not matter.
			lightCommandHelper = new LightCommandHelper(context, documentViewModel, projectDrawingManager,
				cameraManipulationManager, animationAssetAccessor);
		}

		/// <summary>
		/// Asks the user for environment file.
		/// </summary>
		/// <returns>An environment file path</returns>
		public string AskUserForEnvironmentFile()
		{
			// Returns the chosen path only when the user confirms with OK. Cancelling or closing
			// the dialog yields null, and every caller of this method in the class checks for null
			// before doing anything else.
			if (fileDialogManager.OpenEnvironmentFileDialog.ShowDialog(fileDialogManager.Win32Window) == DialogResult.OK)
			{
				// Remembers the folder of the chosen file so the same dialog opens there next
				// time. For example, choosing Maps\sky.hdr makes the next dialog start in Maps.
				fileDialogManager.OpenEnvironmentFileDialog.InitialDirectory = Path.GetDirectoryName(fileDialogManager.OpenEnvironmentFileDialog.FileName);
				return fileDialogManager.OpenEnvironmentFileDialog.FileName;
			}

			return null;
		}

		/// <summary>
		/// Asks the user for image file.
		/// </summary>
		/// <returns>An image file path</returns>
		public string AskUserForImageFile()
		{
			if (fileDialogManager.OpenBackgroundPlateFileDialog.ShowDialog(fileDialogManager.Win32Window) == DialogResult.OK)
			{
				// Same folder-remembering step as the environment dialog, but kept on the separate
				// background plate dialog, so each dialog keeps its own last folder.
				fileDialogManager.OpenBackgroundPlateFileDialog.InitialDirectory = Path.GetDirectoryName(fileDialogManager.OpenBackgroundPlateFileDialog.FileName);
				return fileDialogManager.OpenBackgroundPlateFileDialog.FileName;
			}

			return null;
		}

		#region Environment File Methods

		/// <summary>
		/// News the environment.
		/// </summary>
		/// <param name="filename">The environment file path.</param>
		/// <param name="selectNode">select node after creation if true</param>
		public void NewEnvironment(string filename, bool selectNode)
		{
			// The background is created on the long job from the file. The document-side node it
			// returns goes to NewEnvironmentCompleted, which maps it to the animation side before
			// making it current.
			longJobManager.RunLongJob(
				() => objectCreationManager.CreateBackground(filename),
				(x) => NewEnvironmentCompleted(x, selectNode));
		}

		/// <summary>
		/// News the environment with dialog.
		/// </summary>
		/// <param name="selectNode">select node after creation if true</param>
		public void NewEnvironmentWithDialog(bool selectNode)
		{
			string environemtnFile = AskUserForEnvironmentFile();
			if (environemtnFile == null)
			{
				return;
			}

			NewEnvironment(environemtnFile, selectNode);
		}

		/// <summary>
		/// News the Sky environment.
		/// </summary>
		/// <param name="selectNode">select node after creation if true</param>
		public void NewEnvironmentSky(bool selectNode)
		{
			// Unlike the file-based path, the sky background is created, mapped and made current
			// synchronously, without the long-job manager.
			var backgroundPreview = objectCreationManager.CreateBackgroundSky();
			var backgroundPrimary = animationDataProvider.GetMappedDataModelDocumentToAnimation(backgroundPreview);
			// The next frame is flagged as slow before the current background is swapped, and a
			// frame is queued at the end so the change is drawn.
			slowFrameManager.NextFrameWillBeParticularlySlow();
			animationCurrents.CurrentBackground = backgroundPrimary;

			if (selectNode)
			{
				animationSelections.SelectOnly(backgroundPrimary);
			}

			frameQueueing.QueueFrame();
		}

		/// <summary>
		/// Loads the environment from a file path.
		/// </summary>
		/// <param name="filename">The environment file path.</param>
		public void LoadEnvironment(string filename)
		{
			// An existing current background is reused by swapping its texture. Only when no
			// background exists is a new one created, and that new one is not selected because
			// selectNode is false.
			if (animationCurrents.CurrentBackground != null)
			{
				LoadEnvironment(filename, animationCurrents.CurrentBackground);
			}
			else
			{
				NewEnvironment(filename, false);
			}
		}

		/// <summary>
		/// Loads the environment from a dialog.
		/// </summary>
		public void LoadEnvironmentWithDialog()
		{
			string environemtnFile = AskUserForEnvironmentFile();
			if (environemtnFile == null)
			{
				return;
			}

			LoadEnvironment(environemtnFile);
		}

		/// <summary>
		/// Load a texture to a background from a file.
		/// </summary>
		/// <param name="filename">The environment file path.</param>
		/// <param name="background">The background node.</param>
		public void LoadEnvironment(string filename, IBackgroundDataModel background)
		{
			// Only the texture lookup or build runs as the long job. The background node is edited
			// in the success callback once the texture exists.
			LongJobDelegate<IInventoryTextureDataModel> job = () => projectDocumentHelpers.FindOrBuildTexture(
				filename, false);

			LongJobSucceededDelegate<IInventoryTextureDataModel> jobCompleted = texture =>
				{
					var textureLocal = animationDataProvider.GetMappedDataModelDocumentToAnimation(texture);

					// Brightness and gamma are reset to 1.0 before the texture changes, so
					// settings tuned for the previous texture do not carry over to the new one.
					uiChanger.ChangeProperty(background, "Brightness", 1.0f);
					uiChanger.ChangeProperty(background, "GammaCorrection", 1.0f);
					uiChanger.ChangeProperty(background, "Texture", textureLocal);
					// The node name is the file name without its extension, with URI escapes
					// decoded. For example, "my%20sky.hdr" becomes "my sky".
					uiChanger.ChangeProperty(background, "Name", Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(filename)));
					LoadEnvironmentCompleted();
				};

			longJobManager.RunLongJob(job, jobCompleted);
		}
		
		/// <summary>
		/// used for replacing the environment background file with the preview background node in Collada Editor.
		/// will crash if run from another context.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="background"></param>
		public void ReplaceEnvironmentFile(string filename, IBackgroundDataModel background)
		{
			// Runs synchronously on the calling thread, unlike LoadEnvironment. It changes only
			// the Texture property and leaves brightness, gamma and name as they were.
			var texture = projectDocumentHelpers.FindOrBuildTexture(filename, false);
			var textureLocal = animationDataProvider.GetMappedDataModelDocumentToAnimation(texture);
			uiChanger.ChangeProperty(background, "Texture", textureLocal);
			LoadEnvironmentCompleted();
		}

		/// <summary>
		/// Loads the environment from dialog.
		/// </summary>
		/// <param name="background">The selected background node.</param>
		public string LoadEnvironmentWithDialog(IBackgroundDataModel background)
		{
			// Returns an empty string, not null, when the dialog is cancelled, and otherwise the
			// chosen path. The texture is applied later by a long job, so the return value does
			// not mean the load has finished.
			string environemtnFile = AskUserForEnvironmentFile();
			if (environemtnFile == null)
			{
				return string.Empty;
			}

			LoadEnvironment(environemtnFile, background);

			return environemtnFile;
		}

		/// <summary>
		/// Loads the file from web.
		/// </summary>
		/// <param name="environmentFile">environment file info </param>
		public void LoadEnvironment(IWebFileViewModel environmentFile)
		{
			LongJobDelegate<IBackgroundDataModel> downloadDelegate;

			// A static flag chooses the worker. The Async variant hands the progress state and
			// OnDownloadFailed to WebFileDownloadHelper.DownloadWebFile, while the other calls the
			// web file's own DownloadFile inside a progress task. Despite its name, the Async
			// variant also runs synchronously inside the long job.
			if (WebFileDownloadHelper.DownloadFilesWithProgress)
			{
				downloadDelegate = () => DownloadEnvironmentFileAsync(environmentFile);
			}
			else
			{
				downloadDelegate = () => DownloadEnvironmentFile(environmentFile);
			}

			// Success creates the environment and makes it current without selecting it. Failure
			// logs the error and notifies through DownloadFailed. Cancellation cancels the web
			// download and tells the user, as the progress job's abortion delegate also does.
			longJobManager.RunLongJob(
				downloadDelegate,
				x => NewEnvironmentCompleted(x, false), DownloadFailed,
				() => EnvironmentDownloadCanceled(environmentFile));
		}

		#endregion

		#region Background Plate Methods

		/// <summary>
		/// Downloads the backplate file.
		/// </summary>
		/// <param name="imageFile">Backplate file info </param>
		/// <param name="selectNode">select node after creation if true</param>
		public void NewBackplate(IWebFileViewModel imageFile, bool selectNode)
		{
			LongJobDelegate<IBackgroundPlateDataModel> downloadDelegate;

			// Same worker choice as for web environments, but the backplate workers return an
			// already mapped animation-side plate, or null.
			if (WebFileDownloadHelper.DownloadFilesWithProgress)
			{
				downloadDelegate = () => DownloadBackplateFileAsync(imageFile);
			}
			else
			{
				downloadDelegate = () => DownloadBackplateFile(imageFile);
			}

			// The selectNode argument reaches only the success path. DownloadFailed is shared with
			// environment downloads.
			longJobManager.RunLongJob(
				downloadDelegate,
				x => CreateNewBackgroundPlateCompleted(x, selectNode), DownloadFailed,
				() => BackgroundPlateDownloadCanceled(imageFile));
		}

		/// <summary>
		/// Downloads the environment file.
		/// </summary>
		/// <param name="environmentFile">Backplate file info </param>
		/// <returns>A cloned, local background node</returns>
		private IBackgroundDataModel DownloadEnvironmentFile(IWebFileViewModel environmentFile)
		{
			// Stays null when the download returns no path, and that null is what the long job
			// hands to its success callback.
			IBackgroundDataModel backgrondPreview = null;

			ProgressJob progressJob =
				new ProgressJob
				{
					Description = ApplicationLayerResource.EM_Downloading_and_Applying_ProgressState,
					Category = ProgressCategories.Load,
					AbortionDelegate = () => EnvironmentDownloadCanceled(environmentFile)
				};

			// The nested using blocks dispose in reverse order: each task first, then the progress
			// state, then the job itself.
			using (progressJob)
			{
				using (IProgressState progressState = progressManager.CreateJob(progressJob))
				{
					string downloadedFile;
					using (ProgressTask task = progressState.CreateTask(0.75f, ApplicationLayerResource.EM_Downloading_Environment_ProgressState + environmentFile.ParsingName))
					{
						downloadedFile = environmentFile.DownloadFile();
					}

					using (ProgressTask task = progressState.CreateTask(1.0f, ApplicationLayerResource.EM_Applying_Environment_ProgressState + environmentFile.ParsingName))
					{
						if (downloadedFile != null)
						{
							// Returns the document-side node. Mapping to the animation side
							// happens later, in NewEnvironmentCompleted.
							backgrondPreview = objectCreationManager.CreateBackground(downloadedFile);
						}
					}
				}
			}

			return backgrondPreview;
		}

		/// <summary>
		/// Downloads the environment file With progress.
		/// </summary>
		/// <param name="environmentFile">Backplate file info </param>
		/// <returns>A cloned, local background node</returns>
		private IBackgroundDataModel DownloadEnvironmentFileAsync(IWebFileViewModel environmentFile)
		{
			IBackgroundDataModel backgrondPreview = null;

			ProgressJob progressJob =
				new ProgressJob
				{
					Description = ApplicationLayerResource.EM_Downloading_Environment_ProgressState,
					Category = ProgressCategories.Load,
					AbortionDelegate = () => EnvironmentDownloadCanceled(environmentFile)
				};

			using (progressJob)
			{
				using (IProgressState progressState = progressManager.CreateJob(progressJob))
				{
					// Download errors reported by the helper go to OnDownloadFailed. A null path
					// skips node creation, so null is returned.
					string downloadedFile = WebFileDownloadHelper.DownloadWebFile("Environment", environmentFile, progressState, OnDownloadFailed);
					using (ProgressTask task = progressState.CreateTask(1.0f, ApplicationLayerResource.EM_Applying_Environment_ProgressState + environmentFile.ParsingName))
					{
						if (downloadedFile != null)
						{
							backgrondPreview = objectCreationManager.CreateBackground(downloadedFile);
						}
					}
				}
			}

			return backgrondPreview;
		}

		/// <summary>
		/// Logs the message and shows it in an asset-loading error notification with an OK button.
		/// Both web download kinds pass it to WebFileDownloadHelper as their failure callback.
		/// </summary>
		private void OnDownloadFailed(string err)
		{
			Log.Error(err);
			notifications.Show(ApplicationLayerResource.ALR_File_Download_Error_Notification,
				err, NotificationButtons.Ok, NotificationTypes.AssetLoadingError);
		}

		/// <summary>
		/// Downloads the backplate file to the project.
		/// </summary>
		/// <param name="backplateFile">Backplate file info </param>
		/// <returns>A cloned, local background plate node</returns>
		private IBackgroundPlateDataModel DownloadBackplateFile(IWebFileViewModel backplateFile)
		{
			// Unlike the environment workers, the backplate workers map the created plate to the
			// animation side themselves, so CreateNewBackgroundPlateCompleted receives an
			// animation-side node or null.
			IBackgroundPlateDataModel backgroundPlatePrimary = null;

			ProgressJob progressJob =
				new ProgressJob
				{
					Description = ApplicationLayerResource.EM_Downloading_and_Applying_Backplate_ProgressState,
					Category = ProgressCategories.Load,
					AbortionDelegate = () => BackgroundPlateDownloadCanceled(backplateFile)
				};

			using (progressJob)
			{
				using (IProgressState progressState = progressManager.CreateJob(progressJob))
				{
					string downloadedFile;
					using (ProgressTask task = progressState.CreateTask(0.75f, ApplicationLayerResource.EM_Downloading_Backplate_ProgressState + backplateFile.ParsingName))
					{
						downloadedFile = backplateFile.DownloadFile();
					}

					using (ProgressTask task = progressState.CreateTask(1.0f, ApplicationLayerResource.EM_Applying_Backplate_ProgressState + backplateFile.ParsingName))
					{
						if (downloadedFile != null)
						{
							// The plate is built from the web file's FullLocalPath. The downloaded
							// path is used here only as the test for whether to build at all.
							IBackgroundPlateDataModel backgroundPlatePreview = objectCreationManager.CreateBackgroundPlate(backplateFile.FullLocalPath);
							backgroundPlatePrimary = animationDataProvider.GetMappedDataModelDocumentToAnimation(backgroundPlatePreview);
						}
					}
				}
			}

			return backgroundPlatePrimary;
		}

		/// <summary>
		/// Downloads the backplate file To Project with progress.
		/// </summary>
		/// <param name="backplateFile">Backplate file info </param>
		/// <returns>A cloned, local background plate node</returns>
		private IBackgroundPlateDataModel DownloadBackplateFileAsync(IWebFileViewModel backplateFile)
		{
			IBackgroundPlateDataModel backgroundPlatePrimary = null;

			ProgressJob progressJob =
				new ProgressJob
				{
					Description = ApplicationLayerResource.EM_Downloading_and_Applying_Backplate_ProgressState,
					Category = ProgressCategories.Load,
					AbortionDelegate = () => BackgroundPlateDownloadCanceled(backplateFile)
				};

			using (progressJob)
			{
				using (IProgressState progressState = progressManager.CreateJob(progressJob))
				{
					// The download and its error reporting are handled by WebFileDownloadHelper.
					// Only the applying step gets its own progress task here.
					string downloadedFile = WebFileDownloadHelper.DownloadWebFile("Backplate", backplateFile, progressState, OnDownloadFailed);
					using (ProgressTask task = progressState.CreateTask(1.0f, ApplicationLayerResource.EM_Applying_Backplate_ProgressState + backplateFile.ParsingName))
					{
						if (downloadedFile != null)
						{
							IBackgroundPlateDataModel backgroundPlatePreview = objectCreationManager.CreateBackgroundPlate(backplateFile.FullLocalPath);
							backgroundPlatePrimary = animationDataProvider.GetMappedDataModelDocumentToAnimation(backgroundPlatePreview);
						}
					}
				}
			}

			return backgroundPlatePrimary;
		}
		
		/// <summary>
		/// Displays an error notification when downloading an environment file fails
		/// </summary>
		/// <param name="exception"></param>
		private void DownloadFailed(Exception exception)
		{
			// Used as the failure callback by both environment and backplate web downloads,
			// despite the log text. The exception goes only to the log, and the notification
			// receives null.
			Log.Error("Error downloading environment!", exception);
			notifications.ShowException(ExceptionNotificationTypes.Download, null);
		}

		/// <summary>
		/// Reached both as the long job's cancel callback and as the progress job's abortion
		/// delegate. The message is formatted from ParsingName before the download is cancelled,
		/// and it is shown as information rather than as an error.
		/// </summary>
		private void EnvironmentDownloadCanceled(IWebFileViewModel webFile)
		{
			string message = string.Format(
				ApplicationLayerResource.EM_Download_of_environment_was_canceled_Message,
				webFile.ParsingName);

			webFile.CancelDownload();
			notifications.Show(message, NotificationButtons.Ok, NotificationTypes.AssetInformation);
		}

		/// <summary>
		/// Backplate counterpart of EnvironmentDownloadCanceled, differing only in the message
		/// resource.
		/// </summary>
		private void BackgroundPlateDownloadCanceled(IWebFileViewModel webFile)
		{
			string message = string.Format(
				ApplicationLayerResource.EM_Download_of_backplate_was_canceled_Message,
				webFile.ParsingName);

			webFile.CancelDownload();
			notifications.Show(message, NotificationButtons.Ok, NotificationTypes.AssetInformation);
		}

		/// <summary>
		/// News the background plate.
		/// </summary>
		/// <param name="filename">The file to create the backplate with.</param>
		/// <param name="selectNode">select node after creation if true</param>
		public void NewBackplate(string filename, bool selectNode)
		{
			// Fully synchronous: the plate is created, mapped and completed on the calling thread,
			// unlike the web variant and LoadBackplate.
			var backgroundPlatePreview = objectCreationManager.CreateBackgroundPlate(filename);
			var backgroundPlatePrimary = animationDataProvider.GetMappedDataModelDocumentToAnimation(backgroundPlatePreview);
			CreateNewBackgroundPlateCompleted(backgroundPlatePrimary, selectNode);
		}

		/// <summary>
		/// News the background plate with dialog.
		/// </summary>
		/// <param name="selectNode">select node after creation if true</param>
		public void NewBackplateWithDialog(bool selectNode)
		{
			string image = AskUserForImageFile();
			if (image == null)
			{
				return;
			}

			NewBackplate(image, selectNode);
		}

		/// <summary>
		/// Loads the Background Plate from a file path.
		/// </summary>
		/// <param name="filename">The background plate file path.</param>
		public void LoadBackplate(string filename)
		{
			// An existing current plate gets only a new texture and name. Without one, a new plate
			// is created and is not selected.
			if (animationCurrents.CurrentBackgroundPlate != null)
			{
				LoadBackplate(filename, animationCurrents.CurrentBackgroundPlate);
			}
			else
			{
				NewBackplate(filename, false);
			}
		}

		/// <summary>
		/// Loads the Background Plate from a dialog.
		/// </summary>
		public void LoadBackplateWithDialog()
		{
			string image = AskUserForImageFile();
			if (image == null)
			{
				return;
			}

			LoadBackplate(image);
		}

		/// <summary>
		/// Loads a background plate from a file path.
		/// </summary>
		/// <param name="filename">The background plate file path.</param>
		/// <param name="backgroundPlate">The selected background plate node.</param>
		public void LoadBackplate(string filename, IBackgroundPlateDataModel backgroundPlate)
		{
			// Only the texture lookup runs as a long job. The plate itself is edited later, in
			// LoadBackgroundPlateCompleted.
			LongJobDelegate<IInventoryTextureDataModel> job = () => projectDocumentHelpers.FindOrBuildTexture(
				filename, false);

			longJobManager.RunLongJob(job,
				x => LoadBackgroundPlateCompleted(backgroundPlate, x));
		}

		/// <summary>
		/// Loads the Background Plate from a dialog.
		/// </summary>
		/// <param name="backgroundPlate">The selected background plate node.</param>
		public void LoadBackplateWithDialog(IBackgroundPlateDataModel backgroundPlate)
		{
			string image = AskUserForImageFile();
			if (image == null)
			{
				return;
			}

			LoadBackplate(image, backgroundPlate);
		}

		/// <summary>
		/// Returns true only when the plate has a texture, that texture's asset is an
		/// ITextureWrapper and the current camera is an ICameraDataModel. In that case the camera's
		/// AspectRatio becomes the texture resolution as a Float2, so a 1920 by 1080 image gives
		/// (1920, 1080). Any failed check returns false and changes nothing.
		/// </summary>
		public bool AdjustCameraAspectRatioForBackgroundPlate(IBackgroundPlateDataModel backgroundPlate)
		{
			IInventoryTextureDataModel texture = backgroundPlate.Texture;

			if (texture == null)
			{
				return false;
			}

			// A null asset also fails this type test and leads to false.
			if (animationAssetAccessor.GetAsset(texture) is ITextureWrapper textureWrapper)
			{
				if (animationCurrents.CurrentCamera is ICameraDataModel camera)
				{
					uiChanger.ChangeProperty(camera, "AspectRatio", new Float2(textureWrapper.Resolution.X, textureWrapper.Resolution.Y));
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Forces the background to refresh itself from disk. Expensive!
		/// </summary>
		/// <param name="dataModel">The data model.</param>
		public void RefreshBackgroundFromDisk(IInventoryTextureDataModel dataModel)
		{
			// Does nothing unless the texture's handle is a UriImageHandle that points at a local
			// file which still exists on disk.
			var handle = dataModel.AssetHandle;

			if (!(handle is UriImageHandle uriHandle))
			{
				return;
			}

			Uri uri = uriHandle.Uri;

			if (!uri.IsFile || !File.Exists(uri.LocalPath))
			{
				return;
			}

			var assetDataStore = projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore;
			var assetHandleStore = projectPackageDataStoreProvider.ProjectDataStore.AssetStore;
			var thumbnailDataStore = projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore;

			// Each store is checked before flushing, so missing entries are skipped. The cached
			// wrapper is disposed before its entry is removed, so the acquisition below starts
			// without any of the cached wrapper, handle or thumbnail entries.
			if (assetDataStore.ContainsKey(dataModel))
			{
				assetDataStore.GetValue(dataModel).Dispose();
				assetDataStore.Flush(dataModel);
			}

			if (assetHandleStore.ContainsKey(dataModel.AssetHandle))
			{
				assetHandleStore.Flush(dataModel.AssetHandle);
			}

			if (thumbnailDataStore.ContainsKey(dataModel))
			{
				thumbnailDataStore.Flush(dataModel);
			}

			using (IImportSession importSession = this.importPipeline.InitiateSession())
			{
				// Reacquires just this one texture in a fresh import session, which is disposed
				// right afterwards. A DummyProgressState is passed in place of a visible progress
				// report.
				this.projectAssetAcquisitionManager.AcquireAssets(importSession, new[] { dataModel }, new DummyProgressState());
			}
		}

		/// <summary>
		/// Reloads the preview environment from disk, after the project environment was replaced by a replace material context action.
		/// </summary>
		/// <param name="dataModel"></param>
		public void ReloadEnvironmentFromDisk(IBackgroundDataModel dataModel)
		{
			// A missing background or a background without a texture leaves nothing to reload.
			if (dataModel == null || dataModel.Texture == null)
			{
				return;
			}

			// Finds the project inventory texture with the same asset handle. Because == on the
			// interface type compares references, only the identical handle object matches. Only
			// the first match is refreshed, and with no match nothing happens.
			foreach (IInventoryTextureDataModel projectModel in animationDataProvider.Project.Inventory.Textures)
			{
				IAssetHandle projectTextureHandle = projectModel.AssetHandle;

				if (dataModel.Texture.AssetHandle == projectTextureHandle)
				{
					RefreshBackgroundFromDisk(projectModel);
					return;
				}
			}
		}

		#endregion


		/// <summary>
		/// Need enough information to do location based dispatch.  So, need to know what viewport it's happening on.  And, where.
		/// </summary>
		/// <param name="viewport"></param>
		/// <param name="path"></param>
		/// <param name="location"></param>
		public void NewIesLightFromPath(IViewport viewport, string path, Point location)
		{
			// The pick at the screen location decides whether anything happens. A null pick or a
			// miss creates no light at all.
			PickData pickData = lightCommandHelper.DoPickForLight(viewport, location);

			if (pickData != null && pickData.HitSomething)
			{
				// Every step below runs inside one composite command on the undo manager, so the
				// light's creation and all its property changes are grouped together.
				using (undoRedoManager.BeginCompositeCommand())
				{
					// Order of steps: create the light, add it to the document, select it,
					// position it at the picked point oriented by the hit normal, switch it to a
					// point-shaped IES profile light, then load the profile from path.
					ILightDataModel lightNode = objectCreationManager.CreateLightInternalOnly();
					lightCommandHelper.AddToDocument(lightNode, undoRedoManager);
					lightCommandHelper.SelectLight(lightNode, projectSelection);
					lightCommandHelper.DoPositionLightPositionFromPick(lightNode, pickData, pickData.Normal, true);
					uiChanger.ChangeProperty(lightNode, "AreaLightShape", AreaLightShapes.Point);
					uiChanger.ChangeProperty(lightNode, "LightType", LightTypes.IESProfile);
					lightCommandHelper.LoadTheProfile(path, projectPackageDataStoreProvider,
						projectAssetAcquisitionManager, uiChanger);
				}
			}
		}

		private void CreateNewBackgroundPlateCompleted(IBackgroundPlateDataModel backgroundPlate, bool selectNode)
		{
			// A null plate, as returned when a web download produced no file, is ignored without
			// any change.
			if (backgroundPlate == null)
			{
				return;
			}

			slowFrameManager.NextFrameWillBeParticularlySlow();
			animationCurrents.CurrentBackgroundPlate = backgroundPlate;

			if (selectNode)
			{
				animationSelections.SelectOnly(backgroundPlate);
			}

			// The boolean result is ignored here. Unlike LoadBackgroundPlateCompleted, this method
			// does not queue a frame itself.
			AdjustCameraAspectRatioForBackgroundPlate(backgroundPlate);
		}

		private void NewEnvironmentCompleted(IBackgroundDataModel backgroundNode, bool selectNode)
		{
			// The node from the long job is mapped to its animation counterpart, and that
			// counterpart is what becomes current and gets selected.
			var node = animationDataProvider.GetMappedDataModelDocumentToAnimation(backgroundNode);
			animationCurrents.CurrentBackground = node;

			if (selectNode)
			{
				animationSelections.SelectOnly(node);
			}

			slowFrameManager.NextFrameWillBeParticularlySlow();
			frameQueueing.QueueFrame();
		}

		/// <summary>
		/// Shared finish for texture swaps on an existing background: it only flags the slow frame
		/// and queues a redraw, because the properties were already changed.
		/// </summary>
		private void LoadEnvironmentCompleted()
		{
			// Mark the scene for update
			slowFrameManager.NextFrameWillBeParticularlySlow();
			frameQueueing.QueueFrame();
		}

		private void LoadBackgroundPlateCompleted(IBackgroundPlateDataModel backgroundPlate,
			IInventoryTextureDataModel texture)
		{
			// The texture from the long job is document-side, so it is mapped before being
			// assigned to the plate.
			var textureLocal = animationDataProvider.GetMappedDataModelDocumentToAnimation(texture);

			uiChanger.ChangeProperty(backgroundPlate, "Texture", textureLocal);
			// The name comes from the mapped texture, not from the file name as in
			// LoadEnvironment.
			uiChanger.ChangeProperty(backgroundPlate, "Name", textureLocal.Name);

			// Mark the scene for update
			slowFrameManager.NextFrameWillBeParticularlySlow();

			// A frame is queued only when the camera aspect ratio was not changed. When the camera
			// did get a new ratio, no frame is queued here.
			if (!AdjustCameraAspectRatioForBackgroundPlate(backgroundPlate))
			{
				frameQueueing.QueueFrame();
			}
		}
	}
}
