/*
 * Keeps a decal's renderer-side data in step with its data model. Initialize gets a material
 * updater and a decal map data object from the context and creates their data. StartMapping
 * subscribes to the decal's property and collection changes, to the material updater's reassign
 * event and to part position watchers; CeaseMapping removes those subscriptions. Each property
 * change goes to the matching decalMapData update inside its own pushed transaction.
 * UpdateMappedParts matches mappedParts to decalMapData.AllParts, giving each attached part
 * outside PatternedParts a watcher whose moves queue a transform update. Initialize must run
 * before StartMapping, which uses the fields it sets.
 */
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class DecalMapUpdater : ANodeMapUpdater, IDecalMapUpdater
    {
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IContext context;
        private IDecalMaterialMapUpdater decalMaterialMapUpdater;
        private IDecalMapData decalMapData;

        /// <summary>
        /// Watches the decal's own Part; its moves queue a decal location update, unlike the
        /// per-part watchers in mappedParts.
        /// </summary>
        private PositionWatcher positionWatcher;

        private bool _disposedValue;

        /// <summary>
        /// One entry per watched attached part with its watcher; filled by UpdateMappedParts,
        /// emptied by CeaseMapping.
        /// </summary>
        List<DecalMappedPartEntry> mappedParts = new List<DecalMappedPartEntry>();

        public DecalMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context, IDelayedBatchOperator delayedBatchOperator) : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.delayedBatchOperator = delayedBatchOperator;
        }

        public IBaseDataModel InstanceContainer { get; private set; }

        public IDecalDataModel DecalDataModel { get; private set; }

        public void Initialize(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer,
            ITransactionApi transaction)
        {
            DecalDataModel = decalDataModel;
            InstanceContainer = instanceContainer;
            decalMaterialMapUpdater = context.Get<IDecalMaterialMapUpdater>();
            decalMaterialMapUpdater.Initialize(DecalDataModel, transaction, false);
            // The material updater is initialized first because CreateData reads its
            // DecalMaterialMapData.
            decalMapData = context.Get<IDecalMapData>();
            decalMapData.CreateData(DecalDataModel, decalMaterialMapUpdater.DecalMaterialMapData, InstanceContainer,
                transaction);
        }

        public void RecheckProjectionsDueToPartDeletions()
        {
            UpdateMappedParts();
        }

        #region EVENT HANDLERS

        /// <summary>
        /// Routes each property name to the narrowest update; names not listed here are ignored.
        /// </summary>
        private void DecalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IDecalDataModel.Part))
            {
                // The old watcher is unhooked before being replaced, so moves of the previous part
                // stop moving the decal.
                if (positionWatcher != null)
                {
                    positionWatcher.PositionChanged -= Part_PositionUpdated;
                }

                positionWatcher = null;

                if (DecalDataModel.Part != null)
                {
                    positionWatcher = new PositionWatcher(DecalDataModel.Part);
                    positionWatcher.PositionChanged += Part_PositionUpdated;
                }

                using (ITransactionApi t = PushTransaction())
                {
                    decalMapData.UpdateDecalLocation(t);
                }

                // After the location is refreshed, the watched part set is derived again from the
                // attachments.
                UpdateMappedParts();
            }

            else if (e.PropertyName == nameof(IDecalDataModel.LocalSpaceProjection))
            {
                using (ITransactionApi t = PushTransaction())
                {
                    decalMapData.UpdateDecalLocation(t);
                }
            }
            else if (e.PropertyName == nameof(IDecalDataModel.MaximumProjectionDepth) ||
                     e.PropertyName == nameof(IDecalDataModel.SortIndex) ||
                     e.PropertyName == nameof(IDecalDataModel.Winding) ||
                     e.PropertyName == nameof(IDecalDataModel.DecalFacingType))
            {
                using (ITransactionApi t = PushTransaction())
                {
                    decalMapData.UpdateDecal(t);
                }
            }
            else if (e.PropertyName == nameof(IDecalDataModel.TextureOperations))
            {
                using (ITransactionApi t = PushTransaction())
                {
                    decalMapData.UpdateUVProjection(t);
                }
            }
            else if (e.PropertyName == nameof(IDecalDataModel.OtherPartVariants) ||
                     e.PropertyName == nameof(IDecalDataModel.PatternedParts) ||
                     e.PropertyName == nameof(IDecalDataModel.EnableMultiplePartProjection) ||
                     e.PropertyName == nameof(IDecalDataModel.DetachedDecal))
            {
                // These properties change which parts the decal reaches, so the attachment set and
                // part watchers are rebuilt.
                UpdateMappedParts();
            }
            else if (e.PropertyName == nameof(IDecalDataModel.DecalCoordinateMapping) ||
                     e.PropertyName == nameof(IDecalDataModel.ProjectionMappingHeight))
            {
                using (ITransactionApi t = PushTransaction())
                {
                    decalMapData.UpdateUVProjection(t);
                }
            }
            else if (e.PropertyName == nameof(IDecalDataModel.Active))
            {
                UpdateDecalVisibility();
            }
        }


        /// <summary>
        /// Event handler that runs when the OtherPartVariants or PatternedParts collections change.
        /// </summary>
        /// <param name="sender">the changed collection</param>
        /// <param name="e">contains the change data</param>
        private void OtherPartVariants_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Shared by the OtherPartVariants and PatternedParts collections; any change, whatever
            // its action, triggers a full rebuild.
            UpdateMappedParts();
        }

        #endregion

        #region UPDATE MANAGEMENT

        private void UpdateDecalVisibility()
        {
            decalMapData.UpdateDecalVisibility();
        }

        /// <summary>
        /// Example: mappedParts {A,B}, AllParts {B,C,D}, PatternedParts {D} gives toRemove {A} and
        /// partatt {C}, leaving entries for B and C.
        /// </summary>
        private void UpdateMappedParts()
        {
            // Attachments are refreshed first so AllParts reflects the current model state.
            decalMapData.UpdateAttachments();
            List<IPartInstanceDataModel> attached = decalMapData.AllParts.ToList();
            List<DecalMappedPartEntry> toRemove = mappedParts.Where(a => !attached.Contains(a.PartInstance)).ToList();
            // Parts already mapped are skipped so no part gets two watchers, and patterned parts
            // get none.
            List<IPartInstanceDataModel> partatt = attached.Where(p =>
                        !DecalDataModel.PatternedParts.Contains(p) &&
                        mappedParts.All(a => a.PartInstance != p)).ToList();

            // Each stale watcher is unhooked before disposal so a late event cannot reach this
            // handler.
            foreach (DecalMappedPartEntry entry in toRemove)
            {
                entry.PartPositionWatcher.PositionChanged -= PartPositionWatcherOnPositionChanged;
                entry.PartPositionWatcher.Dispose();
                mappedParts.Remove(entry);
            }

            foreach (IPartInstanceDataModel pv in partatt)
            {
                DecalMappedPartEntry entry = new DecalMappedPartEntry();
                entry.PartInstance = pv;
                entry.PartPositionWatcher = new PositionWatcher(pv);
                entry.PartPositionWatcher.PositionChanged += PartPositionWatcherOnPositionChanged;
                mappedParts.Add(entry);
            }
        }

        #endregion

        #region POSITION CHANGE MANAGEMENT

        private void PartPositionWatcherOnPositionChanged(object sender, EventArgs eventArgs)
        {
            // The cast relies on this handler being subscribed only to PositionWatcher events, as
            // done in UpdateMappedParts.
            IWorldPositionableDataModel model = ((PositionWatcher)sender).WatchedModel;
            if (model is IPartInstanceDataModel part)
            {
                // The key combines the decal and part text, so each decal/part pair uses a key
                // separate from the decal-location key in Part_PositionUpdated.
                delayedBatchOperator.Invoke(DecalDataModel + part.ToString() + "UpdatePartTransform", () =>
                {
                    // The transaction is pushed inside the delayed action, so it opens when the
                    // action runs rather than when the event fires.
                    using (ITransactionApi t = PushTransaction())
                    {
                        decalMapData.UpdatePartTransform(t, part);
                    }
                });
            }
        }

        private void Part_PositionUpdated(object sender, EventArgs e)
        {
            // Uses a per-decal key for location updates triggered by moves of the decal's own
            // part.
            delayedBatchOperator.Invoke(DecalDataModel + "UpdateDecalLocation", () =>
            {
                using (ITransactionApi t = PushTransaction())
                {
                    decalMapData.UpdateDecalLocation(t);
                }
            });
        }

        private void DecalMaterialMapUpdaterOnReassignMaterialRequiredEvent(object sender, EventArgs eventArgs)
        {
            // We don't want to do any reassignment if this is interpreted as emissive and emissive decals require part splitting.

            if (DecalMapEmissiveSwitchUpdater.IsEmissive(DecalDataModel) &&
                Transactor.Api.Details.EmissiveDecalsRequirePartSplitting)
            {
                return;
            }

            // Outside the emissive splitting case, the whole decal is updated so it picks up the
            // reassigned material.
            using (ITransactionApi t = PushTransaction())
            {
                decalMapData.UpdateDecal(t);
            }
        }

        #endregion

        #region MAPPING START / STOP

        public override void StartMapping()
        {
            // The guard makes repeated calls harmless, so handlers are never subscribed twice.
            if (IsMapping)
            {
                return;
            }

            IsMapping = true;

            DecalDataModel.PropertyChanged += DecalDataModel_PropertyChanged;
            DecalDataModel.OtherPartVariants.CollectionChanged += OtherPartVariants_CollectionChanged;
            DecalDataModel.PatternedParts.CollectionChanged += OtherPartVariants_CollectionChanged;

            // The material updater starts mapping before its reassign event is hooked up.
            decalMaterialMapUpdater.StartMapping();
            decalMaterialMapUpdater.ReassignMaterialRequiredEvent += DecalMaterialMapUpdaterOnReassignMaterialRequiredEvent;

            if (DecalDataModel.Part != null)
            {
                positionWatcher = new PositionWatcher(DecalDataModel.Part);
                positionWatcher.PositionChanged += Part_PositionUpdated;
            }

            // Builds the initial part watchers, since no collection or property event has fired
            // yet.
            UpdateMappedParts();
        }

        public override void CeaseMapping()
        {
            // Calling this when not mapping returns at once, so Destroy may call it after an
            // earlier stop.
            if (!IsMapping)
            {
                return;
            }

            IsMapping = false;

            DecalDataModel.PropertyChanged -= DecalDataModel_PropertyChanged;
            DecalDataModel.OtherPartVariants.CollectionChanged -= OtherPartVariants_CollectionChanged;
            DecalDataModel.PatternedParts.CollectionChanged -= OtherPartVariants_CollectionChanged;

            // The reassign handler is removed before the material updater stops, mirroring
            // StartMapping in reverse.
            decalMaterialMapUpdater.ReassignMaterialRequiredEvent -= DecalMaterialMapUpdaterOnReassignMaterialRequiredEvent;
            decalMaterialMapUpdater.CeaseMapping();

            if (positionWatcher != null)
            {
                positionWatcher.PositionChanged -= Part_PositionUpdated;
            }

            positionWatcher = null;

            // Every part watcher is unhooked and disposed before the list is cleared, so a later
            // StartMapping builds them anew.
            foreach (DecalMappedPartEntry entry in mappedParts)
            {
                entry.PartPositionWatcher.PositionChanged -= PartPositionWatcherOnPositionChanged;
                entry.PartPositionWatcher.Dispose();
            }
            mappedParts.Clear();
        }

        #endregion

        public override void Destroy(ITransactionApi trans)
        {
            // Mapping stops first so no handler can push updates onto data being destroyed.
            CeaseMapping();
            decalMapData.Destroy(trans);
            // The material updater is destroyed after the decal data that was created from its
            // material data.
            decalMaterialMapUpdater.Destroy(trans);
        }

        /// <summary>
        /// Only the decal part watcher is released here; _disposedValue makes repeated calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    positionWatcher?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Suppresses finalization once disposal has run, following the standard dispose
            // pattern.
            GC.SuppressFinalize(this);
        }
    }
}
