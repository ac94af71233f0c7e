/*
 * Imports camera package files into a world and an animation set, and exports a single camera with
 * its thumbnail into a package file. Import loads the package and takes its camera model. It then
 * deep-clones the model, gives the clone a unique name from the file name, and adds the clone and
 * its animations through the undo/redo manager so the import can be undone. The thumbnail is then
 * placed into the project thumbnail store, keyed by the clone. Export builds a package in a
 * temporary directory, fills it with a thumbnail and a clone of the camera, saves it, and deletes
 * the temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources;
using Daldarix.LocalizationResources.ApplicationLayerResources;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class CameraFileOperator : ICameraFileOperator
    {
        private readonly IPackageLoadSave<IPackageDataStore<ICameraDataModel>> cameraPackageLoadSave;
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly ITempDirectoryManager tempDirectoryManager;

        private static readonly ILog Log = LogManager.GetLogger();

        private readonly Common.Interfaces.UI.INotifications _notifications;
        private readonly Common.Interfaces.System.IUserSettings _userSettings;

        public CameraFileOperator(IPackageLoadSave<IPackageDataStore<ICameraDataModel>> cameraPackageLoadSave,
            IUndoRedoManager undoRedoManager,
            ITempDirectoryManager tempDirectoryManager,
            IUndoRedoDataProvider undoRedoDataProvider,
            Common.Interfaces.UI.INotifications notifications,
            IUserSettings settings)
        {
            this.cameraPackageLoadSave = cameraPackageLoadSave;
            this.undoRedoDataProvider = undoRedoDataProvider;
            this.tempDirectoryManager = tempDirectoryManager;
            this.undoRedoManager = undoRedoManager;
            _notifications = notifications;
            _userSettings = settings;
        }

        /// <summary>
        /// Returns false without changing anything in two cases: the file cannot be loaded, which
        /// is logged, or its data store holds no camera or fails to read, which shows a user
        /// notification. Returns true once the clone has been added.
        /// </summary>
        public bool ApplyCameraPackage(string cameraFilePath, IWorldDataModel worldDataModel, IAnimationSetDataModel animationSetDataModel)
        {
            IPackageDataStore<ICameraDataModel> cameraPathPackageDataStore;

            try
            {
                cameraPathPackageDataStore = cameraPackageLoadSave.Load(cameraFilePath, new DummyProgressState());
            }
            catch (Exception e)
            {
                Log.Error($"Failed to load camera file: {cameraFilePath}", e);
                return false;
            }

            ICameraDataModel cameraDataModel;
            try
            {
                // The cast throws if the stored value is another model type; that lands in the
                // catch below and shows the error notification.
                cameraDataModel = (ICameraDataModel) cameraPathPackageDataStore.DataModelStore.GetValue();
                if (cameraDataModel == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                string message =
                    string.Format(ApplicationLayerResource.DM_Error_loading_document_Notification, cameraFilePath,
                        ex.Message);
                _notifications.Show(message, Common.Interfaces.UI.NotificationButtons.Ok,
                    Common.Interfaces.UI.NotificationTypes.GenericError);
                return false;
            }

            // The thumbnail is looked up with the loaded model as the key, before cloning, because
            // the package store knows only the loaded models.
            var cameraPathThumbnail =
                cameraPathPackageDataStore.ThumbnailStore.ContainsKey(cameraDataModel)
                    ? cameraPathPackageDataStore.ThumbnailStore.GetValue(cameraDataModel)
                    : null;

            ICameraDataModel importedCameraDM;
            using (undoRedoManager.BeginCompositeCommand())
            {
                // Resolove guids: Deep Clone
                var oldToNew = new Dictionary<IBaseDataModel, IBaseDataModel>();
                // From here on only the clone is used: the animations and the world entry below
                // all point to it, not to the loaded model.
                var newCameraDM = cameraDataModel.DeepClone(true, ref oldToNew);
                importedCameraDM = (ICameraDataModel) newCameraDM;

                // Each animation of the clone is added to the animation set's Animations
                // collection through the undo manager, so undo removes them together with the
                // camera.
                foreach (IAnimationDataModel animation in ((IAnimatableDataModel) newCameraDM).Animations)
                {
                    undoRedoManager.AddReference(animationSetDataModel, "Animations", animation);
                }

                // The new name is built from the file name without its extension and is adjusted
                // by NamingPatternForImportFiles.UpdatedName against the names of cameras already
                // in the world.
                var uniqueNamesEnumerable = worldDataModel.Cameras.Select(p => p.Name).ToList();
                var newName = NamingPatternForImportFiles.UpdatedName(
                    Path.GetFileNameWithoutExtension(cameraFilePath), uniqueNamesEnumerable);

                ((CameraDataModel)newCameraDM).Name = newName;
                // Adding to Cameras last, after the name is set, means the camera enters the world
                // already renamed, within the same undo step.
                undoRedoManager.AddReference(worldDataModel, "Cameras", newCameraDM);

            }

            //now that DMs got created, save the thumbnail into memory(non-persisted) 
            // thumbnails of persisted models live there
            if (cameraPathThumbnail != null)
            {
                // The thumbnail is stored after the composite command closes, outside the undo
                // history, and is keyed by the clone that was added to the world.
                undoRedoDataProvider.ProjectDataStore.ThumbnailStore.UpdateValue(importedCameraDM,
                    cameraPathThumbnail);
            }

            return true;

        }

        /// <summary>
        /// Applies camera package files to world and animation set; the operation is undoable/redoable in UI
        /// </summary>
        public bool ApplyCameraPackage(string[] cameraFilePaths, IWorldDataModel worldDataModel, IAnimationSetDataModel animationSetDataModel)
        {
            // Wrapping every import in one outer composite command makes the whole batch a single
            // undo step. Each path is tried even after a failure, because |= always evaluates its
            // right side. The result is true if at least one file was applied, and false for an
            // empty array.
            var result = false;
            using (undoRedoManager.BeginCompositeCommand())
            {
                foreach (var cameraFilePathToLoad in cameraFilePaths)
                {
                     result |= ApplyCameraPackage(cameraFilePathToLoad, worldDataModel, animationSetDataModel);
                }
            }
            return result;
        }

        public void SaveCameraDocumentFile(string cameraPackagePath, ICameraDataModel cameraDataModel)
        {
            // The package is assembled under a fresh temp path, which the finally block deletes
            // even when saving throws.
            var baseTempPath = tempDirectoryManager.GenerateTempPath();

            try
            {
                var cameraPackageDataStore = new CameraPackageDataStore(baseTempPath);

                // A thumbnail stored for the camera is used when its key is present. If the key
                // exists but the value is null, the package gets no thumbnail. The application's
                // camera icon resource is used only when the key is absent.
                if (undoRedoDataProvider.ProjectDataStore.ThumbnailStore.ContainsKey(cameraDataModel))
                {
                    var pathThumbnail = undoRedoDataProvider.ProjectDataStore.ThumbnailStore.GetValue(
                    cameraDataModel);
                    if (pathThumbnail != null)
                    {
                        cameraPackageDataStore.PackageThumbnail.UpdateValue(pathThumbnail);
                    }
                }
                else
                {
                    // TryFindResource returns null when the resource is missing, and a non-image
                    // brush or non-bitmap source fails the checks; either way the package is left
                    // without a thumbnail.
                    var cameraIcon = Application.Current.TryFindResource("BCFCameraIcon") as System.Windows.Media.ImageBrush;
                    if (cameraIcon != null && cameraIcon.ImageSource is BitmapSource bitmapSource)
                    {
                        cameraPackageDataStore.PackageThumbnail.UpdateValue(bitmapSource);
                    }
                }

                // The package stores a clone, not the live camera model.
                ICameraDataModel cameraDataModelClone = (ICameraDataModel)cameraDataModel.Clone(true);

                cameraPackageDataStore.DataModelStore.UpdateValue(cameraDataModelClone);

                // User settings are passed to Save along with the package, and progress is not
                // reported.
                cameraPackageLoadSave.Save(cameraPackagePath,
                        cameraPackageDataStore,
                        new DummyProgressState(),
                        _userSettings);
            }
            finally
            {
                tempDirectoryManager.DeleteTempPath(baseTempPath);
            }
        }

    }

}
