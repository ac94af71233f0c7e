/*
 * Keeps one list of node map updaters for transforms, parts, lights and decals. Each updater comes
 * from the context, is initialized with its data model and a transaction, and is appended to that
 * list. Lookups scan the list for the first updater of the wanted kind whose data model is the
 * same reference. Deletes and DestroyAll stop mapping, destroy within the given transaction and
 * then drop the updater. A side dictionary maps each inventory part to a mesh object name; a
 * part's entry is cleared when no part instance in the project references it any more.
 */
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Neuray;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class DocumentMapUpdater : IDocumentMapUpdater
    {
        /// <summary>
        /// Shared registry behind every Create, Find, Delete, Start, Stop and DestroyAll call;
        /// insertion order is the order StartAllUpdaters and StopAllUpdaters visit updaters.
        /// </summary>
        private List<INodeMapUpdater> allUpdaters = new List<INodeMapUpdater>();
        /// <summary>
        /// Holds one mesh name per inventory part, so several part instances of the same part can
        /// share a single mesh.
        /// </summary>
        private Dictionary <IInventoryPartDataModel, string>  _uniquePartToTriangleMeshesDict = new Dictionary<IInventoryPartDataModel, string>();
        private readonly IContext context;

        public DocumentMapUpdater(IContext context)
        {
            this.context = context;
        }

        public ICollection<INodeMapUpdater> AllUpdaters
        {
            get
            {
                // Returns the live list itself, so changes made through this collection change the
                // registry.
                return allUpdaters;
            }
        }

        public void CreateEntryInPartToTriangleMeshesDict(IInventoryPartDataModel inventoryPartDataModel, string meshObjectName)
        {
            // The indexer overwrites an existing entry for the same part instead of throwing on a
            // duplicate key.
            _uniquePartToTriangleMeshesDict[inventoryPartDataModel] = meshObjectName;
        }

        public string FindTriangleMeshForPartInstance(IInventoryPartDataModel inventoryPartDataModel)
        {
            // An unregistered part yields an empty string rather than an exception.
            if (!_uniquePartToTriangleMeshesDict.ContainsKey(inventoryPartDataModel))
            {
                return string.Empty;
            }
            return _uniquePartToTriangleMeshesDict[inventoryPartDataModel];
        }

        public ITransformMapUpdater CreateTransformMapUpdater(IPositionableDataModel positionableDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            var updater = context.Get<ITransformMapUpdater>();
            updater.Initialize(positionableDataModel, instanceContainer, transaction);
            // No check for an existing updater is made here, so creating twice for one model
            // registers two and Find returns the earlier one; callers look up first.
            allUpdaters.Add(updater);
            return updater;
        }

        public ITransformMapUpdater FindTransformMapUpdater(IPositionableDataModel posDataModel)
        {
            // Interface-typed == compares references, so only the exact data model instance passed
            // at creation matches.
            return allUpdaters.Find(
                    nm => nm is ITransformMapUpdater &&
                    (nm as ITransformMapUpdater).DataModel == posDataModel) as ITransformMapUpdater;
        }

        public void DeleteTransformMapUpdater(IPositionableDataModel posDataModel, ITransactionApi transaction)
        {
            // Deleting an unregistered model is a no-op.
            var mapper = FindTransformMapUpdater(posDataModel);
            if (mapper != null)
            {
                // Mapping is ceased before Destroy, and the updater is removed only after both, so
                // it never stays registered in a destroyed state.
                mapper.CeaseMapping();
                mapper.Destroy(transaction);
                allUpdaters.Remove(mapper);
            }
        }

        public IPartMapMultiLayerUpdater CreatePartMapUpdater(IPartInstanceDataModel partInstanceDataModel, ITransactionApi transaction)
        {
            var updater = context.Get<IPartMapMultiLayerUpdater>();
            // Part updaters take their inventory part and model from the part instance itself
            // rather than from the caller.
            updater.Initialize(partInstanceDataModel, partInstanceDataModel.InventoryPart, partInstanceDataModel.Model, transaction);
            allUpdaters.Add(updater);
            return updater;
        }

        public IPartMapMultiLayerUpdater FindPartMapUpdater(IPartInstanceDataModel partInstanceDataModel)
        {
            return allUpdaters.Find(
                    nm => nm is IPartMapMultiLayerUpdater &&
                    (nm as IPartMapMultiLayerUpdater).PartInstanceDataModel == partInstanceDataModel) as IPartMapMultiLayerUpdater;
        }

        public void DeletePartMapUpdater(IPartInstanceDataModel partInstanceDataModel, ITransactionApi transaction)
        {
            // The mesh entry is dropped only when the inventory part exists and no part instance
            // in the instance's project still references it; shared meshes survive while any
            // instance uses them.
            if (partInstanceDataModel.InventoryPart != null &&
                !partInstanceDataModel.InventoryPart.FindReferencingPartInstances(((IBaseDataModel)partInstanceDataModel).DataProvider.Project).Any())
            {
                _uniquePartToTriangleMeshesDict.Remove(partInstanceDataModel.InventoryPart);
            }
            var mapper = FindPartMapUpdater(partInstanceDataModel);
            if (mapper != null)
            {
                mapper.CeaseMapping();
                mapper.Destroy(transaction);
                allUpdaters.Remove(mapper);
            }
        }

        public ILightMapUpdater CreateLightMapUpdater(ILightDataModel lightDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            var updater = context.Get<ILightMapUpdater>();
            updater.Initialize(lightDataModel, instanceContainer, transaction);
            allUpdaters.Add(updater);
            return updater;
        }

        public ILightMapUpdater FindLightMapUpdater(ILightDataModel lightDataModel)
        {
            return allUpdaters.Find(
                    nm => nm is ILightMapUpdater &&
                    (nm as ILightMapUpdater).LightDataModel == lightDataModel) as ILightMapUpdater;
        }

        public void DeleteLightMapUpdater(ILightDataModel lightDataModel, ITransactionApi transaction)
        {
            var mapper = FindLightMapUpdater(lightDataModel);
            if (mapper != null)
            {
                mapper.CeaseMapping();
                mapper.Destroy(transaction);
                allUpdaters.Remove(mapper);
            }
        }

        public IDecalMapUpdater CreateDecalMapUpdater(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            var updater = context.Get<IDecalMapUpdater>();
            updater.Initialize(decalDataModel, instanceContainer, transaction);
            allUpdaters.Add(updater);
            return updater;
        }

        public IDecalMapUpdater FindDecalMapUpdater(IDecalDataModel decalDataModel)
        {
            return allUpdaters.Find(
                    nm => nm is IDecalMapUpdater &&
                    (nm as IDecalMapUpdater).DecalDataModel == decalDataModel) as IDecalMapUpdater;
        }

        public void DeleteDecalMapUpdater(IDecalDataModel decalDataModel, ITransactionApi transaction)
        {
            var mapper = FindDecalMapUpdater(decalDataModel);
            if (mapper != null)
            {
                mapper.CeaseMapping();
                mapper.Destroy(transaction);
                allUpdaters.Remove(mapper);
            }
        }

        public void StartAllUpdaters()
        {
            foreach (var mapper in allUpdaters)
            {
                mapper.StartMapping();
            }
        }

        public void StopAllUpdaters()
        {
            foreach (var mapper in allUpdaters)
            {
                mapper.CeaseMapping();
            }
        }

        public void DestroyAll(ITransactionApi transactionApi)
        {
            // The list is cleared once after the loop, because removing items inside the foreach
            // would invalidate the enumerator.
            _uniquePartToTriangleMeshesDict.Clear();
            foreach (var mapper in allUpdaters)
            {
                mapper.CeaseMapping();
                mapper.Destroy(transactionApi);
            }
            allUpdaters.Clear();
        }
    }
}
