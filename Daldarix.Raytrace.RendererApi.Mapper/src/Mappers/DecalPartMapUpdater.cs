/*
 * Keeps one decal's render data on one part in step with the document. Initialize finds or creates
 * the part's transform map updater, creates the decal part data in that updater's transform group,
 * and hooks the material updater's reassign event. StartMapping then subscribes to the decal, the
 * part, the part's model, and position and visibility watchers. Most changes become keyed requests
 * on the delayed batch operator, so repeated changes collapse into one later location, visibility
 * or group update against decalPartMapData. CeaseMapping unhooks all of it, and Destroy also frees
 * the render data.
 */
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using System;
using System.ComponentModel;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class DecalPartMapUpdater : ANodeMapUpdater, IDecalPartMapUpdater, IDisposable
    {
        /// <summary>
        /// Queues updates by key; a later request with the same key replaces an earlier pending
        /// one, so a burst of property changes yields a single call.
        /// </summary>
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IDocumentMapUpdater documentMapUpdater;
        private readonly IContext context;

        /// <summary>
        /// Watchers on PartDataModel itself; created in StartMapping and released in CeaseMapping.
        /// </summary>
        private PositionWatcher positionWatcher;
        private PartVisibilityWatcher visibilityWatcher;

        /// <summary>
        /// Extra watchers on DecalDataModel.Part, present only while that part is non-null and
        /// differs from PartDataModel; they feed the same handlers as the watchers above.
        /// </summary>
        private PositionWatcher rootPositionWatcher;
        private PartVisibilityWatcher rootVisibilityWatcher;

        public IDecalDataModel DecalDataModel { get; private set; }
        public IPartInstanceDataModel PartDataModel { get; private set; }

        /// <summary>
        /// Render-side data for the decal instance; set in Initialize and set back to null by
        /// Destroy, which the queued update methods check for.
        /// </summary>
        private IDecalPartMapData decalPartMapData;
        /// <summary>
        /// Updater whose transform group the decal instance is placed in.
        /// </summary>
        private ITransformMapUpdater transformMapUpdater;

        private bool _disposedValue;

        public DecalPartMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context, IDelayedBatchOperator delayedBatchOperator, IDocumentMapUpdater documentMapUpdater)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.documentMapUpdater = documentMapUpdater;
            this.delayedBatchOperator = delayedBatchOperator;
        }

        /// <summary>
        /// Must run before StartMapping and before any change handler fires, since those read
        /// DecalDataModel, PartDataModel and decalPartMapData.
        /// </summary>
        public void Initialize(
            IDecalDataModel decalDataModel, IPartInstanceDataModel partDataModel,
            IDecalMaterialMapUpdater decalMaterialMapUpdater, ITransactionApi transaction)
        {
            DecalDataModel = decalDataModel;
            PartDataModel = partDataModel;

            // Reuses the part's existing transform updater when the document has one; a newly
            // created one is started here so its group name is available before the decal joins
            // it.
            transformMapUpdater = documentMapUpdater.FindTransformMapUpdater(PartDataModel);
            if (transformMapUpdater == null)
            {
                transformMapUpdater = documentMapUpdater.CreateTransformMapUpdater(PartDataModel, null, transaction);
                transformMapUpdater?.StartMapping();
            }

            decalPartMapData = context.Get<IDecalPartMapData>();
            decalPartMapData.CreateData(DecalDataModel, PartDataModel, decalMaterialMapUpdater.DecalMaterialMapData, transformMapUpdater.TransformGroupName, transaction);

            // Material changes that need a reassignment rebuild the whole decal instance at once
            // rather than going through the batch queue.
            decalMaterialMapUpdater.ReassignMaterialRequiredEvent += decalMaterialMapUpdater_ReassignMaterialRequiredEvent;
        }

        private void decalMaterialMapUpdater_ReassignMaterialRequiredEvent(object sender, EventArgs e)
        {
            decalPartMapData?.RebuildInstance();
        }

        private void DecalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //If setting locations
            if (e.PropertyName == "LocalSpaceProjection" ||
                e.PropertyName == "MaximumProjectionDepth" ||
                e.PropertyName == "SortIndex")
            {
                // The key is decal name, instance name and update kind, so LocalSpaceProjection
                // followed by SortIndex before the queue runs leaves one pending
                // DoLocationChanged.
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Location Update",
                    DoLocationChanged);
            }
            else if (e.PropertyName == "Active" ||
                     e.PropertyName == "Enabled")
            {
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update",
                    DoVisibilityChanged);
            }
            else if (e.PropertyName == "Part")
            {
                // Old root watchers are dropped first so a previous part stops raising updates;
                // both root fields are always set and cleared together, so checking one covers
                // both.
                if (rootPositionWatcher != null)
                {
                    rootPositionWatcher.PositionChanged -= positionWatcher_PositionChanged;
                    rootPositionWatcher.Dispose();
                    rootPositionWatcher = null;
                    rootVisibilityWatcher.VisibilityResolvedChanged -= visibilityWatcher_VisibilityChanged;
                    rootVisibilityWatcher.Dispose();
                    rootVisibilityWatcher = null;
                }

                // No root watchers when the decal's part is the mapped part itself, since
                // positionWatcher and visibilityWatcher already cover it.
                if (PartDataModel != DecalDataModel.Part && DecalDataModel.Part != null)
                {
                    rootPositionWatcher = new PositionWatcher(DecalDataModel.Part);
                    rootPositionWatcher.PositionChanged += positionWatcher_PositionChanged;
                    rootVisibilityWatcher = new PartVisibilityWatcher(DecalDataModel.Part);
                    rootVisibilityWatcher.VisibilityResolvedChanged += visibilityWatcher_VisibilityChanged;
                }

                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " transform update",
                    DoRootPartChanged);
            }
            else if (e.PropertyName == "TextureOperations" || e.PropertyName == "DecalCoordinateMapping" || e.PropertyName == "ProjectionMappingHeight")
            {
                // Texture and coordinate mapping changes update the UV projection immediately,
                // outside the batch queue.
                decalPartMapData.UpdateUVProjection();
            }
        }

        /// <summary>
        /// Runs from the queue after a Part change; the null check covers a Destroy that ran
        /// between queuing and execution.
        /// </summary>
        private void DoRootPartChanged()
        {
            if (decalPartMapData == null)
                return;

            using (var trans = PushTransaction())
            {
                // Looks the updater up again for PartDataModel, creating and starting one when
                // none exists, then moves the instance into its group within the pushed
                // transaction.
                transformMapUpdater = documentMapUpdater.FindTransformMapUpdater(PartDataModel);
                if (transformMapUpdater == null)
                {
                    transformMapUpdater = documentMapUpdater.CreateTransformMapUpdater(PartDataModel, null, trans);
                    transformMapUpdater?.StartMapping();
                }

                decalPartMapData.JoinGroup(transformMapUpdater.TransformGroupName, trans);
            }
        }

        /// <summary>
        /// Model whose PropertyChanged is hooked; kept so the handler can be removed from that same
        /// instance once the part's Model changes.
        /// </summary>
        private IModelInstanceDataModel hookedModel;

        private void PartDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowInEnvironmentPassesOnly")
            {
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update",
                    DoVisibilityChanged);
            }
            else if (e.PropertyName == "Model")
            {
                // Moves the subscription from the old model to the new one, then refreshes
                // visibility, since the model's Active, Enabled and ShowInEnvironmentPassesOnly
                // feed into it.
                if(hookedModel != null)
                    hookedModel.PropertyChanged -= Model_PropertyChanged;

                hookedModel = PartDataModel.Model;

                if (hookedModel != null)
                    hookedModel.PropertyChanged += Model_PropertyChanged;

                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update",
                    DoVisibilityChanged);
            }
            else if (e.PropertyName == "MeshSettings")
            {
                // Mesh settings changes move the decal, so they share the location key with
                // projection changes.
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Location Update",
                    DoLocationChanged);
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Active" || e.PropertyName == "ShowInEnvironmentPassesOnly" || e.PropertyName == "Enabled")
            {
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update",
                    DoVisibilityChanged);
            }
        }

        /// <summary>
        /// Raised by both the part and the root visibility watchers; they share one key, so a
        /// change seen on both parts yields one update.
        /// </summary>
        private void visibilityWatcher_VisibilityChanged(object sender, EventArgs e)
        {
            delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update",
                DoVisibilityChanged);
        }

        private void positionWatcher_PositionChanged(object sender, EventArgs e)
        {
            delayedBatchOperator.Invoke(
                DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Location Update",
                DoLocationChanged);
        }

        /// <summary>
        /// Null-conditional because a queued call can run after Destroy has cleared
        /// decalPartMapData.
        /// </summary>
        public void DoLocationChanged()
        {
            decalPartMapData?.UpdateDecalLocation();
        }

        private void DoVisibilityChanged()
        {
            decalPartMapData?.UpdateVisibility();
        }

        /// <summary>
        /// The IsMapping guard stops a second call from adding duplicate subscriptions;
        /// CeaseMapping undoes each step.
        /// </summary>
        public override void StartMapping()
        {
            if (IsMapping)
                return;

            IsMapping = true;
            DecalDataModel.PropertyChanged += DecalDataModel_PropertyChanged;
            PartDataModel.PropertyChanged += PartDataModel_PropertyChanged;

            hookedModel = PartDataModel.Model;
            if (hookedModel != null)
                hookedModel.PropertyChanged += Model_PropertyChanged;

            positionWatcher = new PositionWatcher(PartDataModel);
            positionWatcher.PositionChanged += positionWatcher_PositionChanged;

            visibilityWatcher = new PartVisibilityWatcher(PartDataModel);
            visibilityWatcher.VisibilityResolvedChanged += visibilityWatcher_VisibilityChanged;


            // Same rule as the Part change handler: root watchers only for a different, non-null
            // decal part.
            if (PartDataModel != DecalDataModel.Part && DecalDataModel.Part != null)
            {
                rootPositionWatcher = new PositionWatcher(DecalDataModel.Part);
                rootPositionWatcher.PositionChanged += positionWatcher_PositionChanged;

                rootVisibilityWatcher = new PartVisibilityWatcher(DecalDataModel.Part);
                rootVisibilityWatcher.VisibilityResolvedChanged += visibilityWatcher_VisibilityChanged;
            }

        }

        /// <summary>
        /// Reverse of StartMapping; returns early when not mapping, so Destroy can call it in
        /// either state.
        /// </summary>
        public override void CeaseMapping()
        {
            if (!IsMapping)
                return;

            IsMapping = false;
            DecalDataModel.PropertyChanged -= DecalDataModel_PropertyChanged;
            PartDataModel.PropertyChanged -= PartDataModel_PropertyChanged;

            if (hookedModel != null)
                hookedModel.PropertyChanged -= Model_PropertyChanged;

            positionWatcher.PositionChanged -= positionWatcher_PositionChanged;
            positionWatcher.Dispose();
            positionWatcher = null;

            visibilityWatcher.VisibilityResolvedChanged -= visibilityWatcher_VisibilityChanged;
            visibilityWatcher.Dispose();
            visibilityWatcher = null;

            if (rootPositionWatcher != null)
            {
                rootPositionWatcher.PositionChanged -= positionWatcher_PositionChanged;
                rootPositionWatcher.Dispose();
                rootPositionWatcher = null;

                rootVisibilityWatcher.VisibilityResolvedChanged -= visibilityWatcher_VisibilityChanged;
                rootVisibilityWatcher.Dispose();
                rootVisibilityWatcher = null;
            }
        }

        /// <summary>
        /// Stops listening before freeing the render data; afterwards decalPartMapData is null, so
        /// later queued updates do nothing.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            CeaseMapping();
            decalPartMapData.Destroy(trans);
            decalPartMapData = null;
        }

        /// <summary>
        /// _disposedValue makes repeat calls do nothing; only the watchers are disposed here, and
        /// their fields keep their values.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue)
                return;

            if (disposing)
            {
                positionWatcher?.Dispose();
                rootPositionWatcher?.Dispose();
                rootVisibilityWatcher?.Dispose();
                visibilityWatcher?.Dispose();
            }

            _disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
