/*
 * Keeps one decal part map updater for each part instance the decal projects onto, plus one shared
 * decal material map updater, and keeps that set in step with the decal data model. Initialize
 * builds the material updater first and then the part updaters: one for the main part unless the
 * decal is detached, and, when multi-part projection is on, one for each other part variant. While
 * mapping, property and collection changes on the model schedule a batched reconcile. The
 * reconcile destroys updaters for parts no longer wanted, builds updaters for new ones, and then
 * tells every updater its location changed. StartMapping, CeaseMapping and Destroy pass the call
 * on to all part updaters, and the first two also to the material updater.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class DecalMapUpdaterOriginal : ANodeMapUpdater, IDecalMapUpdater
    {
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IContext context;
        /// <summary>
        /// Assigned in Initialize and handed to every part updater, so it must be set before
        /// BuildUpdaterForPart runs.
        /// </summary>
        private IDecalMaterialMapUpdater decalMaterialMapUpdater;
        /// <summary>
        /// Keyed by part Guid, and the reconcile removes entries by each updater's own
        /// PartDataModel.Guid, so a key must match the part its updater was built for.
        /// </summary>
        private readonly Dictionary<Guid, IDecalPartMapUpdater> mappedParts = new Dictionary<Guid, IDecalPartMapUpdater>();

        public DecalMapUpdaterOriginal(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context, IDelayedBatchOperator delayedBatchOperator)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.delayedBatchOperator = delayedBatchOperator;
        }

        public IBaseDataModel InstanceContainer { get; private set; }
        public IDecalDataModel DecalDataModel { get; private set; }

        #region Public interface

        /// <summary>
        /// Must run before StartMapping, since StartMapping subscribes to DecalDataModel and starts
        /// decalMaterialMapUpdater, both assigned here.
        /// </summary>
        public void Initialize(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            DecalDataModel = decalDataModel;
            InstanceContainer = instanceContainer;

            decalMaterialMapUpdater = context.Get<IDecalMaterialMapUpdater>();
            decalMaterialMapUpdater.Initialize(DecalDataModel, transaction);

            // A detached decal gets no updater for its main part even when Part is set.
            if (decalDataModel.Part != null && !decalDataModel.DetachedDecal)
            {
                var updater = BuildUpdaterForPart(decalDataModel.Part, transaction);
                mappedParts.Add(decalDataModel.Part.Guid, updater);
            }

            if (decalDataModel.EnableMultiplePartProjection)
            {
                foreach (var otherPart in decalDataModel.OtherPartVariants)
                {
                    if (otherPart == null) continue;

                    // Skips the main part so it is not mapped twice. Variants are expected to have
                    // distinct Guids, because a repeated Guid makes Dictionary.Add throw.
                    if (decalDataModel.Part != null && otherPart.Guid.Equals(decalDataModel.Part.Guid)) continue;

                    var updater = BuildUpdaterForPart(otherPart, transaction);
                    mappedParts.Add(otherPart.Guid, updater);
                }
            }
        }

        /// <summary>
        /// Runs the reconcile at once rather than through the delayed batch operator, so the part
        /// set is corrected before this call returns.
        /// </summary>
        public void RecheckProjectionsDueToPartDeletions()
        {
            DoCheckAndUpdateMappedParts();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Resolves a fresh updater from the context on each call and binds it to the decal, the
        /// part and the shared material updater; the caller stores it in mappedParts.
        /// </summary>
        private IDecalPartMapUpdater BuildUpdaterForPart(IPartInstanceDataModel part, ITransactionApi transaction)
        {
            var decalPartMapUpdater = context.Get<IDecalPartMapUpdater>();
            decalPartMapUpdater.Initialize(DecalDataModel, part, decalMaterialMapUpdater, transaction);
            return decalPartMapUpdater;
        }

        private void DecalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Only these four properties change which parts are projected onto; other property
            // changes are ignored here.
            if (e.PropertyName == "Part" || e.PropertyName == "OtherPartVariants" || e.PropertyName == "EnableMultiplePartProjection" || e.PropertyName == "DetachedDecal")
            {
                CheckAndUpdateMappedParts();
            }
        }

        private void OtherPartVariants_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckAndUpdateMappedParts();
        }

        private void CheckAndUpdateMappedParts()
        {
            // Hands the reconcile to the batch operator under a label naming the decal, instead of
            // running it inside the change notification.
            delayedBatchOperator.Invoke("Update Decal Parts for " + DecalDataModel, DoCheckAndUpdateMappedParts);
        }

        private void DoCheckAndUpdateMappedParts()
        {
            // Builds the wanted part list from the non-null variants when multi-part projection is
            // on, plus the main part unless it is detached, null or already listed.
            var currentParts = new List<IPartInstanceDataModel>();
            if (DecalDataModel.EnableMultiplePartProjection)
            {
                foreach (var otherPart in DecalDataModel.OtherPartVariants)
                {
                    if (otherPart != null) currentParts.Add(otherPart);
                }
            }

            if (!currentParts.Contains(DecalDataModel.Part) && !DecalDataModel.DetachedDecal && DecalDataModel.Part != null)
            {
                currentParts.Add(DecalDataModel.Part);
            }

            var partUpdatersToRemove = new List<IDecalPartMapUpdater>();
            // Iterates a copy of the values. Each updater whose part is still wanted is struck
            // from currentParts, so what remains in currentParts are parts with no updater yet.
            // Example: wanted {A, B} and mapped {B, C} gives C to remove and A to build.
            foreach (var decalPartMapUpdater in new List<IDecalPartMapUpdater>(mappedParts.Values))
            {
                if (currentParts.Contains(decalPartMapUpdater.PartDataModel))
                {
                    currentParts.Remove(decalPartMapUpdater.PartDataModel);
                }
                else
                {
                    partUpdatersToRemove.Add(decalPartMapUpdater);
                }
            }

            // Removals and builds share one pushed transaction, which is disposed before the
            // location pass below.
            using (var transaction = PushTransaction())
            {
                foreach (var decalPartMapUpdater in partUpdatersToRemove)
                {
                    // The entry is removed by the updater's own part Guid before the updater is
                    // destroyed.
                    mappedParts.Remove(decalPartMapUpdater.PartDataModel.Guid);
                    decalPartMapUpdater.Destroy(transaction);
                }

                foreach (var newPart in currentParts)
                {
                    var decalPartMapUpdater = BuildUpdaterForPart(newPart, transaction);
                    mappedParts.Add(newPart.Guid, decalPartMapUpdater);
                    // A new updater starts mapping only if this decal is mapping, which matches
                    // the state of the updaters already held.
                    if (IsMapping)
                    {
                        decalPartMapUpdater.StartMapping();
                    }
                }
            }

            // Every updater, whether kept or new, gets DoLocationChanged after the transaction
            // block has closed.
            foreach (var decalPartMapUpdater in mappedParts.Values)
            {
                decalPartMapUpdater.DoLocationChanged();
            }
        }
        #endregion

        public override void StartMapping()
        {
            // Returns early when already mapping, so the handlers below are attached only once.
            if (IsMapping) return;

            IsMapping = true;
            // CeaseMapping detaches these same two handlers.
            DecalDataModel.PropertyChanged += DecalDataModel_PropertyChanged;
            DecalDataModel.OtherPartVariants.CollectionChanged += OtherPartVariants_CollectionChanged;

            foreach (var keyValuePair in mappedParts)
            {
                keyValuePair.Value.StartMapping();
            }

            decalMaterialMapUpdater.StartMapping();
        }

        public override void CeaseMapping()
        {
            if (!IsMapping) return;

            IsMapping = false;
            DecalDataModel.PropertyChanged -= DecalDataModel_PropertyChanged;
            DecalDataModel.OtherPartVariants.CollectionChanged -= OtherPartVariants_CollectionChanged;

            foreach (var keyValuePair in mappedParts)
            {
                keyValuePair.Value.CeaseMapping();
            }

            decalMaterialMapUpdater.CeaseMapping();
        }

        public override void Destroy(ITransactionApi trans)
        {
            // Ceases mapping first so the model handlers are detached before the part updaters are
            // destroyed in the given transaction and the map is emptied.
            CeaseMapping();

            foreach (var keyValuePair in mappedParts)
            {
                keyValuePair.Value.Destroy(trans);
            }

            mappedParts.Clear();
        }
    }
}
