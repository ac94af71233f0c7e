/*
 * Picks and runs one inner decal updater for a decal, based on whether its material is emissive.
 * Initialize builds the first inner updater, and every later call is passed on to whichever one is
 * current. While mapping, it watches the decal's Material property and the material's own Material
 * property, and on a change it re-checks the choice. If the choice differs, it tears down the old
 * updater and builds a new one inside a transaction. Once an updater exists and the transactor's
 * EmissiveDecalsRequirePartSplitting flag is off, no switch happens.
 */
using System.ComponentModel;

using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace;

using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class DecalMapEmissiveSwitchUpdater : ANodeMapUpdater, IDecalMapUpdater
    {
        private readonly IContext context;

        /// <summary>
        /// The inner updater that does the mapping work. It is null until Initialize runs.
        /// </summary>
        private IDecalMapUpdater currentUpdater;

        /// <summary>
        /// The material model this class has subscribed to. It is tracked so the handler can be
        /// removed from the same instance when the decal's material reference changes or mapping
        /// ceases.
        /// </summary>
        private IInventoryMaterialDataModel hookedMaterial;

        public IBaseDataModel InstanceContainer { get; private set; }
        public IDecalDataModel DecalDataModel { get; private set; }

        public DecalMapEmissiveSwitchUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context) : base(transactor, uniqueNamer)
        {
            this.context = context;
        }


        /// <summary>
        /// Must run before StartMapping, which dereferences DecalDataModel. Because currentUpdater
        /// is still null here, the first guard in UpdateCurrentUpdater passes and an inner updater
        /// is always built.
        /// </summary>
        public void Initialize(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            DecalDataModel = decalDataModel;
            InstanceContainer = instanceContainer;

            UpdateCurrentUpdater(transaction);
        }


        /// <summary>
        /// Null-conditional access makes a null decal, material or inner material return false. A
        /// DsPbrMaterial counts as emissive only when its subtype string equals "emissive".
        /// </summary>
        public static bool IsEmissive(IDecalDataModel decalDataModel)
        {
            return decalDataModel?.Material?.Material is EmissiveMaterial ||
                   decalDataModel?.Material?.Material is ColorMaterial ||
                   (decalDataModel?.Material?.Material as DsPbrMaterial)?.MaterialSubType == "emissive";
        }


        public void RecheckProjectionsDueToPartDeletions()
        {
            currentUpdater?.RecheckProjectionsDueToPartDeletions();
        }


        /// <summary>
        /// Repeats the early-exit checks of the transaction overload, so a transaction is pushed
        /// only when a switch is actually needed.
        /// </summary>
        private void UpdateCurrentUpdater()
        {
            if (currentUpdater != null && !Transactor.Api.Details.EmissiveDecalsRequirePartSplitting)
            {
                return;
            }

            var isEmissive = IsEmissive(DecalDataModel);

            if (isEmissive && currentUpdater is DecalMapUpdaterOriginal)
            {
                return;
            }

            if (!isEmissive && currentUpdater is DecalMapUpdater)
            {
                return;
            }

            using (var trans = PushTransaction())
            {
                UpdateCurrentUpdater(trans);
            }
        }


        private void UpdateCurrentUpdater(ITransactionApi trans)
        {
            if (currentUpdater != null && !Transactor.Api.Details.EmissiveDecalsRequirePartSplitting)
            {
                return;
            }

            var isEmissive = IsEmissive(DecalDataModel);

            if (isEmissive && currentUpdater is DecalMapUpdaterOriginal)
            {
                return;
            }

            if(!isEmissive && currentUpdater is DecalMapUpdater)
            {
                return;
            }

            // The old updater is stopped first so its event subscriptions are removed before it is
            // destroyed.
            if (IsMapping)
            {
                currentUpdater?.CeaseMapping();
            }
            currentUpdater?.Destroy(trans);



            // Emissive decals get DecalMapUpdaterOriginal only when the flag is on. With the flag
            // off, or a non-emissive material, DecalMapUpdater is used.
            if (isEmissive && Transactor.Api.Details.EmissiveDecalsRequirePartSplitting)
            {
                currentUpdater = context.Get<DecalMapUpdaterOriginal>();
            }
            else
            {
                currentUpdater = context.Get<DecalMapUpdater>();
            }
            
            currentUpdater.Initialize(DecalDataModel, InstanceContainer, trans);

            // Restarts mapping on the new updater so a switch made while mapping leaves the decal
            // still tracked.
            if (IsMapping)
            {
                currentUpdater.StartMapping();
            }
        }


        private void DecalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DecalDataModel.Material))
            {
                // When the material reference itself changes, the handler moves from the old model
                // to the new one. The updater choice is re-evaluated even when the reference is
                // unchanged.
                if (hookedMaterial != DecalDataModel.Material)
                {
                    if (hookedMaterial != null)
                    {
                        hookedMaterial.PropertyChanged -= HookedMaterialOnPropertyChanged;
                    }

                    hookedMaterial = DecalDataModel.Material;
                    if (hookedMaterial != null)
                    {
                        hookedMaterial.PropertyChanged += HookedMaterialOnPropertyChanged;
                    }
                }

                UpdateCurrentUpdater();
            }
        }


        /// <summary>
        /// Fires when the material model replaces its inner material, for example an
        /// EmissiveMaterial swapped for a DsPbrMaterial, which can change the result of IsEmissive.
        /// </summary>
        private void HookedMaterialOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DecalDataModel.Material))
            {
                UpdateCurrentUpdater();
            }
        }


        /// <summary>
        /// The IsMapping guard keeps repeated calls from adding duplicate event handlers.
        /// </summary>
        public override void StartMapping()
        {
            if (IsMapping)
            {
                return;
            }

            IsMapping = true;

            DecalDataModel.PropertyChanged += DecalDataModel_PropertyChanged;

            currentUpdater?.StartMapping();

            if (DecalDataModel.Material != null)
            {
                hookedMaterial = DecalDataModel.Material;
                hookedMaterial.PropertyChanged += HookedMaterialOnPropertyChanged;
            }
        }


        public override void CeaseMapping()
        {
            if (!IsMapping)
            {
                return;
            }

            IsMapping = false;

            DecalDataModel.PropertyChanged -= DecalDataModel_PropertyChanged;

            if (hookedMaterial != null)
            {
                hookedMaterial.PropertyChanged -= HookedMaterialOnPropertyChanged;
            }

            // Cleared so the next StartMapping hooks whichever material the decal has at that
            // time.
            hookedMaterial = null;


            currentUpdater?.CeaseMapping();
        }


        /// <summary>
        /// The inner updater is stopped by CeaseMapping before it is destroyed with the given
        /// transaction.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            CeaseMapping();
            currentUpdater?.Destroy(trans);
        }
    }
}
