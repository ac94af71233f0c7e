/*
 * Projects one decal onto each part it affects by keeping one IDecalPartMapUpdater per part, keyed
 * by the part's Guid. All part updaters share a single IDecalMaterialMapUpdater. Initialize
 * creates the material updater and the part updaters for the decal's primary part and, if
 * multiple-part projection is enabled, for its other part variants. While mapping, changes to the
 * decal's part-related properties or to its variant collection queue a reconciliation through the
 * delayed batch operator. Reconciliation compares the wanted parts with the mapped ones, destroys
 * and builds updaters in one transaction, then refreshes the location of every remaining updater.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Raytrace;

using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// This takes care of mapping one decal to all the parts it affects.
    /// 
    /// Handles making the mapping updaters for these, and updating them if the list of affected parts changes.
    /// Handles creating and updating the applicable decal material mapping.
    /// 
    /// This is the original (2.10)  version, where we split the mesh and map to those two pieces.
    /// 
    /// </summary>
    public class DecalMapUpdaterOriginal : ANodeMapUpdater, IDecalMapUpdater
    {
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IContext context;
        /// <summary>
        /// Created once in Initialize and handed to every part updater, so all parts share one
        /// material mapping.
        /// </summary>
        private IDecalMaterialMapUpdater decalMaterialMapUpdater;
        /// <summary>
        /// Keyed by part Guid; Dictionary.Add throws if the same Guid is added twice.
        /// </summary>
        private Dictionary<Guid, IDecalPartMapUpdater> mappedParts = new Dictionary<Guid, IDecalPartMapUpdater>();


        public DecalMapUpdaterOriginal(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context, IDelayedBatchOperator delayedBatchOperator) : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.delayedBatchOperator = delayedBatchOperator;
        }


        public IBaseDataModel InstanceContainer { get; private set; }
        public IDecalDataModel DecalDataModel { get; private set; }


        public void Initialize(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            DecalDataModel     = decalDataModel;
            InstanceContainer  = instanceContainer;

            // The material updater must exist before any part updater is built, because
            // BuildUpdaterForPart passes it in.
            decalMaterialMapUpdater = context.Get<IDecalMaterialMapUpdater>();
            decalMaterialMapUpdater.Initialize(DecalDataModel, transaction, true);

            // A detached decal gets no updater for its primary part here.
            if (decalDataModel.Part != null && !decalDataModel.DetachedDecal)
            {
                var mapped = BuildUpdaterForPart(decalDataModel.Part, transaction);
                mappedParts.Add(decalDataModel.Part.Guid, mapped);
            }

            if (decalDataModel.EnableMultiplePartProjection)
            {
                foreach (var variant in decalDataModel.OtherPartVariants)
                {
                    if (variant != null)
                    {
                        if(decalDataModel.Part != null)
                        {
                            // Skips a variant that is the primary part so its Guid is not added to
                            // mappedParts a second time.
                            if(variant.Guid.Equals(decalDataModel.Part.Guid))
                            {
                                continue;
                            }
                        }

                        var mapped = BuildUpdaterForPart(variant, transaction);
                        mappedParts.Add(variant.Guid, mapped);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the reconciliation at once instead of queuing it through the delayed batch
        /// operator.
        /// </summary>
        public void RecheckProjectionsDueToPartDeletions()
        {
            DoCheckAndUpdateMappedParts();
        }

        /// <summary>
        /// Part updaters built here are not started; callers start them when IsMapping is true.
        /// </summary>
        private IDecalPartMapUpdater BuildUpdaterForPart(IPartInstanceDataModel part, ITransactionApi transaction)
        {
            IDecalPartMapUpdater mapper = context.Get<IDecalPartMapUpdater>();
            mapper.Initialize(DecalDataModel, part, decalMaterialMapUpdater, transaction);

            return mapper;
        }


        /// <summary>
        /// Only these four properties affect which parts are projected onto, so other property
        /// changes are ignored.
        /// </summary>
        private void DecalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DecalDataModel.Part) ||
                e.PropertyName == nameof(DecalDataModel.OtherPartVariants) ||
                e.PropertyName == nameof(DecalDataModel.EnableMultiplePartProjection) ||
                e.PropertyName == nameof(DecalDataModel.DetachedDecal))
            {
                CheckAndUpdateMappedParts();
            }
        }

        private void OtherPartVariants_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckAndUpdateMappedParts();
        }


        /// <summary>
        /// This checks which parts are included in the mapping today and tests them vs. the current valid parts
        /// added in the decal, and then makes the applicable changes.
        /// 
        /// This cannot happen immediately because of the fact that when the open parts are resynced, we may
        /// redo the array on the decal while we're updating the decal, which leaves it a big mess.
        /// </summary>
        private void CheckAndUpdateMappedParts()
        {
            delayedBatchOperator.Invoke($"Update Decal Parts for {DecalDataModel}", DoCheckAndUpdateMappedParts);
        }


        private void DoCheckAndUpdateMappedParts()
        {
            //check our part variant list vs. our mapped part list and update accordingly
            var variants = new List<IPartInstanceDataModel>();
            // Variants are used only when multiple-part projection is enabled, and null entries
            // are dropped.
            if (DecalDataModel.EnableMultiplePartProjection)
            {
                foreach (var otherPart in DecalDataModel.OtherPartVariants)
                {
                    if (otherPart != null) variants.Add(otherPart);
                }
            }

            // The primary part is added when it is non-null, not detached and not already in the
            // list, so no part appears twice.
            if (!variants.Contains(DecalDataModel.Part) && !DecalDataModel.DetachedDecal && DecalDataModel.Part != null)
            {
                variants.Add(DecalDataModel.Part);
            }

            var obseleteMapped = new List<IDecalPartMapUpdater>();

            // Works over a copy of the dictionary values. Each mapped part found in the wanted
            // list is removed from that list, so what is left is the set to build. Mapped parts
            // not found are marked obsolete. Example: mapped {A, B} and wanted {B, C} leave C to
            // build and A obsolete.
            foreach (var mapUpdater in new List<IDecalPartMapUpdater>(mappedParts.Values))
            {
                if (variants.Contains(mapUpdater.PartDataModel))
                {
                    variants.Remove(mapUpdater.PartDataModel);
                }
                else
                {
                    obseleteMapped.Add(mapUpdater);
                }
            }

            // Removals and additions share one transaction. In the example above, A is destroyed
            // and C is created within it.
            using (var trans = PushTransaction())
            {
                foreach (var mp in obseleteMapped)
                {
                    mappedParts.Remove(mp.PartDataModel.Guid);
                    mp.Destroy(trans);
                }


                foreach (var variant in variants)
                {
                    var mapped = BuildUpdaterForPart(variant, trans);
                    mappedParts.Add(variant.Guid, mapped);

                    // New updaters are started only while this updater is mapping, so a ceased
                    // updater does not create active part mappings.
                    if(IsMapping)
                    {
                        mapped.StartMapping();
                    }
                }
            }

            // Runs after the transaction on every mapped part, including retained ones. In the
            // example, B and C both get DoLocationChanged.
            foreach (var mapped in mappedParts.Values)
            {
                mapped.DoLocationChanged();
            }
        }


        /// <summary>
        /// The IsMapping guard keeps repeated calls from subscribing twice. Part updaters start
        /// before the material updater.
        /// </summary>
        public override void StartMapping()
        {
            if (IsMapping)
            {
                return;
            }

            IsMapping = true;
            DecalDataModel.PropertyChanged += DecalDataModel_PropertyChanged;
            DecalDataModel.OtherPartVariants.CollectionChanged += OtherPartVariants_CollectionChanged;

            foreach (var kvp in mappedParts)
            {
                kvp.Value.StartMapping();
            }

            decalMaterialMapUpdater.StartMapping();
        }

        public override void CeaseMapping()
        {
            if (!IsMapping)
            {
                return;
            }

            IsMapping = false;
            DecalDataModel.PropertyChanged -= DecalDataModel_PropertyChanged;
            DecalDataModel.OtherPartVariants.CollectionChanged -= OtherPartVariants_CollectionChanged;

            foreach (var kvp in mappedParts)
            {
                kvp.Value.CeaseMapping();
            }

            decalMaterialMapUpdater.CeaseMapping();
        }


        /// <summary>
        /// Stops mapping first so no queued reconciliation is triggered by later events. It then
        /// destroys every part updater and the shared material updater, and empties the dictionary.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            CeaseMapping();
            foreach (var kvp in mappedParts)
            {
                kvp.Value.Destroy(trans);
            }

            decalMaterialMapUpdater.Destroy(trans);
            mappedParts.Clear();
        }
    }
}
