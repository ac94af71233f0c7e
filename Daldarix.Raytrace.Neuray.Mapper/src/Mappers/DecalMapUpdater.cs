/*
 * Keeps a decal's render-side data in step with its data model while the decal is being mapped.
 * Initialize gets a material updater and a map-data object from the context and creates the render
 * data inside the caller's transaction. StartMapping then subscribes to the model's property and
 * collection changes, to the material updater's reassign event and to position watchers, and each
 * handler calls the matching map-data update, mostly inside its own pushed transaction.
 * CeaseMapping removes every subscription, and Destroy stops mapping before it tears down the map
 * data and the material updater. Initialize has to run before StartMapping, because StartMapping
 * uses the model and the material updater that Initialize sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;


namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class DecalMapUpdater : ANodeMapUpdater, IDecalMapUpdater
    {
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IContext context;
        /// <summary>
        /// Set by Initialize and null until then, so StartMapping, the handlers and Destroy all
        /// depend on Initialize having run.
        /// </summary>
        private IDecalMaterialMapUpdater decalMaterialMapUpdater;
        private IDecalMapData decalMapData;

        /// <summary>
        /// Holds one entry, with its own position watcher, for each part that the map data last
        /// reported as attached; UpdateMappedParts compares this list with that report.
        /// </summary>
        private List<DecalMappedPartEntry> mappedParts = new List<DecalMappedPartEntry>();

        /// <summary>
        /// Watches only the decal's primary Part, separately from the watchers in mappedParts; it
        /// is replaced each time Part changes.
        /// </summary>
        private PositionWatcher positionWatcher;

        public DecalMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context, IDelayedBatchOperator delayedBatchOperator)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.delayedBatchOperator = delayedBatchOperator;
        }

        public IBaseDataModel InstanceContainer { get; private set; }

        public IDecalDataModel DecalDataModel { get; private set; }

        /// <summary>
        /// Properties not tested below are ignored, so a newly added model property needs its own
        /// branch here to reach the renderer.
        /// </summary>
        private void DecalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //// Decal-specific property updates
            if (e.PropertyName == nameof(DecalDataModel.Part))
            {
                // The old watcher is unhooked before it is replaced so that moves of the previous
                // part no longer relocate the decal.
                if (this.positionWatcher != null)
                {
                    this.positionWatcher.PositionChanged -= this.Part_PositionUpdated;
                }
                this.positionWatcher = null;

                if (this.DecalDataModel.Part != null)
                {
                    this.positionWatcher = new PositionWatcher(this.DecalDataModel.Part);
                    this.positionWatcher.PositionChanged += this.Part_PositionUpdated;
                }

                // The location is updated first; UpdateMappedParts then runs outside this
                // transaction, because a new part can change which parts are attached.
                using (ITransactionApi t = this.PushTransaction())
                {
                    this.decalMapData.UpdateDecalLocation(t);
                }
                this.UpdateMappedParts();
            }
            else if (e.PropertyName == nameof(DecalDataModel.LocalSpaceProjection))
            {
                using (ITransactionApi t = this.PushTransaction())
                {
                    this.decalMapData.UpdateDecalLocation(t);
                }
            }
            else if (e.PropertyName == nameof(DecalDataModel.MaximumProjectionDepth) ||
                e.PropertyName == nameof(DecalDataModel.SortIndex) ||
                e.PropertyName == nameof(DecalDataModel.Winding) ||
                e.PropertyName == nameof(DecalDataModel.DecalFacingType))
            {
                // Depth, sort order, winding and facing changes go through UpdateDecal rather than
                // a relocation.
                using (ITransactionApi t = this.PushTransaction())
                {
                    this.decalMapData.UpdateDecal(t);
                }
            }
            else if (e.PropertyName == nameof(DecalDataModel.TextureOperations))
            {
                using (ITransactionApi t = this.PushTransaction())
                {
                    this.decalMapData.UpdateUVProjection(t);
                }
            }
            else if (e.PropertyName == nameof(DecalDataModel.OtherPartVariants) ||
                e.PropertyName == nameof(DecalDataModel.EnableMultiplePartProjection) ||
                e.PropertyName == nameof(DecalDataModel.DetachedDecal))
            {
                // These properties change only which parts the decal covers, so the attachments
                // are reconciled and nothing is relocated.
                this.UpdateMappedParts();
            }
            else if (e.PropertyName == nameof(DecalDataModel.DecalCoordinateMapping) ||
                     e.PropertyName == nameof(DecalDataModel.ProjectionMappingHeight))
            {
                using (ITransactionApi t = this.PushTransaction())
                {
                    this.decalMapData.UpdateUVProjection(t);
                }
            }
            else if (e.PropertyName == nameof(DecalDataModel.Active))
            {
                this.UpdateDecalVisibility();
            }
        }

        /// <summary>
        /// Handles items added to or removed from the variants collection; replacing the whole
        /// property goes through DecalDataModel_PropertyChanged instead.
        /// </summary>
        private void OtherPartVariants_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateMappedParts();
        }

        private void UpdateDecalVisibility()
        {
            this.decalMapData.UpdateDecalVisibility();
        }

        /// <summary>
        /// Reconciles mappedParts with the map data's attached parts. Example: if mapped holds {A,
        /// B} and attached is {B, C}, A is unhooked and disposed, C gets a new watcher, and B keeps
        /// its existing one.
        /// </summary>
        private void UpdateMappedParts()
        {
            this.decalMapData.UpdateAttachments();

            List<IPartInstanceDataModel> attached = this.decalMapData.AllParts.ToList();
            List<DecalMappedPartEntry> removedParts = mappedParts.Where(a => !attached.Contains(a.PartInstance)).ToList();
            // addedParts is worked out before anything is added, so each part is checked only
            // against the entries that existed before this call.
            List<IPartInstanceDataModel> addedParts = attached.Where(p => !this.mappedParts.Any(a => a.PartInstance == p)).ToList();

            foreach (var part in removedParts)
            {
                // The handler is unsubscribed before Dispose so that a disposed watcher cannot
                // raise into this updater.
                part.PartPositionWatcher.PositionChanged -= this.PartPositionWatcherOnPositionChanged;
                part.PartPositionWatcher.Dispose();

                this.mappedParts.Remove(part);
            }


            foreach (var part in addedParts)
            {
                var partEntry = new DecalMappedPartEntry()
                {
                    PartInstance = part,
                    PartPositionWatcher = new PositionWatcher(part)
                };

                partEntry.PartPositionWatcher.PositionChanged += this.PartPositionWatcherOnPositionChanged;
                this.mappedParts.Add(partEntry);
            }
        }

        private void PartPositionWatcherOnPositionChanged(object sender, System.EventArgs eventArgs)
        {
            // Only PositionWatchers are subscribed to this handler, so the cast holds; if
            // WatchedModel is not a part instance, the `as` yields null.
            var watcher = (PositionWatcher)sender;

            using (ITransactionApi t = this.PushTransaction())
            {
                this.decalMapData.UpdatePartTransform(t, watcher.WatchedModel as IPartInstanceDataModel);
            }
        }

        /// <summary>
        /// A move of the primary part shifts where the decal lands, so its location is recomputed.
        /// </summary>
        private void Part_PositionUpdated(object sender, EventArgs e)
        {
            using (ITransactionApi t = this.PushTransaction())
            {
                this.decalMapData.UpdateDecalLocation(t);
            }
        }

        /// <summary>
        /// The material updater raises this event when its material must be reassigned; the decal
        /// is rebuilt with UpdateDecal.
        /// </summary>
        private void DecalMaterialMapUpdaterOnReassignMaterialRequiredEvent(object sender, EventArgs eventArgs)
        {
            using (ITransactionApi t = this.PushTransaction())
            {
                this.decalMapData.UpdateDecal(t);
            }
        }

        public override void StartMapping()
        {
            // Repeated calls do nothing, so subscriptions are never doubled.
            if (this.IsMapping)
            {
                return;
            }

            this.IsMapping = true;

            this.DecalDataModel.PropertyChanged += this.DecalDataModel_PropertyChanged;
            this.DecalDataModel.OtherPartVariants.CollectionChanged += this.OtherPartVariants_CollectionChanged;

            this.decalMaterialMapUpdater.StartMapping();

            this.decalMaterialMapUpdater.ReassignMaterialRequiredEvent += this.DecalMaterialMapUpdaterOnReassignMaterialRequiredEvent;

            // Sets up the same watcher as the Part branch of the property handler but does not
            // update the location here.
            if (this.DecalDataModel.Part != null)
            {
                this.positionWatcher = new PositionWatcher(this.DecalDataModel.Part);
                this.positionWatcher.PositionChanged += this.Part_PositionUpdated;
            }
            // Fills mappedParts for the first time from the current attachments.
            this.UpdateMappedParts();
        }

        public void Initialize(
            IDecalDataModel decalDataModel,
            IBaseDataModel instanceContainer,
            ITransactionApi transaction)
        {
            this.DecalDataModel = decalDataModel;
            this.InstanceContainer = instanceContainer;

            this.decalMaterialMapUpdater = this.context.Get<IDecalMaterialMapUpdater>();
            // The material updater is initialized first, because its DecalMaterialMapData is
            // passed into CreateData below.
            this.decalMaterialMapUpdater.Initialize(this.DecalDataModel, transaction);

            this.decalMapData = this.context.Get<IDecalMapData>();
            this.decalMapData.CreateData(this.DecalDataModel, this.decalMaterialMapUpdater.DecalMaterialMapData, this.InstanceContainer, transaction);
        }

        public void RecheckProjectionsDueToPartDeletions()
        {
        }

        public override void CeaseMapping()
        {
            // Mirrors StartMapping; when the updater is not mapping, no handlers are attached, so
            // it returns early.
            if (!this.IsMapping)
            {
                return;
            }

            this.IsMapping = false;

            this.DecalDataModel.PropertyChanged -= this.DecalDataModel_PropertyChanged;
            this.DecalDataModel.OtherPartVariants.CollectionChanged -= this.OtherPartVariants_CollectionChanged;

            this.decalMaterialMapUpdater.ReassignMaterialRequiredEvent -= this.DecalMaterialMapUpdaterOnReassignMaterialRequiredEvent;

            this.decalMaterialMapUpdater.CeaseMapping();

            if (this.positionWatcher != null)
            {
                this.positionWatcher.PositionChanged -= this.Part_PositionUpdated;
            }
            this.positionWatcher = null;

            foreach (var decalMappedPartEntry in mappedParts)
            {
                decalMappedPartEntry.PartPositionWatcher.PositionChanged -= this.PartPositionWatcherOnPositionChanged;
                decalMappedPartEntry.PartPositionWatcher.Dispose();
            }
            // The list is cleared so that a later StartMapping rebuilds every entry from scratch.
            mappedParts.Clear();
        }

        public override void Destroy(ITransactionApi trans)
        {
            // Mapping stops first so that no change handler runs against data that is being
            // destroyed.
            this.CeaseMapping();
            this.decalMapData.Destroy(trans);
            this.decalMaterialMapUpdater.Destroy(trans);
        }
    }
}
