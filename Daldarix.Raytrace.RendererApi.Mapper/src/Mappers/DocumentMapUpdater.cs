/*
 * Keeps one registry of per-entity render updaters (transforms, part instances, lights and decals)
 * and a table of mesh object names per inventory part. Each Create method gets an updater from the
 * context, initializes it with its data model, appends it to the shared list and returns it
 * without starting it. Find methods scan that list for the first updater of the wanted kind whose
 * data model is the same reference, returning null when none matches. Delete methods and
 * DestroyAll cease mapping before destroying in the given transaction, then drop the updater from
 * the registry.
 */
namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    using System.Collections.Generic;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
    using Daldarix.ObjectPanarchy.Panarchy;
    using System.Linq;

    public class DocumentMapUpdater: IDocumentMapUpdater
    {
        #region Data

        /// <summary>
        /// Source of every updater instance; the updaters themselves are resolved from it on each
        /// Create call.
        /// </summary>
        private readonly IContext context;

        /// <summary>
        /// Holds updaters of all four kinds together, so every Find filters by interface type
        /// before comparing data models.
        /// </summary>
        private readonly List<INodeMapUpdater> allUpdaters = new List<INodeMapUpdater>();
        /// <summary>
        /// One mesh object name per inventory part; several part instances sharing an inventory
        /// part resolve to the same entry.
        /// </summary>
        private Dictionary<IInventoryPartDataModel, string> _uniquePartToTriangleMeshesDict = new Dictionary<IInventoryPartDataModel, string>();

        #endregion

        public DocumentMapUpdater(IContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Returns the live list itself, so additions or removals made through this property change
        /// the registry directly.
        /// </summary>
        public ICollection<INodeMapUpdater> AllUpdaters
        {
            get { return allUpdaters; }
        }

        public void CreateEntryInPartToTriangleMeshesDict(IInventoryPartDataModel inventoryPartDataModel, string meshObjectName)
        {
            // Indexer assignment replaces an existing name for the same part instead of throwing
            // as Add would.
            _uniquePartToTriangleMeshesDict[inventoryPartDataModel] = meshObjectName;
        }

        public string FindTriangleMeshForPartInstance(IInventoryPartDataModel inventoryPartDataModel)
        {
            // An unknown part yields an empty string rather than a KeyNotFoundException.
            if (!_uniquePartToTriangleMeshesDict.ContainsKey(inventoryPartDataModel))
                return string.Empty;
            return _uniquePartToTriangleMeshesDict[inventoryPartDataModel];
        }

        public ITransformMapUpdater CreateTransformMapUpdater(IPositionableDataModel positionableDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            var updater = context.Get<ITransformMapUpdater>();

            // Initialize runs before registration, so if it throws, the updater never enters the
            // list.
            updater.Initialize(positionableDataModel, instanceContainer, transaction);
            allUpdaters.Add(updater);

            return updater;
        }

        public ITransformMapUpdater FindTransformMapUpdater(IPositionableDataModel posDataModel)
        {
            // List.Find returns the first match or null; the cast on the next line then yields
            // null too. The comparison is by reference, since interface-typed operands use
            // reference equality.
            var updater = allUpdaters.Find(nm => nm is ITransformMapUpdater && (nm as ITransformMapUpdater).DataModel == posDataModel);

            return updater as ITransformMapUpdater;
        }

        public void DeleteTransformMapUpdater(IPositionableDataModel posDataModel, ITransactionApi transaction)
        {
            var updater = FindTransformMapUpdater(posDataModel);

            if (updater != null)
            {
                // Mapping stops before destruction, and removal comes last, so the updater stays
                // findable until it is torn down.
                updater.CeaseMapping();
                updater.Destroy(transaction);

                allUpdaters.Remove(updater);
            }
        }

        public IPartMapMultiLayerUpdater CreatePartMapUpdater(IPartInstanceDataModel partInstanceDataModel, ITransactionApi transaction, ICameraDataModel camera)
        {
            var updater = context.Get<IPartMapMultiLayerUpdater>();

            updater.Initialize(partInstanceDataModel, partInstanceDataModel.InventoryPart, partInstanceDataModel.Model, transaction, camera);
            allUpdaters.Add(updater);

            return updater;
        }

        public IPartMapMultiLayerUpdater FindPartMapUpdater(IPartInstanceDataModel partInstanceDataModel)
        {
            var updater = allUpdaters.Find(nm => nm is IPartMapMultiLayerUpdater && (nm as IPartMapMultiLayerUpdater).PartInstanceDataModel == partInstanceDataModel);

            return updater as IPartMapMultiLayerUpdater;
        }

        public void DeletePartMapUpdater(IPartInstanceDataModel partInstanceDataModel, ITransactionApi transaction, ICameraDataModel camera = null)
        {
            if (partInstanceDataModel.InventoryPart != null)
            {
                // The mesh entry is dropped when a camera is passed, or when the project has no
                // part instances left that reference this inventory part. Dictionary.Remove on a
                // missing key simply returns false.
                if (camera != null || !partInstanceDataModel.InventoryPart.FindReferencingPartInstances(partInstanceDataModel.DataProvider.Project).Any())
                {
                    _uniquePartToTriangleMeshesDict.Remove(partInstanceDataModel.InventoryPart);
                }
            }

            var updater = FindPartMapUpdater(partInstanceDataModel);

            if (updater != null)
            {
                updater.CeaseMapping();
                updater.Destroy(transaction);

                allUpdaters.Remove(updater);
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
            var updater = allUpdaters.Find(nm => nm is ILightMapUpdater && (nm as ILightMapUpdater).LightDataModel == lightDataModel);

            return updater as ILightMapUpdater;
        }

        public void DeleteLightMapUpdater(ILightDataModel lightDataModel, ITransactionApi transaction)
        {
            var updater = FindLightMapUpdater(lightDataModel);

            if (updater != null)
            {
                updater.CeaseMapping();
                updater.Destroy(transaction);

                allUpdaters.Remove(updater);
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
            var updater = allUpdaters.Find(nm => nm is IDecalMapUpdater && (nm as IDecalMapUpdater).DecalDataModel == decalDataModel);

            return updater as IDecalMapUpdater;
        }

        public void DeleteDecalMapUpdater(IDecalDataModel decalDataModel, ITransactionApi transaction)
        {
            var updater = FindDecalMapUpdater(decalDataModel);

            if (updater != null)
            {
                updater.CeaseMapping();
                updater.Destroy(transaction);

                allUpdaters.Remove(updater);
            }
        }

        public void StartAllUpdaters()
        {
            // Starts every registered updater, including any that are already running.
            foreach (var updater in allUpdaters)
                updater.StartMapping();
        }

        public void StopAllUpdaters()
        {
            // Only stops mapping; the updaters stay registered and can be restarted with
            // StartAllUpdaters.
            foreach (var updater in allUpdaters)
                updater.CeaseMapping();
        }

        public void DestroyAll(ITransactionApi transactionApi)
        {
            _uniquePartToTriangleMeshesDict.Clear();
            // The list is cleared once after the loop, because removing items inside a foreach
            // over it would throw InvalidOperationException.
            foreach (var updater in allUpdaters)
            {
                updater.CeaseMapping();
                updater.Destroy(transactionApi);
            }

            allUpdaters.Clear();
        }

    }
}
