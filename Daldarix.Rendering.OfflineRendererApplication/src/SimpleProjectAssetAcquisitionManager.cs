/*
 * Loads data for a project's asset handle data models and stores the built wrappers in the
 * project's AssetWrapperStore, without using any import session. The public entry points collect
 * handle data models, either directly or by traversing data models and the project's current
 * selections, and pass them to DoAcquireAssets. DoAcquireAssets removes duplicates, loads
 * everything in one batch through the asset loader, and builds a wrapper for each usable result.
 * MDL handles also have their module loaded through the material file operator. When paths are too
 * long, the Materials folder is first copied to a temporary directory, which is kept across calls
 * until CleanTemp deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Image.DirectDraw;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Project;
using System.Windows;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.LocalizationResources;

namespace Daldarix.Rendering.OfflineRendererApplication
{
    public class SimpleProjectAssetAcquisitionManager : IProjectAssetAcquisitionManager, IAssetAcquisitionManager, IDisposable
    {
        #region Private members
        private readonly IProjectPackageDataStoreProvider _projectDataStoreProvider;
        private readonly IAssetWrapperBuilder _assetWrapperBuilder;
        private readonly IMaterialFileOperator _materialFileOperator;
        private readonly IAssetLoader _assetLoader;
        private readonly TempDirectoryManager _tempManager = new TempDirectoryManager();
        private bool _disposedValue = false;
        /// <summary>
        /// Holds the temporary root once a long-path MDL copy has been made;
        /// HandleLongPathMdlAssets reuses it, and CleanTemp deletes it.
        /// </summary>
        private string _tempMdlPath = String.Empty;
        #endregion
        public SimpleProjectAssetAcquisitionManager(IAssetLoader assetLoader,
            IProjectPackageDataStoreProvider projectDataStoreProvider, IAssetWrapperBuilder assetWrapperBuilder,
            IMaterialFileOperator materialFileOperator)
        {
            _assetLoader = assetLoader;
            _assetWrapperBuilder = assetWrapperBuilder;
            _projectDataStoreProvider = projectDataStoreProvider;
            _materialFileOperator = materialFileOperator;
        }

        /// <summary>
        /// Always reads false and ignores assignment, so no URI resolution dialog is ever requested
        /// from this manager.
        /// </summary>
        public bool ShowAssetUriResolutionDialog
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Always reads false and ignores assignment, so unresolved handles are never removed.
        /// </summary>
        public bool RemoveUnresolvedAssetHandles
        {
            get { return false; }
            set { }
        }

        public void AcquireAssets(IImportSession importSession,
            IEnumerable<IAssetHandleDataModel> assetHandleDataModels, IProgressState progressState)
        {
            // Only a null import session is accepted; any real session throws before anything is
            // loaded.
            if (importSession != null) throw new NotImplementedException("Import not supported in with this manager.");

            DoAcquireAssets(assetHandleDataModels, progressState);
        }

        public void BatchAcquireAssets(IImportSession importSession,
            IEnumerable<IAssetHandleDataModel> assetHandleDataModels,
            IAssetAcquisitionStrategy acquisitionStrategy, IProgressState progressState)
        {
            // The acquisition strategy is not consulted, so a batch call behaves exactly like
            // AcquireAssets.
            if (importSession != null) throw new NotImplementedException("Import not supported in with this manager.");

            DoAcquireAssets(assetHandleDataModels, progressState);
        }

        public void AcquireAssets(IEnumerable<IAssetHandleDataModel> assetHandleDataModels)
        {
            // A DummyProgressState stands in because this overload receives no progress object.
            DoAcquireAssets(assetHandleDataModels, new DummyProgressState());
        }

        public bool AcquireRelevantAssets(IBaseDataModel dataModel, bool allowImport,
            IAssetAcquisitionStrategy acquisitionStrategy, IProgressState progressState)
        {
            // allowImport and acquisitionStrategy are not used; the result is always true, even
            // when individual assets fail to load.
            var list = new List<IAssetHandleDataModel>();

            QueueRelevantAssetHandleDataModels(dataModel, list);

            DoAcquireAssets(list, progressState);

            return true;
        }

        public bool AcquireRelevantAssetsForVideoTexture(IAssetHandleDataModel assetHandleDataModel,
            IProgressState progressState, Guid Guid)
        {
            // Returns false only for a null model or a handle the asset store cannot hold; the
            // Guid argument, not the handle, picks the file.
            if (assetHandleDataModel == null) return false;

            IAssetHandle assetHandle = assetHandleDataModel.AssetHandle;
            if (!_projectDataStoreProvider.ProjectDataStore.AssetStore.CanStore(assetHandle)) return false;

            // The texture file is the GUID plus ".dds" in the asset store folder. LoadDirectDrawImage throws
            // if that file is missing, so this method returns true or throws.
            var imageFileName = Guid + ".dds";
            var imageFilePath = Path.Combine(_projectDataStoreProvider.ProjectDataStore.AssetStore.DirectoryPath,
                imageFileName);

            object loadedAsset = LoadDirectDrawImage(imageFilePath);

            // Loaded results may be exception objects rather than thrown exceptions, so these are
            // excluded before building a wrapper.
            if (loadedAsset != null && !(loadedAsset is Exception))
            {
                if (_assetWrapperBuilder.CanBuildAssetWrapper(loadedAsset))
                {
                    var assetWrapper =
                        _assetWrapperBuilder.BuildAssetWrapper(assetHandleDataModel, loadedAsset, false);
                    if (assetWrapper != null)
                        _projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(assetHandleDataModel,
                            assetWrapper);
                }
            }

            return true;
        }

        public bool AcquireAssetWrapperVideoFrameTexture(IAssetHandleDataModel assetHandleDataModel, object asset,
            bool saveTexture)
        {
            // The asset comes from the caller instead of being loaded, and saveTexture is not
            // read.
            if (assetHandleDataModel == null) return false;

            IAssetHandle assetHandle = assetHandleDataModel.AssetHandle;
            if (!_projectDataStoreProvider.ProjectDataStore.AssetStore.CanStore(assetHandle)) return false;

            // A non-null asset returns true even when it is an Exception or no wrapper could be
            // built; only a null asset returns false.
            if (asset != null)
            {
                if (!(asset is Exception))
                {
                    if (_assetWrapperBuilder.CanBuildAssetWrapper(asset))
                    {
                        var assetWrapper =
                            _assetWrapperBuilder.BuildAssetWrapper(assetHandleDataModel, asset, false);
                        if (assetWrapper != null)
                            _projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(
                                assetHandleDataModel,
                                assetWrapper);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads a DirectDraw image from disk, closing the stream after Load returns, and throws
        /// ApplicationException when the file does not exist.
        /// </summary>
        private object LoadDirectDrawImage(string filePath)
        {
            object asset;
            if (File.Exists(filePath))
            {
                using (var stream = File.OpenRead(filePath))
                {
                    asset = DirectDrawImageLoadSave.Load(stream);
                }
            }
            else
            {
                throw new ApplicationException("Unexpected file path.");
            }

            return asset;
        }

        public bool AcquireRelevantAssets(IProjectCurrents projectCurrents, bool allowImport, IProgressState progressState)
        {
            // Passing allowImport as true throws, because this manager never imports.
            if (allowImport) throw new NotImplementedException("Import not supported in with this manager.");

            // Any of these current selections may be null and is skipped at the loop below;
            // duplicates across them are removed later in DoAcquireAssets.
            var dataModels = new List<IBaseDataModel>();
            dataModels.Add(projectCurrents.CurrentAnimationSet);
            dataModels.Add(projectCurrents.CurrentBackground);
            dataModels.Add(projectCurrents.CurrentBackgroundPlate);
            dataModels.Add(projectCurrents.CurrentCamera);
            dataModels.Add(projectCurrents.CurrentForegroundPlate);
            dataModels.Add(projectCurrents.CurrentLightSet);
            dataModels.Add(projectCurrents.CurrentModelSet);
            if (projectCurrents.CurrentScene != null) dataModels.AddRange(projectCurrents.CurrentScene.Props.Cast<IBaseDataModel>());

            var list = new List<IAssetHandleDataModel>();

            foreach (var dataModel in dataModels)
            {
                if (dataModel != null) QueueRelevantAssetHandleDataModels(dataModel, list);
            }

            DoAcquireAssets(list, progressState);

            return true;
        }


        #region Private methods

        /// <summary>
        /// Appends every data model yielded by Traverse from dataModel that is an
        /// IAssetHandleDataModel, without removing duplicates, so the caller's list may repeat
        /// entries.
        /// </summary>
        private static void QueueRelevantAssetHandleDataModels(IBaseDataModel dataModel,
            List<IAssetHandleDataModel> assetHandleDataModels)
        {
            var assetList = Common.DataModel.DataModels.ExtensionMethods.Traverse(dataModel)
                .Where(dm => dm is IAssetHandleDataModel)
                .Select(dm => (IAssetHandleDataModel) dm);
            assetHandleDataModels.AddRange(assetList);
        }

        /// <summary>
        /// Builds a one-to-one map between handle data models and handles, loads all handles in one
        /// call, then turns each loaded result into a wrapper keyed by its data model.
        /// </summary>
        private void DoAcquireAssets(IEnumerable<IAssetHandleDataModel> assetHandleDataModels, IProgressState progressState)
        {
            var assetHandleDictionary = new DoubleDictionary<IAssetHandleDataModel, IAssetHandle>();
            var assetHandles = new List<IAssetHandle>();

            foreach (var assetHandleDataModel in assetHandleDataModels)
            {
                // Models that already have a wrapper, or were already queued in this call, are
                // skipped so their assets are not loaded again.
                if (_projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(assetHandleDataModel) ||
                    assetHandleDictionary.ContainsKey(assetHandleDataModel)) continue;
                var assetHandle = assetHandleDataModel.AssetHandle;
                // A handle shared by several models is queued once, for the first model only. For
                // example, if models A and B both point to handle H, A is mapped to H, B is
                // skipped, and only A receives a wrapper in this call. Keeping each handle mapped
                // once is what lets the reverse lookup below find a single model.
                if (assetHandle == null || assetHandles.Contains(assetHandle)) continue;
                assetHandleDictionary.Add(assetHandleDataModel, assetHandle);
                assetHandles.Add(assetHandle);
            }

            // The whole batch load is reported as a single progress task, which ends when the
            // using block exits.
            using (progressState.CreateTask(1))
            {
                var loadedAssets = _assetLoader.LoadAssets(assetHandles,
                    _projectDataStoreProvider.ProjectDataStore.AssetStore,
                    progressState);
                foreach (var assetHandle in loadedAssets.Keys)
                {
                    var asset = loadedAssets[assetHandle];
                    if (asset == null) continue;
                    // Failures arrive as Exception values; they are passed to ReportUserWarning,
                    // which takes no action here, and the loop moves on to the next handle.
                    if (asset is Exception)
                    {
                        ReportUserWarning(assetHandle, (Exception) asset, false);
                        continue;
                    }

                    if (_assetWrapperBuilder.CanBuildAssetWrapper(asset))
                    {
                        // Maps the loaded handle back to the one data model it was queued for.
                        var assetHandleDataModel = assetHandleDictionary.ReverseDictionary[assetHandle];
                        var assetWrapper =
                            _assetWrapperBuilder.BuildAssetWrapper(assetHandleDataModel, asset, false);
                        if (assetWrapper != null)
                            _projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(assetHandleDataModel,
                                assetWrapper);
                    }

                    // MDL handles get their module loaded even when no wrapper was built for them.
                    if (assetHandle is MdlFileHandle mdlHandle)
                    {
                        LoadMdlAsset(mdlHandle);
                    }

                    assetHandles.Remove(assetHandle);
                }
            }
        }

        private void ReportUserWarning(IAssetHandle handle, Exception ex, bool onImport)
        {
        }

        /// <summary>
        /// Resolves the MDL file's full path and its texture directory, then recursively lists the
        /// .mdl files beside it and all texture files. If any of these paths exceeds the maximum
        /// path length, the Materials tree is redirected to a temporary copy first. A null module
        /// throws.
        /// </summary>
        private void LoadMdlAsset(MdlFileHandle handle)
        {
            var assetFullPath = _projectDataStoreProvider.ProjectDataStore.AssetStore.GetPathToItem(handle);
            var textureDirName = MdlModuleLoadSave.MdlTextureDirNameFromAssetPath(assetFullPath);
            var assetPath = Path.GetDirectoryName(assetFullPath);
            var mdlFiles = LongDirectory.Exists(assetPath)
                ? LongDirectory.GetFiles(assetPath, "*.mdl", SearchOption.AllDirectories)
                : Array.Empty<string>();
            var textures = LongDirectory.Exists(textureDirName)
                ? LongDirectory.GetFiles(textureDirName, "*.*", SearchOption.AllDirectories)
                : Array.Empty<string>();

            if (LongFile.ExceedsMaxPath(assetFullPath) ||
                mdlFiles.Any(LongFile.ExceedsMaxPath) ||
                textures.Any(LongFile.ExceedsMaxPath))
            {
                assetFullPath = HandleLongPathMdlAssets(assetFullPath);
                textureDirName = MdlModuleLoadSave.MdlTextureDirNameFromAssetPath(assetFullPath);
            }

            var module = _materialFileOperator.LoadMdlModule(assetFullPath, handle.IsAxf, textureDirName);

            if (module == null) throw new Exception("Failing to load mdl module from path: " + assetFullPath);
        }

        /// <summary>
        /// The path must contain a "\Materials\" segment; otherwise LastIndexOf returns -1 and
        /// Substring throws. Example: "C:\P\Assets\Materials\Wood\w.mdl" splits into "C:\P\Assets"
        /// and "\Materials\Wood\w.mdl", and the method returns the temp root plus
        /// "\Assets\Materials\Wood\w.mdl".
        /// </summary>
        private string HandleLongPathMdlAssets(string assetPath)
        {
            var index = assetPath.LastIndexOf("\\Materials\\", StringComparison.Ordinal);
            var materialsParentPath = assetPath.Substring(0, index);
            var materialsSubPath = assetPath.Substring(index, assetPath.Length - index);

            // The copy is made only when no copied Materials folder exists yet. Later calls reuse
            // it, so changes to the source after the first copy are not picked up, and every MDL
            // is assumed to share the same Materials parent.
            if (!LongDirectory.Exists(_tempMdlPath + "\\Assets\\Materials"))
            {
                _tempMdlPath = _tempManager.GenerateTempPath();

                var sourceMaterial = materialsParentPath + "\\Materials";
                var destinationMaterials = _tempMdlPath + "\\Assets\\Materials";
                // The whole Materials folder is copied, so textures and sibling modules resolve
                // relative to the copy in the same way as in the original location.
                FileHelpers.CopyDirectory(sourceMaterial, destinationMaterials);
            }

            return _tempMdlPath + "\\Assets" + materialsSubPath;
        }
        /// <summary>
        /// Deletes the temporary MDL copy if one exists; Dispose does not call this, so callers
        /// must invoke it themselves.
        /// </summary>
        public void CleanTemp()
        {
            if (LongDirectory.Exists(_tempMdlPath))
            {
                _tempManager.DeleteTempPath(_tempMdlPath);
            }
        }


        #endregion


        #region IDisposable Support
        /// <summary>
        /// The _disposedValue flag makes repeated calls harmless; the temp manager is disposed only
        /// on the explicit Dispose path, not during finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _tempManager?.Dispose();
                }

                _disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
