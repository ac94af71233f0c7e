using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.Common.Image.DirectDraw;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Exchange.Scene;
using System.Threading;
using Daldarix.ObjectPanarchy.Panarchy;


namespace Daldarix.Common.DataModel.Manage {

    public partial class ProjectAssetAcquisitionManager : IProjectAssetAcquisitionManager {

        private readonly IAssetLoader assetLoader;
        private readonly IAssetImporter assetImporter;
        private readonly IImportPipeline importPipeline; 
        private readonly IUserWarnings userWarnings;
        private readonly IAssetUriResolver assetUriResolver;
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IAssetWrapperBuilder assetWrapperBuilder;
        private readonly IMaterialFileOperator _materialFileOperator;
        /// <summary>
        /// Held by BatchAcquireRelevantAssets with Monitor.TryEnter, so a second caller gets false
        /// at once instead of waiting for the running acquisition to finish.
        /// </summary>
        private readonly object importLock = new object();

        public ProjectAssetAcquisitionManager(
            IAssetLoader assetLoader, 
            IAssetImporter assetImporter,          
            IUserWarnings userWarnings,
            IAssetUriResolver assetUriResolver,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            IAssetWrapperBuilder assetWrapperBuilder, 
            IImportPipeline importPipeline, 
            IMaterialFileOperator materialFileOperator)
        {
            this.assetLoader = assetLoader;
            this.importPipeline = importPipeline;    
            this.assetWrapperBuilder = assetWrapperBuilder;
            this.assetImporter = assetImporter;
            this.assetUriResolver = assetUriResolver;
            this.userWarnings = userWarnings;
            this.projectDataStoreProvider = projectDataStoreProvider;
            _materialFileOperator = materialFileOperator;
            // Defaults to true, so import failures on UriImageHandle assets go to location
            // resolution and a retry instead of being reported straight away.
            this.ShowAssetUriResolutionDialog = true;
        }

        public bool ShowAssetUriResolutionDialog {
            get;
            set;
        }
       
        /// <summary>
        /// Acquires and imports the assets.
        /// </summary>
        /// <param name="importSession">The import session.</param>
        /// <param name="assetHandleDataModels">The asset handle data models.</param>
        /// <param name="progressState">State of the progress.</param>
        public void AcquireAssets(IImportSession importSession, IEnumerable<IAssetHandleDataModel> assetHandleDataModels, IProgressState progressState) {
            if(importSession == null) {
                throw new ArgumentNullException("Requires IImportSession");
            }
            this.DoAcquireAssets(importSession, assetHandleDataModels, true, null, progressState);
        }

        public void BatchAcquireAssets(IImportSession importSession, IEnumerable<IAssetHandleDataModel> assetHandleDataModels, IAssetAcquisitionStrategy acquisitionStrategy, IProgressState progressState) {
            if (importSession == null) {
                throw new ArgumentNullException("Requires IImportSession");
            }

            //require all scene nodes to be present in the import datastore when we export
            assetHandleDataModels = assetHandleDataModels.ToList();
            // Every scene node id of every ImportedMeshHandle must already be in the session's
            // import data store, otherwise nothing is acquired and the call throws.
            if (assetHandleDataModels.Select(ahdm => ahdm.AssetHandle).OfType<ImportedMeshHandle>().SelectMany(mh => mh.SceneNodeIds).Any(nodeId => !importSession.ImportDataStore.ContainsData(nodeId))) {
                throw new InvalidOperationException("The DataStore does not contain Scene Nodes for all requested Mesh handles!");
            }
            this.DoAcquireAssets(importSession, assetHandleDataModels, true, acquisitionStrategy, progressState);
        }

        /// <summary>
        /// Acquires the asset handles synchronously.
        /// </summary>
        /// <param name="assetHandleDataModels">The asset handles to aquire.</param>
        public void AcquireAssets(IEnumerable<IAssetHandleDataModel> assetHandleDataModels) {
            // Passing no session makes DoAcquireAssets open its own session from the import
            // pipeline and dispose it afterwards, if anything needs importing.
            this.DoAcquireAssets(null, assetHandleDataModels, true, null, new DummyProgressState());
        }

        /// <summary>
        /// Acquires the asset data for all asset handle data models accessible from the specified
        /// data model.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <param name="allowImport">if set to <c>true</c> then the assets will be imported.</param>
        /// <param name="acquisitionStrategy">Optional strategy to define bit depths of acquired textures etc</param>
        /// <returns>
        /// False if the importer could not aquire the assets (for example if the application needed to close.)
        /// </returns>
        public bool AcquireRelevantAssets(IBaseDataModel dataModel, bool allowImport, IAssetAcquisitionStrategy acquisitionStrategy, IProgressState progressState) {
            return this.BatchAcquireRelevantAssets(new List<IBaseDataModel> { dataModel }, allowImport, acquisitionStrategy, progressState);
        }

        /// <summary>
        /// Acquires the asset data for all asset handle data models accessible from the specified
        /// data models.
        /// </summary>
        /// <param name="assetHandleDataModels">The assetHandleDataModels.</param>
        /// <param name="allowImport">if set to <c>true</c> then the assets will be imported.</param>
        /// <param name="acquisitionStrategy">Optional strategy to define bit depths of acquired textures etc</param>
        /// <returns>
        /// False if the importer could not aquire the assets (for example if the application needed to close.)
        /// </returns>
        public bool BatchAcquireRelevantAssets(IEnumerable<IBaseDataModel> assetHandleDataModels, bool allowImport, IAssetAcquisitionStrategy acquisitionStrategy, IProgressState progressState) {
            // Not reentrant: if another thread holds the lock, or this one is already inside, the
            // call returns false and acquires nothing.
            if(Monitor.TryEnter(this.importLock)) {
                try {
                    // Returns false when the pipeline has no session available, the same result as
                    // a lost lock, so callers cannot tell the two cases apart.
                    if (!importPipeline.SessionAvailable) {
                        return false;
                    }

                    List<IAssetHandleDataModel> importDms = new List<IAssetHandleDataModel>();
                    // Null entries are skipped, which matters because the project currents
                    // overload adds current items that may be unset.
                    foreach (IBaseDataModel importDm in assetHandleDataModels.Where(x => x != null)) {
                        QueueRelevantAssetHandleDataModels(importDm, importDms);
                    }
                    this.DoAcquireAssets(null, importDms, allowImport, acquisitionStrategy, progressState);

                }
                finally {
                    Monitor.Exit(this.importLock);
                }
            }
            else {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Acquires the relevant asset for all items in the project currents
        /// </summary>
        /// <param name="projectCurrents">The project currents.</param>
        /// <param name="allowImport">if set to <c>true</c> then the assets will be imported.</param>
        /// <param name="progressState">State of the progress.</param>
        /// <returns>
        /// False if the importer could not aquire the assets (for example if the application needed to close.)
        /// </returns>
        public bool AcquireRelevantAssets(IProjectCurrents projectCurrents, bool allowImport, IProgressState progressState) {
            // Checked here as well as in BatchAcquireRelevantAssets so the list of currents is
            // never built when no session can be had.
            if (!importPipeline.SessionAvailable) {
                return false;
            }
           
           
            // Optimization: Iterate through known current data models
            List<IBaseDataModel> dmList = new List<IBaseDataModel>();
            dmList.Add(projectCurrents.CurrentAnimationSet);
            dmList.Add(projectCurrents.CurrentBackground);
            dmList.Add(projectCurrents.CurrentBackgroundPlate);
            dmList.Add(projectCurrents.CurrentCamera);
            dmList.Add(projectCurrents.CurrentForegroundPlate);
            dmList.Add(projectCurrents.CurrentLightSet);
            dmList.Add(projectCurrents.CurrentModelSet);            
            if (projectCurrents.CurrentScene != null) {
                dmList.AddRange(projectCurrents.CurrentScene.Props);                
            }

            return this.BatchAcquireRelevantAssets(dmList, allowImport, null, progressState);
        }

        private static void QueueRelevantAssetHandleDataModels(IBaseDataModel dataModel, List<IAssetHandleDataModel> assetHandleDataModels) {
            // Traverse is expected to yield the data model itself and its descendants. Duplicates
            // are kept here and are dropped later in DoAcquireAssets.
            IEnumerable<IAssetHandleDataModel> assetHandleDms =
                from dm in dataModel.Traverse()
                where dm is IAssetHandleDataModel
                select (IAssetHandleDataModel)dm;

            
            assetHandleDataModels.AddRange(assetHandleDms);           
        }

        /// <summary>
        /// populates image into video texture renderer for AGM
        /// </summary>
        /// <param name="assetHandleDataModel">The asset handle data model.</param>
        /// <param name="progressState">State of the progress.</param>
        /// <param name="Guid">The id of the stored texture file.</param>
        public bool AcquireRelevantAssetsForVideoTexture(IAssetHandleDataModel assetHandleDataModel,IProgressState progressState, Guid Guid) {

           
            if (assetHandleDataModel == null) {
                return false;
            }
            // Avoid reimport -- make sure we have an actual store
            IDirectoryBasedDataStore<IAssetHandle, object> assetDataStore = this.projectDataStoreProvider.ProjectDataStore.AssetStore;
            IAssetHandle handle = assetHandleDataModel.AssetHandle;

            // A handle that the asset store cannot hold gets no texture and returns false, before
            // any file is read.
            if (!assetDataStore.CanStore(handle) ) {

                return false;
            }
         
            // The frame texture is read from "<asset store directory>/<Guid>.dds", so the file
            // must be written under exactly that name.
            string texturPath = Path.Combine(this.projectDataStoreProvider.ProjectDataStore.AssetStore.DirectoryPath, $"{Guid.ToString()}.dds");
           
            var value = GetValue(texturPath);
            if (value != null) {
                // A loaded Exception or a value the builder cannot wrap still returns true. Only a
                // missing file returns false.
                if (!(value is Exception) && this.assetWrapperBuilder.CanBuildAssetWrapper(value)) {
                    IAssetWrapper wrapper = this.assetWrapperBuilder.BuildAssetWrapper(assetHandleDataModel, value,false);
                    if (wrapper != null) {
                        this.projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(assetHandleDataModel, wrapper);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// populates image into video texture renderer for AGM
        /// </summary>
        /// <param name="assetHandleDataModel">The asset handle data model.</param>
        /// <param name="asset">The frame texture.</param>
        /// <param name="saveTexture">if set to <c>true</c> then the texture is stored in the asset store.</param>
        public bool AcquireAssetWrapperVideoFrameTexture(IAssetHandleDataModel assetHandleDataModel, object asset, bool saveTexture) {

          
            if (assetHandleDataModel == null) {
                return false;
            }
            // Avoid reimport -- make sure we have an actual store
            IDirectoryBasedDataStore<IAssetHandle, object> assetDataStore = this.projectDataStoreProvider.ProjectDataStore.AssetStore;
            IAssetHandle handle = assetHandleDataModel.AssetHandle;

            if (!assetDataStore.CanStore(handle)) {
                return false;
            }
          
            if (asset != null) {
                // An Exception passed as the asset is neither stored nor wrapped, yet the method
                // still returns true.
                if (!(asset is Exception)) {
                   
                    // When saveTexture is false the frame exists only in the wrapper store and is
                    // not written to the asset store.
                    if (saveTexture) {
                        this.projectDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(handle, asset);
                    }
                    // Build asset wrappers along with the way
                    if (this.assetWrapperBuilder.CanBuildAssetWrapper(asset)) {
                        IAssetWrapper wrapper = this.assetWrapperBuilder.BuildAssetWrapper(assetHandleDataModel, asset, false);
                        if (wrapper != null) {
                            this.projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(assetHandleDataModel, wrapper);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the file is missing, after logging an error. Errors from opening or
        /// decoding the file are not caught and pass to the caller.
        /// </summary>
        private object GetValue(string filePath) {
            object readableImage;
            if (File.Exists(filePath)) {
                using (FileStream stream = File.OpenRead(filePath)) {
                    readableImage = DirectDrawImageLoadSave.Load(stream);
                }
            }
            else {
                Log.Error("Unexpected Texture Asset(.dds) file path ");
                return null;
            }
            return readableImage;
        }

        private void DoAcquireAssets(IImportSession importSession, IEnumerable<IAssetHandleDataModel> assetHandleDataModels, bool allowImport, IAssetAcquisitionStrategy acquisitionStrategy, IProgressState progressState) {
            DoubleDictionary<IAssetHandleDataModel, IAssetHandle> assetHandlesToProcess = new DoubleDictionary<IAssetHandleDataModel, IAssetHandle>();
            List<IAssetHandle> assetHandles = new List<IAssetHandle>();
            Dictionary<IAssetHandleDataModel, IAssetHandleDataModel> sharedHandleDataModels = new Dictionary<IAssetHandleDataModel, IAssetHandleDataModel>();
            // First, collect the set of asset handles we want to fetch 
            foreach (IAssetHandleDataModel assetHandleDataModel in assetHandleDataModels) {

                //if the data model is already stored in memory skip it!
                if (this.projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(assetHandleDataModel) || assetHandlesToProcess.ContainsKey(assetHandleDataModel)) {
                    continue;
                }

                IAssetHandle handle = assetHandleDataModel.AssetHandle;
                // One data model per handle: a second data model that shares a handle is held
                // back and gets its wrapper from the stored asset at the end of this pass.
                if (handle != null && !assetHandlesToProcess.ReverseDictionary.ContainsKey(handle)) {
                    assetHandlesToProcess.Add(assetHandleDataModel, handle);
                    assetHandles.Add(handle);
                } else if (handle != null) {
                    sharedHandleDataModels[assetHandleDataModel] = assetHandlesToProcess.ReverseDictionary[handle];
                }
            }


            //update the DirectAsset Collection with the already loaded assets 
            using (var loadTask = progressState.CreateTask(0.3f)) {
                IDictionary<IAssetHandle, object> loadedAssets = this.assetLoader.LoadAssets(
                        assetHandles, this.projectDataStoreProvider.ProjectDataStore.AssetStore, progressState);
                // loadedAssets can hold an Exception value per handle. Those handles stay in
                // assetHandles, so the import step tries them again.
                foreach (IAssetHandle assetHandle in loadedAssets.Keys) {
                    object value = loadedAssets[assetHandle];
                    if (value != null) {
                        if (value is Exception) {
                            this.ReportUserWarning(assetHandle, (Exception)value, false);
                        } else {
                            IAssetHandleDataModel assetHandleDataModel = assetHandlesToProcess.ReverseDictionary[assetHandle];
                            if (this.assetWrapperBuilder.CanBuildAssetWrapper(value)) {
                                IAssetWrapper wrapper = this.assetWrapperBuilder.BuildAssetWrapper(assetHandleDataModel, value, false);
                                if (wrapper != null) {
                                    this.projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(assetHandleDataModel, wrapper);
                                }
                            }

                            try {
                                // Load the module of .mdl handles upon loading
                                MdlFileHandle mdlHandle = assetHandle as MdlFileHandle;
                                if (mdlHandle != null) {
                                    ((MdlFileHandle)assetHandleDataModel.AssetHandle).ModuleInfo = this.LoadMdlAsset(mdlHandle);
                                }
                            }
                            catch (Exception e) {
                                Log.Error("Error storing Mdl handle: " + Path.GetFileName(((MdlFileHandle)assetHandle).Uri.LocalPath));                                
                                Log.Error(e.Message);
                            }

                            // Only handles that loaded successfully are removed, so assetHandles
                            // ends up holding just the handles still to be imported.
                            assetHandles.Remove(assetHandle);
                        }
                    }
                }
            }

            // Import assets as necessary
            // Fallback progress is left eventually to the asset importer

            Dictionary<IAssetHandleDataModel, Exception> missingUriAssetHandles = new Dictionary<IAssetHandleDataModel, Exception>();
            //The remaining handles are the assets on hand which should be imported! 
            using (var importTask = progressState.CreateTask(0.9f)) {

                    if (allowImport) {
                  
                        if (assetHandles.Count > 0) {
                            // Only a session opened here is disposed here. A session passed in by
                            // the caller stays open for the caller to dispose.
                            bool disposeImportSession = (importSession == null);
                            if (disposeImportSession) {
                                importSession = this.importPipeline.InitiateSession();
                            }
                            try {
                                IDictionary<IAssetHandle, object> importedValues = this.assetImporter.ImportAssets(assetHandles, acquisitionStrategy, importSession, progressState);
                                foreach (IAssetHandle assetHandle in importedValues.Keys) {
                                    object value = importedValues[assetHandle];
                                    if (value != null) {
                                        if (value is Exception) {
                                            Exception exception = (Exception)value;
                                            // Out-of-memory failures are looked for anywhere under
                                            // the root exception and are always reported, never
                                            // passed to location resolution.
                                            if (ExceptionOperations.FindExceptionTypeUnderRootException<OutOfMemoryException>(exception) != null) {
                                                // Show a warning with instructions on how to close other applications
                                                this.ReportUserWarning(assetHandle, exception, true);
                                            } else if (this.ShowAssetUriResolutionDialog && assetHandle is UriImageHandle) {
                                                // This is a fix for an issue with images that should be found via 'data' but cannot.

                                                UriImageHandle imageHandle = assetHandle as UriImageHandle;
                                                // Each Uri gets one resolution attempt. After that
                                                // its failures go to neither the report nor the
                                                // retry, so nothing is shown for them.
                                                if (!this.assetUriResolver.HasAttemptedResolution(imageHandle.Uri)) {
                                                    // A null Uri or an "internal" scheme is neither
                                                    // queued nor reported, so such failures produce no
                                                    // warning at all.
                                                    if (imageHandle.Uri != null && imageHandle.Uri.Scheme != "internal") {
                                                        missingUriAssetHandles.Add(assetHandlesToProcess.ReverseDictionary[assetHandle], exception);
                                                    }
                                                }


                                            } else {
                                                this.ReportUserWarning(assetHandle, exception, true);
                                            }
                                        }
                                        else {
                                            IAssetHandleDataModel dataModel = assetHandlesToProcess.ReverseDictionary[assetHandle];
                                            // Imported values are saved to the asset store first,
                                            // so the next acquisition finds them in the load step
                                            // instead of importing them again.
                                            this.projectDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(assetHandle, value);
                                            if (this.assetWrapperBuilder.CanBuildAssetWrapper(value)) {
                                                IAssetWrapper wrapper = this.assetWrapperBuilder.BuildAssetWrapper(dataModel, value, true);
                                                this.projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(dataModel, wrapper);
                                            }
                                        }
                                    }
                                }
                            }
                            finally {
                                if (disposeImportSession) {
                                    importSession.Dispose();
                                    importSession = null;
                                }
                            }
                        }

                    
                }
                
                
            }

           

            // special Handling for missing images
            List<IAssetHandleDataModel> resolvableHandles = new List<IAssetHandleDataModel>();
            using (var metaTask = progressState.CreateTask(1f)) {
                // Each handle that can be resolved is retried once the loop ends. A handle that
                // cannot be resolved is reported with its original import exception.
                foreach (IAssetHandleDataModel missing in missingUriAssetHandles.Keys) {
                    Exception exception = missingUriAssetHandles[missing];
                    if (this.ResolveMissingDataUri(missing, exception)) {
                        resolvableHandles.Add(missing);
                    }
                    else {
                        this.ReportUserWarning(missing.AssetHandle, exception, true);
                    }
                }
            }
            if (resolvableHandles.Count > 0) {
                // importSession is null here if this call opened and disposed its own, so the
                // retry opens a fresh session. A session from the caller is reused. The retry
                // always allows import and uses no strategy.
                this.DoAcquireAssets(importSession, resolvableHandles, true, null, progressState);
            }
            List<IAssetHandleDataModel> sharedLoadable = sharedHandleDataModels.Keys.Where(dm => this.projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(sharedHandleDataModels[dm])).ToList();
            if (sharedLoadable.Count > 0) {
                this.DoAcquireAssets(importSession, sharedLoadable, false, acquisitionStrategy, progressState);
            }
        }

        #region MDL loading

        private IMdlModuleInfo LoadMdlAsset(MdlFileHandle handle) {
            // The path and texture directory are worked out before the ModuleInfo check, so the
            // store is queried even when a cached module is returned.
            string pathToItem = this.projectDataStoreProvider.ProjectDataStore.AssetStore.GetPathToItem(handle);
            string textureDir = MdlModuleLoadSave.MdlTextureDirNameFromAssetPath(pathToItem);
            // A module that is already set is reused, so each handle loads and maps its module
            // only once.
            if (handle.ModuleInfo != null) {
                return handle.ModuleInfo;
            }

            IMdlModuleInfo module = this._materialFileOperator.LoadMdlModule(pathToItem, handle.IsAxf, textureDir);
            this._materialFileOperator.MapAssetToModule(module, handle);
            return module;
        }

        #endregion

    }
}
