/*
 * Keeps a part instance's rendering in step with its material by holding one part map updater per
 * material layer. A multi-layer runtime material gives one updater per element of its sequence,
 * and any other material, or none, gives a single updater. Initialize records the models and
 * builds the updaters, and UpdateMaterialStack reconciles them by index: it retargets existing
 * updaters, destroys surplus ones from the end and creates missing ones. While mapping, changes to
 * the part instance's or its material's "Material" property are marshalled to the dispatcher and
 * rebuild the stack inside a pushed transaction. Decal calls reach only the last updater, which is
 * the top layer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class PartMapMultiLayerUpdater : ANodeMapUpdater, IPartMapMultiLayerUpdater
    {
        /// <summary>
        /// Entry i renders element i of MaterialStack, so the last entry is the top layer that
        /// takes decal calls.
        /// </summary>
        private readonly List<IPartMapUpdater> partUpdaters = new List<IPartMapUpdater>();
        private IContext context;
        /// <summary>
        /// Used on a material change to reach the animation currents of the first view context.
        /// </summary>
        private readonly IDocumentBaseContext documentContext;
        /// <summary>
        /// The one material whose PropertyChanged is subscribed at a time; HookMaterial swaps it
        /// and CeaseMapping clears it.
        /// </summary>
        private IInventoryMaterialDataModel hookedMaterial;

        public PartMapMultiLayerUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IContext context) : base(transactor, uniqueNamer)
        {
            this.context = context;
            documentContext = context.Get<IDocumentBaseContext>();
        }

        public IInventoryPartDataModel PartDataModel { get; private set; }

        public IPartInstanceDataModel PartInstanceDataModel { get; private set; }

        public IModelInstanceDataModel ModelInstanceDataModel { get; private set; }

        /// <summary>
        /// The material from the last rebuild, so decals are also detached when switching from a
        /// multi-layer material to a plain one.
        /// </summary>
        private IInventoryMaterialDataModel prevMaterial { get; set; }

        /// <summary>
        /// Must run before StartMapping or the event handlers, since they dereference
        /// PartInstanceDataModel.
        /// </summary>
        public void Initialize(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart, IModelInstanceDataModel modelInstance, ITransactionApi transaction, ICameraDataModel camera = null)
        {
            PartDataModel = inventoryPart;
            PartInstanceDataModel = partInstance;
            ModelInstanceDataModel = modelInstance;
            prevMaterial = partInstance.Material;

            UpdateMaterialStack(transaction, camera);
        }

        private void UpdateMaterialStack(ITransactionApi trans, ICameraDataModel camera = null)
        {
            // Materialised once so the count and the indexing below see the same sequence.
            var materials = MaterialStack.ToArray();

            // Handle case where there were no updaters created and we ended up with
            //  an empty enum instead of an enum of one null entry when the runtime
            //  material type is not a multilayerRuntimeMaterial
            if (materials.Length == 0)
            {
                // An empty stack arises only from a multi-layer material with an empty sequence;
                // the fallback then maps that material itself with a single updater.
                if (PartInstanceDataModel.Material?.Material is MultiLayerRuntimeMaterial)
                {
                    HandleMultiLayerFallback(trans, camera);
                    return;
                }
            } 

            // Example: 3 updaters and 2 materials retarget two and destroy the third; 1 updater
            // and 3 materials retarget one and create updaters at indexes 1 and 2.
            var updatersToUpdate = Math.Min(partUpdaters.Count, materials.Length);

            for (var i = 0; i < updatersToUpdate; i++)
            {
                // Reference comparison, so layers whose material is unchanged are left alone.
                if (partUpdaters[i].MaterialDataModel != materials[i])
                {
                    partUpdaters[i].UpdateMaterial(materials[i], trans, camera, false);
                }
            }

            if (partUpdaters.Count > updatersToUpdate)
            {
                // Removing at the same index each time trims the list back to exactly
                // updatersToUpdate entries.
                while (updatersToUpdate < partUpdaters.Count)
                {
                    partUpdaters[updatersToUpdate].Destroy(trans);
                    partUpdaters.RemoveAt(updatersToUpdate);
                }
            }

            if (materials.Length > updatersToUpdate)
            {
                for (var i = updatersToUpdate; i < materials.Length; i++)
                {
                    // Instancing is allowed only when the stack has at most one material, so every
                    // layer of a two-or-more layer stack is created without it.
                    CreatePartMapUpdater(materials[i], i, trans, materials.Length <= 1, camera);
                }
            }
        }

        private void CreatePartMapUpdater(IInventoryMaterialDataModel material, int meshLayerOffset, ITransactionApi trans, bool allowInstancing, ICameraDataModel camera)
        {
            // Each layer gets its own updater resolved from the context.
            var updater = context.Get<IPartMapUpdater>();
            updater.Initialize(
                PartInstanceDataModel, 
                PartDataModel, 
                ModelInstanceDataModel, 
                material,
                // Offset the "Layer" used for GetRenderData to include the ordering in the Decal Material
                meshLayerOffset * 0.0002f,
                trans,
                allowInstancing,
                camera);

            // Updaters added while mapping is on are started at once so they match the existing
            // ones.
            if (IsMapping) updater.StartMapping();

            partUpdaters.Add(updater);
        }

        /// <summary>
        /// Each updater gets its layer's material; any updater beyond the stack length gets the
        /// part's whole material instead.
        /// </summary>
        public void SubstituteMaterialTemporarily(ITransactionApi trans, ICameraDataModel camera)
        {
            var materials = MaterialStack.ToArray();
            for (int i = 0; i < partUpdaters.Count; ++i)
            {
                partUpdaters[i].SubstituteMaterialTemporarily(i < materials.Length ? materials[i] : PartInstanceDataModel.Material, trans, camera);
            }
        }

        public void AddDecal(string decalname)
        {
            // Does nothing when no updaters exist.
            partUpdaters.LastOrDefault()?.AddDecal(decalname);
        }

        public void RemoveDecal(string decalname)
        {
            partUpdaters.LastOrDefault()?.RemoveDecal(decalname);
        }
        /// <summary>
        /// Hide the specified material on toplayer decals
        /// </summary>
        /// <param name="decalname">The decal to be hidden</param>
        public void HideDecal(string decalname)
        {
            partUpdaters.LastOrDefault()?.HideDecal(decalname);
        }
        /// <summary>
        /// Show the specified material on toplayer decals  
        /// </summary>
        /// <param name="decalname">The decal to be shown</param>
        public void ShowDecal(string decalname)
        {
            partUpdaters.LastOrDefault()?.ShowDecal(decalname);
        }
        /// <summary>
        /// A linear material sequence.  Each item in the sequenced is mapped to an IPartMapUpdater instance in order
        /// </summary>
        private IEnumerable<IInventoryMaterialDataModel> MaterialStack
        {
            get
            {
                if (PartInstanceDataModel.Material == null)
                {
                    yield return null;
                    yield break;
                }

                var runtimeMat = PartInstanceDataModel.Material.Material as MultiLayerRuntimeMaterial;
                if (runtimeMat != null)
                {
                    // handle the multilayer material, and spawn off its individual sequence elements as new Updaters that are parented to this App Partmap handler object.
                    var innerInstMats = runtimeMat.MaterialSequence;
                    foreach (var mat in innerInstMats)
                    {
                        yield return mat;
                    }
                }
                else
                {
                    // this is just a plain old material, so it maps to a single updater
                    yield return PartInstanceDataModel.Material;
                }
            }
        }

        #region Event Handling
        private void PartInstanceDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Calls from another thread re-invoke this handler synchronously on the dispatcher,
            // and only that dispatched call does the work.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new EventHandler<PropertyChangedEventArgs>(PartInstanceDataModel_PropertyChanged), new object[] { sender, e });
                return;
            }

            if (e.PropertyName == "Material")
            {
                // This is very evil, recreating all the materials any time any material changes.  The material object should probably just take responsibility for
                // updating the underlying renderData when the material itself detects it has been changed. 
                List<DecalDataModel> decalList = new List<DecalDataModel>();
                List<IPartInstanceDataModel> partList = new List<IPartInstanceDataModel>();
                // First() throws if the document has no view context; the camera and decals come
                // from the first one found.
                var animCurrents = documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First().Get<IAnimationCurrents>();

                // Decals are detached whenever the old or the new material is multi-layer, because
                // the layer updaters they sit on may be destroyed or recreated.
                if (PartInstanceDataModel.Material?.Material is MultiLayerRuntimeMaterial || prevMaterial?.Material is MultiLayerRuntimeMaterial)
                {
                    // disconnect ALL decals in preparation for tearing down the material map, then reconnect them once we've updated the second material maps
                    foreach (DecalDataModel decal in animCurrents.CurrentModelSet.Decals)
                    {
                        // partList and decalList stay parallel, so each decal's part is restored
                        // by the same index.
                        partList.Add(decal.Part);
                        decal.Part = null;
                        decalList.Add(decal);
                    }
                }

                var cameraModel = animCurrents.CurrentCamera;

                // The rebuild runs inside a transaction that is disposed once the stack is
                // updated.
                using (var trans = PushTransaction())
                {
                    UpdateMaterialStack(trans, cameraModel);
                }

                // Moves the material subscription to the new material so its own changes keep
                // triggering rebuilds.
                HookMaterial(PartInstanceDataModel.Material);

                if (PartInstanceDataModel.Material?.Material is MultiLayerRuntimeMaterial || prevMaterial?.Material is MultiLayerRuntimeMaterial)
                {
                    // NOW reconnect all the decals
                    foreach (DecalDataModel decal in decalList)
                    {
                        // Restores the part each decal had before detaching, after the new layer
                        // updaters exist.
                        decal.Part = partList.ElementAt(decalList.IndexOf(decal));
                    }
                }

                // Recorded only after reconnection, so the next change compares against this
                // material.
                prevMaterial = PartInstanceDataModel.Material;
            }
        }

        /// <summary>
        /// Rebuilds when the hooked material's own "Material" property changes, without a camera
        /// and without detaching decals.
        /// </summary>
        private void hookedMaterial_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new EventHandler<PropertyChangedEventArgs>(hookedMaterial_PropertyChanged), new object[] { sender, e });
                return;
            }

            if (e.PropertyName == "Material")
            {
                using (var trans = PushTransaction())
                {
                    UpdateMaterialStack(trans, null);
                }
            }
        }
        #endregion

        public override void StartMapping()
        {
            // A repeat call returns early, so updaters are not started twice and handlers are not
            // subscribed twice.
            if (IsMapping)
                return;

            IsMapping = true;

            foreach (var updater in partUpdaters)
            {
                updater.StartMapping();
            }

            PartInstanceDataModel.PropertyChanged += PartInstanceDataModel_PropertyChanged;
            // Material changes are only observed from here on; before StartMapping the stack is
            // rebuilt only by Initialize.
            HookMaterial(PartInstanceDataModel.Material);
        }

        /// <summary>
        /// A repeat call with the same reference does nothing; otherwise the old subscription is
        /// removed before the new one is added, so at most one material is hooked.
        /// </summary>
        private void HookMaterial(IInventoryMaterialDataModel material)
        {
            if (hookedMaterial == material)
                return;

            if (hookedMaterial != null)
                hookedMaterial.PropertyChanged -= hookedMaterial_PropertyChanged;

            hookedMaterial = material;

            if (hookedMaterial != null)
                hookedMaterial.PropertyChanged += hookedMaterial_PropertyChanged;
        }
        
        public override void CeaseMapping()
        {
            // A repeat call returns early, so the handlers are not removed twice.
            if (!IsMapping)
                return;

            foreach (var updater in partUpdaters)
            {
                updater.CeaseMapping();
            }

            PartInstanceDataModel.PropertyChanged -= PartInstanceDataModel_PropertyChanged;
            if (hookedMaterial != null)
            {
                hookedMaterial.PropertyChanged -= hookedMaterial_PropertyChanged;
                hookedMaterial = null;
            }
            IsMapping = false;
        }

        /// <summary>
        /// Leaves exactly one updater at index 0, with instancing allowed, rendering the part's
        /// material, and destroys the rest from the end.
        /// </summary>
        private void HandleMultiLayerFallback(ITransactionApi trans, ICameraDataModel camera = null)
        {
            if (partUpdaters.Count == 0)
            {
                CreatePartMapUpdater(PartInstanceDataModel.Material, 0, trans, true, camera);
            }
            else
            {
                partUpdaters[0].UpdateMaterial(PartInstanceDataModel.Material, trans, camera, false);
            }

            for (int i = (partUpdaters.Count - 1); i > 0; --i)
            {
                partUpdaters[i].Destroy(trans);
                partUpdaters.RemoveAt(i);
            }
        }

        public override void Destroy(ITransactionApi trans)
        {
            // Mapping stops first so no change event rebuilds the stack during teardown.
            CeaseMapping();

            foreach (var updater in partUpdaters)
            {
                updater.Destroy(trans);
            }
            // The list is emptied so a later rebuild starts with no updaters.
            partUpdaters.Clear();
        }
    }
}
