using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    /// <summary>
    /// Copy, Paste, Drag&amp;Drop actions for the tree nodes.
    /// Registered for specific types of data.
    /// </summary>
    public abstract class NodeActions: INodeActions
    {
        /// <summary>
        /// Types this instance handles. Matching is by assignability, so listing an interface also
        /// covers every type that implements it.
        /// </summary>
        public abstract IEnumerable<Type> SupportedTypes { get; }


        /// <summary>
        /// Call this method to see if this NodeActions instance will handle the type of data.
        /// </summary>
        /// <param name="type">(e.g. ModelInstanceDataModel)</param>
        /// <returns>true if the NodeActions instance will handle the type given.</returns>
        public virtual bool Supports(Type type)
        {
            // Returns on the first supported type that the given type can be assigned to; an empty
            // list makes every type unsupported.
            foreach (Type t in SupportedTypes)
                if (t.IsAssignableFrom(type))
                    return true;
            return false;
        }

        /// <summary>
        /// Called when MainWindowEditingCalls.Paste() is called.
        /// </summary>
        /// <param name="dataModel">object data to paste.</param>
        /// <param name="targetViewContext"></param>
        /// <param name="objectNameManager"></param>
        /// <param name="mapping">IBaseDataModels and their clones mapped together.</param>
        /// <returns> the IBaseDataModel that Paste created.</returns>
        /// <exception cref="NotImplementedException"></exception>
        public virtual IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            // Every type ends in an exception here, so only the message differs. Subclasses that
            // support pasting must override this.
            if (!Supports(dataModel.GetType()))
                throw new ApplicationException("Unsupported type");
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Default implementation clones dataModels, inserts it into the project heirarchy in the proper location and copies over its thumbnail.
        /// </summary>
        /// <param name="dataModel">Data model for the object being duplicated</param>
        /// <param name="viewContext"></param>
        /// <returns>New data model for object duplicated.</returns>
        public virtual IBaseDataModel Duplicate(IBaseDataModel dataModel, IContext viewContext)
        {
            // Rejects unsupported types before anything is cloned or inserted, so a failed call
            // leaves the document unchanged.
            if (!Supports(dataModel.GetType()))
                throw new ApplicationException("Unsupported type");

            IChanger changer = viewContext.Get<IChanger>();
            IProjectCurrents projectCurrents = viewContext.Get<IProjectCurrents>();
            IDataProvider dataProvider = viewContext.Get<IDataProvider>();

            // A deep clone, so the copy's child data is not shared with the source.
            var clone = (IBaseDataModel)dataModel.Clone(true); //cloning the object and it's data

            // The clone is inserted before its thumbnail is copied. The base insert does nothing,
            // so only subclasses place the clone in the document.
            InsertDataModelIntoProperPlaceInDocument(changer, projectCurrents, dataProvider, clone);
            // The same context is passed as both source and target, because a duplicate stays
            // inside one project.
            CopyOverThumbnail(dataModel, clone, viewContext, viewContext);            

            return clone;
        }

        /// <summary>
        /// Hook for subclasses. The base version adds nothing to the document, so the clone
        /// returned by Duplicate is left detached.
        /// </summary>
        protected virtual void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents,
                                                                        IDataProvider dataProvider, IBaseDataModel newData)
        {
        }

        #region IDragAndDropNodeActions Implementation

        /// <summary>
        /// Checks to see if the user can drag this node.
        /// </summary>
        /// <returns></returns>
        public virtual bool CanDrag()
        {               
            return true;
        }

        public virtual bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // The base class refuses every drop. Subclasses opt in by overriding both CanDrop and
            // Drop.
            return false;
        }

        public virtual IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            throw new NotImplementedException("Drop only works for certain types");
        }

        public virtual void MakeCurrent(IBaseDataModel baseDataModel, IProjectCurrents projectCurrents)
        {
            projectCurrents.MakeCurrent(baseDataModel);
        }
        #endregion IDragAndDropNodeActions Implementation

        #region Static helpers

        /// <summary>
        /// Copies the thumbnail that belongs to the source model onto the target model. Source and
        /// target may come from different contexts, as in a drop between views.
        /// </summary>
        protected static void CopyOverThumbnail(IBaseDataModel sourceDataModel, IBaseDataModel targetDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            var sourcePackageDataStoreProvider = sourceViewContext.Get<IProjectPackageDataStoreProvider>();
            var targetPackageDataStoreProvider = targetViewContext.Get<IProjectPackageDataStoreProvider>();

            // With no package store on either side the copy is skipped silently, and no exception
            // is thrown.
            if (sourcePackageDataStoreProvider == null || targetPackageDataStoreProvider == null)
                return;

            // A source with no thumbnail leaves the target's store unchanged.
            if (sourcePackageDataStoreProvider.ProjectDataStore.ThumbnailStore.ContainsKey(sourceDataModel))
            {
                var thumbnailImage = sourcePackageDataStoreProvider.ProjectDataStore.ThumbnailStore.GetValue(sourceDataModel);
                targetPackageDataStoreProvider.ProjectDataStore.ThumbnailStore.UpdateValue(targetDataModel, thumbnailImage);
            }
        }

        /// <summary>
        /// Copies the asset file of the source model into the target document's asset store,
        /// under the target model's handle. Skipped like the thumbnail when either side has no
        /// package store, when the source store lacks the asset, or the target already holds it.
        /// </summary>
        protected static void CopyAssetAcrossDocuments(IContext sourceViewContext, IContext targetViewContext, IAssetHandleDataModel sourceDataModel, IAssetHandleDataModel targetDataModel)
        {
            var sourcePackageDataStoreProvider = sourceViewContext.Get<IProjectPackageDataStoreProvider>();
            var targetPackageDataStoreProvider = targetViewContext.Get<IProjectPackageDataStoreProvider>();

            if (sourcePackageDataStoreProvider == null || targetPackageDataStoreProvider == null || sourceDataModel.AssetHandle == null || targetDataModel.AssetHandle == null)
                return;

            var sourceAssetStore = sourcePackageDataStoreProvider.ProjectDataStore.AssetStore;
            var targetAssetStore = targetPackageDataStoreProvider.ProjectDataStore.AssetStore;
            if (sourceAssetStore.ContainsKey(sourceDataModel.AssetHandle) && !targetAssetStore.ContainsKey(targetDataModel.AssetHandle))
            {
                targetAssetStore.UpdateValue(targetDataModel.AssetHandle, sourceAssetStore.GetValue(sourceDataModel.AssetHandle));
            }
        }

        #endregion Static helpers

        #region Generic methods to find associated data layer DataModels

        public IModelInstanceDataModel GetDataLayerModelInstanceFromPartInstance(IPartInstanceDataModel partInstance, IContext targetViewContext)
        {
            // Searches every model set in the current world by the part's model Guid and returns
            // the first match. Returns null when no set holds it.
            foreach (IModelSetDataModel modelSetDataModel in targetViewContext.Get<IProjectCurrents>().CurrentWorld.ModelSets)
            {
                var modelInstanceDataModel = modelSetDataModel.FindByGuid(partInstance.Model.Guid) as IModelInstanceDataModel;
                if (modelInstanceDataModel != null)
                    return modelInstanceDataModel;
            }

            return null;
        }

        public IPartInstanceDataModel GetDataLayerPartInstance(IPartInstanceDataModel partInstance, IContext targetViewContext)
        {
            var modelInstanceDataModel = GetDataLayerModelInstanceFromPartInstance(partInstance, targetViewContext);

            if (modelInstanceDataModel == null)
                return null;

            // Throws when more than one part has the same Guid. Returns null when none matches.
            return modelInstanceDataModel.Parts.SingleOrDefault(p => p.Guid == partInstance.Guid);
        }
        #endregion Generic methods to find associated data layer DataModels
    }
}
