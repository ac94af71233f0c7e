/*
 * Gives callers read access to asset wrappers and thumbnails held in the project package data
 * store, and relays that store's AssetWrapperStore update and flush events through the accessor's
 * own events. ProjectAssetAccessor looks up and forwards keys unchanged. AnimationAssetAccessor
 * translates them through the animation data provider: animation-side models become document-side
 * models on lookup, and document-side keys become animation-side keys before events are raised.
 * Both classes attach to the store events in the constructor, detach when the project document
 * shuts down, and attach again when it initializes. Lookups return null rather than throwing when
 * a key is null, unmapped or absent.
 */
using System;
using System.Windows.Media;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;


namespace Daldarix.Common.DataModel.Asset
{
    /// <summary>
    /// Keys reach the store unchanged, so a lookup only finds a value for models the store itself
    /// is keyed by.
    /// </summary>
    public class ProjectAssetAccessor : IAssetAccessor
    {
        private DataProvider.IUndoRedoDataProvider projectDataProvider;
        private Manage.IProjectDocument projectDocument;

        /// <summary>
        /// ProjectDataStore is read from this provider on every access rather than cached.
        /// ShuttingDown therefore detaches from whichever store is current at that moment, and
        /// Initialized attaches to whichever store is current then.
        /// </summary>
        private readonly IProjectPackageDataStoreProvider _projectPackageDataStoreProviders;


        public ProjectAssetAccessor(IProjectPackageDataStoreProvider projectPackageDataStoreProviders, DataProvider.IUndoRedoDataProvider projectDataProvider, Manage.IProjectDocument projectDocument)
        {
            _projectPackageDataStoreProviders = projectPackageDataStoreProviders;

            this.projectDocument = projectDocument;
            this.projectDataProvider = projectDataProvider;
            projectDocument.Initialized += projectDocument_Initialized;
            projectDocument.ShuttingDown += projectDocument_ShuttingDown;

            // This covers the store present at construction; any later store is reached through
            // the Initialized handler.
            projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemUpdated += AssetWrapperStore_ItemUpdated;
            projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemFlushed += AssetWrapperStore_ItemFlushed;
        }

        public string GetAssetStorePath()
        {
            return _projectPackageDataStoreProviders.ProjectDataStore.AssetStore.DirectoryPath;
        }

        /// <summary>
        /// Re-attaches after a shutdown has detached the handlers. The ProjectDataStore read here
        /// may differ from the one used in the constructor.
        /// </summary>
        private void projectDocument_Initialized(object sender, EventArgs eventArgs)
        {
            _projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemUpdated += AssetWrapperStore_ItemUpdated;
            _projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemFlushed += AssetWrapperStore_ItemFlushed;
        }

        private void projectDocument_ShuttingDown(object sender, EventArgs eventArgs)
        {
            // Removes one subscription per handler from the store that is current at shutdown.
            _projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemUpdated -= AssetWrapperStore_ItemUpdated;
            _projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemFlushed -= AssetWrapperStore_ItemFlushed;

            // Clearing the public events drops every outside subscriber, so anything listening to
            // this accessor has to subscribe again after the document initializes again.
            ItemFlushed = null;
            ItemUpdated = null;
        }

        private void AssetWrapperStore_ItemFlushed(object sender, DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            InvokeItemFlushed(e);
        }

        private void AssetWrapperStore_ItemUpdated(object sender, DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            InvokeItemUpdated(e);
        }

        /// <summary>
        /// Returns null for a null model or for one the store has no entry for. ContainsKey is
        /// checked first, so GetValue is only called for keys that are present.
        /// </summary>
        public IAssetWrapper GetAsset(IAssetHandleDataModel dataModel)
        {
            if (dataModel == null)
                return null;
            if (!_projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ContainsKey(dataModel))
            {
                return null;
            }
            return _projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.GetValue(dataModel);
        }

        /// <summary>
        /// Same lookup pattern as GetAsset, but against ThumbnailStore, which is keyed by any base
        /// data model rather than only by asset handles.
        /// </summary>
        public ImageSource GetThumbnail(IBaseDataModel dataModel)
        {
            if (dataModel == null)
                return null;
            if (!_projectPackageDataStoreProviders.ProjectDataStore.ThumbnailStore.ContainsKey(dataModel))
            {
                return null;
            }
            return _projectPackageDataStoreProviders.ProjectDataStore.ThumbnailStore.GetValue(dataModel);
        }

        public event EventHandler<DataStoreEventArgs<IAssetHandleDataModel>> ItemUpdated;
        /// <summary>
        /// Raises with this accessor as the sender instead of the store, and passes the store's
        /// event arguments object through unchanged.
        /// </summary>
        private void InvokeItemUpdated(DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            if (ItemUpdated != null)
            {
                ItemUpdated(this, e);
            }
        }

        public event EventHandler<DataStoreEventArgs<IAssetHandleDataModel>> ItemFlushed;
        private void InvokeItemFlushed(DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            if (ItemFlushed != null)
            {
                ItemFlushed(this, e);
            }
        }
    }

    /// <summary>
    /// Serves the animation side, whose data models differ from the document models the store is
    /// keyed by. Each lookup maps animation to document, and each relayed event maps document to
    /// animation.
    /// </summary>
    public class AnimationAssetAccessor : IAnimationAssetAccessor, IAssetAccessor
    {
        private IProjectPackageDataStoreProvider projectPackageDataStoreProviders;
        private Manage.IProjectDocument projectDocument;
        /// <summary>
        /// Supplies both mapping directions; every lookup and every relayed event depends on it.
        /// </summary>
        private DataProvider.IAnimationDataProvider animationDataProvider;


        /// <summary>
        /// Like the project accessor, this one detaches from the store on shutdown and attaches
        /// again on each Initialized.
        /// </summary>
        public AnimationAssetAccessor(DataProvider.IAnimationDataProvider animationDataProvider, IProjectPackageDataStoreProvider projectPackageDataStoreProviders, Manage.IProjectDocument projectDocument)
        {
            this.animationDataProvider = animationDataProvider;
            this.projectDocument = projectDocument;
            this.projectPackageDataStoreProviders = projectPackageDataStoreProviders;
            projectDocument.Initialized += projectDocument_Initialized;
            projectDocument.ShuttingDown += projectDocument_ShuttingDown;

            projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemUpdated += AssetWrapperStore_ItemUpdated;
            projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemFlushed += AssetWrapperStore_ItemFlushed;
        }

        private void projectDocument_Initialized(object sender, EventArgs eventArgs)
        {
            projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemUpdated += AssetWrapperStore_ItemUpdated;
            projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemFlushed += AssetWrapperStore_ItemFlushed;
        }

        /// <summary>
        /// Unlike ProjectAssetAccessor, this leaves the accessor's own ItemUpdated and ItemFlushed
        /// subscribers attached across a shutdown.
        /// </summary>
        private void projectDocument_ShuttingDown(object sender, EventArgs eventArgs)
        {
            projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemUpdated -= AssetWrapperStore_ItemUpdated;
            projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ItemFlushed -= AssetWrapperStore_ItemFlushed;
        }

        private void AssetWrapperStore_ItemFlushed(object sender, DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            // Builds new arguments instead of reusing e. Only the key is carried over, mapped from
            // its document-side model to the animation-side one, and the store's own args object
            // is not modified for its other listeners.
            var mappedArgs = new DataStoreEventArgs<IAssetHandleDataModel>
            {
                Key = animationDataProvider.GetMappedDataModelDocumentToAnimation<IAssetHandleDataModel>(e.Key)
            };
            InvokeItemFlushed(mappedArgs);
        }

        private void AssetWrapperStore_ItemUpdated(object sender, DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            var mappedArgs = new DataStoreEventArgs<IAssetHandleDataModel>
            {
                Key = animationDataProvider.GetMappedDataModelDocumentToAnimation<IAssetHandleDataModel>(e.Key)
            };
            InvokeItemUpdated(mappedArgs);
        }

        public IAssetWrapper GetAsset(IAssetHandleDataModel dataModel)
        {
            if (dataModel == null)
                return null;
            // A model with no document-side counterpart yields null, and the method returns before
            // the store is queried.
            var documentDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument<IAssetHandleDataModel>(dataModel);
            if (documentDataModel == null)
                return null;
            if (!projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.ContainsKey(documentDataModel))
            {
                return null;
            }
            return projectPackageDataStoreProviders.ProjectDataStore.AssetWrapperStore.GetValue(documentDataModel);
        }

        public ImageSource GetThumbnail(IBaseDataModel dataModel)
        {
            if (dataModel == null)
                return null;
            // The mapping is requested as IBaseDataModel, so thumbnails resolve for any mapped
            // model, not just asset handles.
            var documentDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument<IBaseDataModel>(dataModel);
            if (documentDataModel == null)
                return null;
            if (!projectPackageDataStoreProviders.ProjectDataStore.ThumbnailStore.ContainsKey(documentDataModel))
            {
                return null;
            }
            return projectPackageDataStoreProviders.ProjectDataStore.ThumbnailStore.GetValue(documentDataModel);
        }

        public event EventHandler<DataStoreEventArgs<IAssetHandleDataModel>> ItemUpdated;
        private void InvokeItemUpdated(DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            if (ItemUpdated != null)
            {
                ItemUpdated(this, e);
            }
        }

        public event EventHandler<DataStoreEventArgs<IAssetHandleDataModel>> ItemFlushed;
        private void InvokeItemFlushed(DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            if (ItemFlushed != null)
            {
                ItemFlushed(this, e);
            }
        }
    }
}
