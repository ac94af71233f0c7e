/*
 * Mirrors a positionable model's placement into the renderer by owning one TransformMapData and
 * keeping its instance inside the right parent. Initialize builds the data in the given
 * transaction and places the instance either in the transform group of the parent model's updater,
 * which is created and started on demand, or in the instance container when there is no parent.
 * After StartMapping, each position change schedules a batched update that rewrites the transform
 * and resolves the parent again in a newly pushed transaction. CeaseMapping stops listening, and
 * Destroy tears down the renderer objects.
 */
using System;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class TransformMapUpdater : ANodeMapUpdater, ITransformMapUpdater
    {
        IContext context = null;
        TransformMapData mapData;
        PositionWatcher positionWatcher;
        IDelayedBatchOperator delayedBatchOperator = null;
        private INeuraySceneContents sceneContents;
        private IDocumentMapUpdater documentMapUpdater;
        private ITransformMapUpdater parentTransformMapUpdater;
        public IPositionableDataModel DataModel { get; private set; }
        public IBaseDataModel InstanceContainer { get; private set; }

        public TransformMapUpdater(
            ITransactor transactor,
            IUniqueNamer uniqueNamer,
            IContext context,
            IDelayedBatchOperator delayedBatchOperator,
            IDocumentMapUpdater documentMapUpdater,
            INeuraySceneContents sceneContents)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.sceneContents = sceneContents;
            this.documentMapUpdater = documentMapUpdater;
            this.delayedBatchOperator = delayedBatchOperator;
        }

        /// <summary>
        /// Reads the group of mapData, so it throws if Initialize has not run with a non-null
        /// model, and after Destroy.
        /// </summary>
        public string TransformGroupName
        {
            get { return mapData.GroupName; }
        }

        public void Initialize(IPositionableDataModel posDataModel, IBaseDataModel instanceContainer, ITransactionApi trans)
        {
            DataModel = posDataModel;
            InstanceContainer = instanceContainer;
            // With no model the updater stays empty: mapData remains null, and the later handlers
            // skip their work.
            if (DataModel == null)
                return;

            // The data object comes from the context rather than being constructed here, so its
            // collaborators are supplied there.
            mapData = context.Get<TransformMapData>();

            mapData.CreateData(DataModel, trans);

            parentTransformMapUpdater = FindParentTransformUpdater(trans);
            if (parentTransformMapUpdater != null)
                mapData.JoinGroup(parentTransformMapUpdater.TransformGroupName, trans);
            else
                mapData.JoinInstanceContainer(instanceContainer, trans);
        }

        private ITransformMapUpdater FindParentTransformUpdater(ITransactionApi trans)
        {
            // A part instance without a Parent falls back to its Model, so parts nest under their
            // model's transform.
            var parent = DataModel.Parent;
            if (parent == null && DataModel is IPartInstanceDataModel)
            {
                parent = (DataModel as IPartInstanceDataModel).Model;
            }

            if (parent == null)
            {
                return null;
            }

            var transformMapUpdater = documentMapUpdater.FindTransformMapUpdater(parent);
            if (transformMapUpdater == null)
            {
                // A missing parent updater is created with this updater's container and started
                // immediately; a null result leaves this instance in the container.
                transformMapUpdater = documentMapUpdater.CreateTransformMapUpdater(parent, InstanceContainer, trans);
                if (transformMapUpdater != null)
                    transformMapUpdater.StartMapping();
            }

            return transformMapUpdater;
        }

        public override void StartMapping()
        {
            if (positionWatcher != null || DataModel == null)
                return;

            // The cast throws InvalidCastException for a model that is positionable but not world
            // positionable.
            positionWatcher = new PositionWatcher((IWorldPositionableDataModel)DataModel);
            positionWatcher.PositionChanged += positionWatcher_PositionChanged;
        }

        void positionWatcher_PositionChanged(object sender, EventArgs e)
        {
            if (mapData != null)
            {
                // The key is built from the model's string form, so every change of this model is
                // handed to the batch operator under the same key.
                delayedBatchOperator.Invoke(DataModel + "_updatetransformlocation", DoUpdateLocation);
            }
        }

        private void DoUpdateLocation()
        {
            if (mapData != null)
            {
                using (var trans = PushTransaction())
                {
                    mapData.UpdateLocation(trans);

                    // The parent is looked up again because the model's Parent may have changed
                    // since the last update; the join methods skip the move when nothing changed.
                    parentTransformMapUpdater = FindParentTransformUpdater(trans);
                    if (parentTransformMapUpdater != null)
                        mapData.JoinGroup(parentTransformMapUpdater.TransformGroupName, trans);
                    else
                        mapData.JoinInstanceContainer(InstanceContainer, trans);
                }
            }
        }

        public override void CeaseMapping()
        {
            if (positionWatcher != null)
            {
                positionWatcher.PositionChanged -= positionWatcher_PositionChanged;
                positionWatcher.Dispose();
                positionWatcher = null;
            }
        }

        public override void Destroy(ITransactionApi trans)
        {
            if (mapData != null)
                mapData.Destroy(trans);
            mapData = null;
        }
    }
}
