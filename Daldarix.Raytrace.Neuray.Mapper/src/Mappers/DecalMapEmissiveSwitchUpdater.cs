/*
 * Holds exactly one inner decal updater and forwards mapping to it, replacing it when the decal's
 * material changes between emitting and not. Initialize stores the decal and its container and
 * builds the first inner updater, so it must precede StartMapping. While mapping, it listens to
 * the decal for a new material object and to that material for a change of its inner Material.
 * Either event opens its own transaction and reruns Switch.
 */
using System.ComponentModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// Maps a decal through a <see cref="DecalMapUpdater"/>, or, while its material emits light, through a
    /// <see cref="DecalMapUpdaterOriginal"/>, which splits the decal onto copies of its parts' meshes; a
    /// change of the material between emitting and not replaces the one by the other.
    /// </summary>
    public class DecalMapEmissiveSwitchUpdater : ANodeMapUpdater, IDecalMapUpdater
    {
        /// <summary>
        /// Source of the inner updaters; each switch asks it for the updater type the material
        /// needs.
        /// </summary>
        private readonly IContext context;
        private IDecalMapUpdater currentUpdater;
        /// <summary>
        /// The material whose PropertyChanged is subscribed; at most one at a time, and null while
        /// not mapping.
        /// </summary>
        private IInventoryMaterialDataModel watchedMaterial;

        public DecalMapEmissiveSwitchUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
        }

        public IBaseDataModel InstanceContainer { get; private set; }

        public IDecalDataModel DecalDataModel { get; private set; }

        public static bool IsEmissive(IDecalDataModel decalDataModel)
        {
            var material = decalDataModel?.Material?.Material;
            // A ColorMaterial always counts as emitting, and a DsPbrMaterial only with subtype
            // "emissive"; a null decal, a null material or any other material type gives false.
            return material is ColorMaterial || (material as DsPbrMaterial)?.MaterialSubType == "emissive";
        }

        public void Initialize(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            DecalDataModel = decalDataModel;
            InstanceContainer = instanceContainer;
            Switch(transaction);
        }

        public override void StartMapping()
        {
            if (IsMapping)
            {
                return;
            }

            IsMapping = true;
            DecalDataModel.PropertyChanged += DecalDataModel_PropertyChanged;
            WatchMaterial(DecalDataModel.Material);
            currentUpdater.StartMapping();
        }

        public override void CeaseMapping()
        {
            if (!IsMapping)
            {
                return;
            }

            IsMapping = false;
            DecalDataModel.PropertyChanged -= DecalDataModel_PropertyChanged;
            WatchMaterial(null);
            currentUpdater.CeaseMapping();
        }

        public override void Destroy(ITransactionApi trans)
        {
            // Ceasing first unhooks every handler, so no event can start a switch while the inner
            // updater is destroyed.
            CeaseMapping();
            currentUpdater.Destroy(trans);
        }

        /// <summary>
        /// Replaces the inner updater when it does not fit the decal's material, starting the new one while
        /// this one maps.
        /// </summary>
        private void Switch(ITransactionApi transaction)
        {
            var emissive = IsEmissive(DecalDataModel);
            // Reads as emissive == (currentUpdater is DecalMapUpdaterOriginal). For example, an
            // emitting material with a DecalMapUpdaterOriginal already in place returns early, and
            // so does a non-emitting one with a DecalMapUpdater.
            if (currentUpdater != null && emissive == currentUpdater is DecalMapUpdaterOriginal)
            {
                return;
            }

            if (currentUpdater != null)
            {
                // The old updater is stopped and destroyed in the same transaction the new one is
                // initialized in.
                currentUpdater.CeaseMapping();
                currentUpdater.Destroy(transaction);
            }

            currentUpdater = emissive ? (IDecalMapUpdater)context.Get<DecalMapUpdaterOriginal>() : context.Get<DecalMapUpdater>();
            currentUpdater.Initialize(DecalDataModel, InstanceContainer, transaction);
            // A switch during Initialize leaves the new updater idle until StartMapping; a switch
            // while mapping starts it at once.
            if (IsMapping)
            {
                currentUpdater.StartMapping();
            }
        }

        private void DecalDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IDecalDataModel.Material))
            {
                // The decal now points at a different material object, so the subscription moves
                // before the switch checks it.
                WatchMaterial(DecalDataModel.Material);
                SwitchInTransaction();
            }
        }

        private void Material_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IInventoryMaterialDataModel.Material))
            {
                SwitchInTransaction();
            }
        }

        private void SwitchInTransaction()
        {
            using (var transaction = PushTransaction())
            {
                Switch(transaction);
            }
        }

        private void WatchMaterial(IInventoryMaterialDataModel material)
        {
            if (watchedMaterial != null)
            {
                watchedMaterial.PropertyChanged -= Material_PropertyChanged;
            }

            watchedMaterial = material;
            if (watchedMaterial != null)
            {
                watchedMaterial.PropertyChanged += Material_PropertyChanged;
            }
        }
    }
}
