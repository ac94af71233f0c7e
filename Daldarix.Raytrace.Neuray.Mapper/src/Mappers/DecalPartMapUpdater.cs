/*
 * Keeps the renderer data for one decal projected onto one part in step with the data models.
 * Initialize finds or creates the part's transform updater and has the context-supplied decal part
 * map data build the instance in that transform group. StartMapping then hooks property changes on
 * the decal, the part and the part's model, plus position and visibility watchers on the part and,
 * when the decal's own Part is a different part, on that part too. Each handler only queues a
 * location, visibility or transform update on the delayed batch operator under a key built from
 * the decal name and instance name. CeaseMapping unhooks all of this, and Destroy also tears down
 * the map data.
 */
#region

using System;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.DataModel.TransformHierarchy;

#endregion

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class DecalPartMapUpdater : ANodeMapUpdater, IDecalPartMapUpdater
    {
        private readonly IContext context;
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IDocumentMapUpdater documentMapUpdater;
        /// <summary>
        /// Watch PartDataModel while mapping; both are null before StartMapping and after
        /// CeaseMapping.
        /// </summary>
        private PositionWatcher positionWatcher;
        private PartVisibilityWatcher visibilityWatcher;
        /// <summary>
        /// Watch DecalDataModel.Part, and only when it is non-null and differs from PartDataModel;
        /// both are created and disposed as a pair, so they are null together.
        /// </summary>
        private PositionWatcher rootPositionWatcher;
        private PartVisibilityWatcher rootVisibilityWatcher;
        private IDecalPartMapData decalPartMapData;
        private ITransformMapUpdater transformMapUpdater;
        /// <summary>
        /// The model whose PropertyChanged is currently subscribed, kept so the handler can be
        /// removed from that same instance after the part's Model is replaced.
        /// </summary>
        private IModelInstanceDataModel hookedModel;

        public DecalPartMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context, IDelayedBatchOperator delayedBatchOperator, IDocumentMapUpdater documentMapUpdater) : base(
            transactor, uniqueNamer)
        {
            this.context = context;
            this.documentMapUpdater = documentMapUpdater;
            this.delayedBatchOperator = delayedBatchOperator;
        }

        public IDecalDataModel DecalDataModel { get; private set; }

        public IPartInstanceDataModel PartDataModel { get; private set; }

        public void Initialize(IDecalDataModel decalDataModel, IPartInstanceDataModel partDataModel,
            IDecalMaterialMapUpdater decalMaterialMapUpdater, ITransactionApi transaction)
        {
            DecalDataModel = decalDataModel;
            PartDataModel = partDataModel;

            // An existing transform updater for the part is reused; only when none is found is one
            // created and started.
            transformMapUpdater = documentMapUpdater.FindTransformMapUpdater(PartDataModel);

            if (transformMapUpdater == null)
            {
                transformMapUpdater = documentMapUpdater.CreateTransformMapUpdater(PartDataModel, null, transaction);
                if (transformMapUpdater != null)
                {
                    transformMapUpdater.StartMapping();
                }
            }

            decalPartMapData = context.Get<IDecalPartMapData>();
            // The instance is built against the decal material data and placed in the transform
            // group of the part.
            decalPartMapData.CreateData(DecalDataModel, PartDataModel, decalMaterialMapUpdater.DecalMaterialMapData, transformMapUpdater.TransformGroupName, transaction );
            // Subscribed here rather than in StartMapping, so a material reassignment request
            // rebuilds the instance whether or not mapping is active.
            decalMaterialMapUpdater.ReassignMaterialRequiredEvent += decalMaterialMapUpdater_ReassignMaterialRequiredEvent;
        }

        private void decalMaterialMapUpdater_ReassignMaterialRequiredEvent(object sender, EventArgs e)
        {
            // After Destroy the map data is null, so a late event does nothing.
            if (decalPartMapData != null)
            {
                decalPartMapData.RebuildInstance();
            }
        }

        private void DecalDataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Each kind of update uses its own key per decal and instance; for decal "D1" and
            // instance "i" this is "D1_i Location Update", so later requests with that key replace
            // the pending one.
            if (e.PropertyName == "LocalSpaceProjection" || e.PropertyName == "MaximumProjectionDepth" || e.PropertyName == "SortIndex")
            {
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Location Update", DoLocationChanged);
            }
            else if (e.PropertyName == "Active" || e.PropertyName == "Enabled")
            {
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update", DoVisibilityChanged);
            }
            else if (e.PropertyName == "Part")
            {
                // The old root watchers are dropped first; rootVisibilityWatcher is only checked
                // through rootPositionWatcher because they always exist together.
                if (rootPositionWatcher != null)
                {
                    rootPositionWatcher.PositionChanged -= positionWatcher_PositionChanged;
                    rootPositionWatcher.Dispose();
                    rootPositionWatcher = null;
                    rootVisibilityWatcher.VisibilityResolvedChanged -= visibilityWatcher_VisibilityChanged;
                    rootVisibilityWatcher.Dispose();
                    rootVisibilityWatcher = null;
                }

                // A second set of watchers is needed only when the decal's Part is another part,
                // because changes to PartDataModel are already covered by the main watchers.
                if (PartDataModel != DecalDataModel.Part && DecalDataModel.Part != null)
                {
                    rootPositionWatcher = new PositionWatcher(DecalDataModel.Part);
                    rootPositionWatcher.PositionChanged += positionWatcher_PositionChanged;
                    rootVisibilityWatcher = new PartVisibilityWatcher(DecalDataModel.Part);
                    rootVisibilityWatcher.VisibilityResolvedChanged += visibilityWatcher_VisibilityChanged;
                }

                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " transform update", DoRootPartChanged);
            }
        }

        /// <summary>
        /// Re-resolves the transform updater for PartDataModel, creating and starting one if none
        /// exists, and moves the instance into its transform group inside a pushed transaction.
        /// </summary>
        private void DoRootPartChanged()
        {
            // A queued call can run after Destroy, so it returns when the map data is gone.
            if (decalPartMapData == null)
            {
                return;
            }

            using (var neuray = PushTransaction())
            {
                transformMapUpdater = documentMapUpdater.FindTransformMapUpdater(PartDataModel);
                if (transformMapUpdater == null)
                {
                    transformMapUpdater = documentMapUpdater.CreateTransformMapUpdater(PartDataModel, null, neuray);
                    if (transformMapUpdater != null)
                    {
                        transformMapUpdater.StartMapping();
                    }
                }

                decalPartMapData.JoinGroup(transformMapUpdater.TransformGroupName, neuray);
            }
        }

        private void PartDataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowInEnvironmentPassesOnly")
            {
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update", DoVisibilityChanged);
            }
            else if (e.PropertyName == "Model")
            {
                // The old model is unhooked before the new one is hooked, so events from the
                // replaced model stop and the handler is never subscribed twice.
                if (hookedModel != null)
                {
                    hookedModel.PropertyChanged -= Model_PropertyChanged;
                }
                hookedModel = PartDataModel.Model;
                if (hookedModel != null)
                {
                    hookedModel.PropertyChanged += Model_PropertyChanged;
                }

                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update", DoVisibilityChanged);
            }
            else if (e.PropertyName == "MeshSettings")
            {
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Location Update", DoLocationChanged);
            }
        }

        /// <summary>
        /// The model's own Active, Enabled and ShowInEnvironmentPassesOnly also affect whether the
        /// decal is shown.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Active" || e.PropertyName == "ShowInEnvironmentPassesOnly" || e.PropertyName == "Enabled")
            {
                delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update", DoVisibilityChanged);
            }
        }

        /// <summary>
        /// Shared by the main and root visibility watchers.
        /// </summary>
        private void visibilityWatcher_VisibilityChanged(object sender, EventArgs e)
        {
            delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Visibility Update", DoVisibilityChanged);
        }

        /// <summary>
        /// Shared by the main and root position watchers.
        /// </summary>
        private void positionWatcher_PositionChanged(object sender, EventArgs e)
        {
            delayedBatchOperator.Invoke(DecalDataModel.Name + "_" + decalPartMapData.InstanceName + " Location Update", DoLocationChanged);
        }

        /// <summary>
        /// The null-conditional call skips the update when it runs after Destroy.
        /// </summary>
        public void DoLocationChanged()
        {
            decalPartMapData?.UpdateDecalLocation();
        }

        private void DoVisibilityChanged()
        {
            decalPartMapData?.UpdateVisibility();
        }

        public override void StartMapping()
        {
            // The guard makes a repeated call harmless; without it every handler would be
            // subscribed twice and each change would queue its update twice.
            if (IsMapping)
            {
                return;
            }

            IsMapping = true;

            DecalDataModel.PropertyChanged += DecalDataModel_PropertyChanged;
            PartDataModel.PropertyChanged += PartDataModel_PropertyChanged;
            // Remembered so that a later Model change or CeaseMapping unhooks this exact instance.
            hookedModel = PartDataModel.Model;
            if (hookedModel != null)
            {
                hookedModel.PropertyChanged += Model_PropertyChanged;
            }

            positionWatcher = new PositionWatcher(PartDataModel);
            positionWatcher.PositionChanged += positionWatcher_PositionChanged;
            visibilityWatcher = new PartVisibilityWatcher(PartDataModel);
            visibilityWatcher.VisibilityResolvedChanged += visibilityWatcher_VisibilityChanged;

            // Same rule as the Part change handler: root watchers exist only for a separate,
            // non-null decal part.
            if (PartDataModel != DecalDataModel.Part && DecalDataModel.Part != null)
            {
                rootPositionWatcher = new PositionWatcher(DecalDataModel.Part);
                rootPositionWatcher.PositionChanged += positionWatcher_PositionChanged;
                rootVisibilityWatcher = new PartVisibilityWatcher(DecalDataModel.Part);
                rootVisibilityWatcher.VisibilityResolvedChanged += visibilityWatcher_VisibilityChanged;
            }
        }

        public override void CeaseMapping()
        {
            // The guard stops a second call, which would otherwise dereference watchers that were
            // already set to null.
            if (!IsMapping)
            {
                return;
            }

            IsMapping = false;

            DecalDataModel.PropertyChanged -= DecalDataModel_PropertyChanged;
            PartDataModel.PropertyChanged -= PartDataModel_PropertyChanged;
            if (hookedModel != null)
            {
                hookedModel.PropertyChanged -= Model_PropertyChanged;
            }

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

        public override void Destroy(ITransactionApi trans)
        {
            // Mapping stops first so no handler queues new work against data being destroyed;
            // calls already queued see the null field and do nothing.
            CeaseMapping();
            decalPartMapData.Destroy(trans);
            decalPartMapData = null;
        }
    }
}
