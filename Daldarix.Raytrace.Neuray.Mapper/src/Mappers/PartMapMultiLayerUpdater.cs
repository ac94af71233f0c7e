/*
 * Keeps one part updater per layer of a part instance's material. MaterialStack flattens the
 * material into a sequence, and UpdateMaterialStack matches the updater list to that sequence by
 * index, updating, destroying or creating updaters. Initialize stores the models and runs the
 * first match. StartMapping subscribes to PropertyChanged on the part instance and on its current
 * material, and a "Material" change on either rebuilds the stack inside a pushed transaction on
 * the dispatcher's thread. CeaseMapping undoes the subscriptions, and Destroy stops mapping and
 * then destroys every updater. Decal calls go only to the last updater.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    public class PartMapMultiLayerUpdater : ANodeMapUpdater, IPartMapMultiLayerUpdater
    {
        /// <summary>
        /// Used as a factory: each new layer gets its updater from
        /// context.Get&lt;IPartMapUpdater&gt;().
        /// </summary>
        private IContext context;
        /// <summary>
        /// The material whose PropertyChanged this class is subscribed to, or null when none is.
        /// </summary>
        private IInventoryMaterialDataModel hookedMaterial;
        /// <summary>
        /// Entry i renders layer i of MaterialStack, and the list is kept the same length as that
        /// sequence.
        /// </summary>
        List<IPartMapUpdater> partUpdaters = new List<IPartMapUpdater>();

        public PartMapMultiLayerUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
        }

        public IInventoryPartDataModel PartDataModel { get; private set; }

        public IPartInstanceDataModel PartInstanceDataModel { get; private set; }

        public IModelInstanceDataModel ModelInstanceDataModel { get; private set; }

        /// <summary>
        /// The models must be stored before UpdateMaterialStack runs, because MaterialStack reads
        /// PartInstanceDataModel. No events are hooked until StartMapping.
        /// </summary>
        public void Initialize(IPartInstanceDataModel partInstance,
            IInventoryPartDataModel inventoryPart, IModelInstanceDataModel modelInstance,
            ITransactionApi transaction)
        {
            this.PartDataModel = inventoryPart;
            this.PartInstanceDataModel = partInstance;
            this.ModelInstanceDataModel = modelInstance;
            this.UpdateMaterialStack(transaction);
        }

        /// <summary>
        /// For example, with 3 updaters and a stack of 2, the first two are checked and the third
        /// is destroyed. With 1 updater and a stack of 3, the first is updated if its material
        /// differs, and two new updaters are created with offsets 0.0002 and 0.0004.
        /// </summary>
        private void UpdateMaterialStack(ITransactionApi trans)
        {
            // Materialising the lazy sequence once gives a stable Length and index access for the
            // steps below.
            IInventoryMaterialDataModel[] materialsToUse = MaterialStack.ToArray();
            int validcount = System.Math.Min(partUpdaters.Count, materialsToUse.Length);
            for (int i = 0; i < validcount; i++)
            {
                // A reference comparison: an updater is touched only when its layer now holds a
                // different material object.
                if (partUpdaters[i].MaterialDataModel != materialsToUse[i])
                {
                    partUpdaters[i].UpdateMaterial(materialsToUse[i], trans);
                }
            }
            if (partUpdaters.Count > validcount)
            {
                // too many updaters, remove the rest //
                while (validcount < partUpdaters.Count)
                {
                    // Always removes at index validcount, so the list shrinks from the end of the
                    // matched part. Each updater is destroyed before it leaves the list.
                    partUpdaters[validcount].Destroy(trans);
                    partUpdaters.RemoveAt(validcount);
                }
            }

            if (materialsToUse.Length > validcount)
            {
                // not enough updaters, add some
                for (int i = validcount; i < materialsToUse.Length; i++)
                {
                    var partUpdater = this.context.Get<IPartMapUpdater>();
                    // Each layer gets an offset of i × 0.0002, so layer 0 gets 0 and layer 2 gets
                    // 0.0004. The last argument is true only when the stack has at most one
                    // material.
                    float mb = i * 0.0002f;
                    partUpdater.Initialize(PartInstanceDataModel, PartDataModel, ModelInstanceDataModel, materialsToUse[i], mb, trans, materialsToUse.Length <= 1);
                    // New updaters follow this object's mapping state. If it is not mapping yet,
                    // StartMapping starts them later.
                    if (this.IsMapping)
                        partUpdater.StartMapping();
                    partUpdaters.Add(partUpdater);
                }
            }

        }

        /// <summary>
        /// Only the last updater in the list receives decal calls, and with no updaters the call
        /// does nothing.
        /// </summary>
        public void AddDecal(string decalname)
        {
            partUpdaters.LastOrDefault()?.AddDecal(decalname);
        }

        public void RemoveDecal(string decalname)
        {
            partUpdaters.LastOrDefault()?.RemoveDecal(decalname);
        }

        public void HideDecal(string decalname)
        {
            partUpdaters.LastOrDefault()?.HideDecal(decalname);
        }

        public void ShowDecal(string decalname)
        {
            partUpdaters.LastOrDefault()?.ShowDecal(decalname);
        }

        /// <summary>
        /// With no material, a single null is yielded, so the list still holds exactly one updater.
        /// A multi-layer runtime material yields each entry of its MaterialSequence in order, and
        /// any other material yields itself.
        /// </summary>
        private IEnumerable<IInventoryMaterialDataModel> MaterialStack
        {
            get
            {
                if (this.PartInstanceDataModel.Material == null)
                {
                    yield return null;
                }
                else if (this.PartInstanceDataModel.Material.Material is MultiLayerRuntimeMaterial)
                {
                    foreach (IInventoryMaterialDataModel dataModel in (this.PartInstanceDataModel.Material.Material as MultiLayerRuntimeMaterial).MaterialSequence)
                    {
                        yield return dataModel;
                    }
                }
                else
                {
                    yield return this.PartInstanceDataModel.Material;
                }
            }
        }



        /// <summary>
        /// When the event arrives off the dispatcher's thread, the handler calls itself again
        /// through Dispatcher.Invoke and returns, so the work runs once on that thread.
        /// </summary>
        private void PartInstanceDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.EventHandler<PropertyChangedEventArgs>(this.PartInstanceDataModel_PropertyChanged), sender, e);
                return;
            }

            if (e.PropertyName == "Material")
            {
                using (ITransactionApi trans = PushTransaction())
                {
                    UpdateMaterialStack(trans);
                }
                // The hook moves to the new material after the rebuild, so that later "Material"
                // changes on that material also rebuild the stack.
                HookMaterial(PartInstanceDataModel.Material);
            }
        }

        /// <summary>
        /// Rebuilds the stack but does not re-hook, since the part instance still points to the
        /// same material object.
        /// </summary>
        private void hookedMaterial_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.EventHandler<PropertyChangedEventArgs>(hookedMaterial_PropertyChanged), sender, e);
                return;
            }

            if (e.PropertyName == "Material")
            {
                using (ITransactionApi trans = this.PushTransaction())
                {
                    UpdateMaterialStack(trans);
                }
            }
        }

        /// <summary>
        /// Returns early when already mapping, so subscriptions are never added twice. Child
        /// updaters are started before the events are hooked.
        /// </summary>
        public override void StartMapping()
        {
            if (this.IsMapping)
            {
                return;
            }
            this.IsMapping = true;

            foreach (var updater in partUpdaters)
            {
                updater.StartMapping();
            }

            this.PartInstanceDataModel.PropertyChanged += PartInstanceDataModel_PropertyChanged;
            HookMaterial(PartInstanceDataModel.Material);
        }

        /// <summary>
        /// Does nothing when the material is unchanged. Otherwise it moves the single subscription
        /// from the old material to the new one, either of which may be null.
        /// </summary>
        private void HookMaterial(IInventoryMaterialDataModel material)
        {
            if (hookedMaterial == material)
                return;
            if (hookedMaterial != null)
            {
                hookedMaterial.PropertyChanged -= hookedMaterial_PropertyChanged;
            }
            hookedMaterial = material;
            if (hookedMaterial != null)
            {
                hookedMaterial.PropertyChanged += hookedMaterial_PropertyChanged;
            }
        }

        /// <summary>
        /// Clearing hookedMaterial is needed: otherwise, on the next StartMapping, HookMaterial
        /// would see the same material and skip subscribing again.
        /// </summary>
        public override void CeaseMapping()
        {
            if (!this.IsMapping)
            {
                return;
            }
            foreach (var updater in partUpdaters)
            {
                updater.CeaseMapping();
            }

            this.PartInstanceDataModel.PropertyChanged -= PartInstanceDataModel_PropertyChanged;
            if (hookedMaterial != null)
            {
                hookedMaterial.PropertyChanged -= hookedMaterial_PropertyChanged;
                hookedMaterial = null;
            }
            this.IsMapping = false;
        }

        /// <summary>
        /// Mapping stops first so that no property event rebuilds the stack while the updaters are
        /// being destroyed.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            this.CeaseMapping();

            foreach (var updater in partUpdaters)
            {
                updater.Destroy(trans);
            }
            partUpdaters.Clear();
        }
    }
}
