/*
 * Keeps a renderer-side part object (IPartMapData) in step with one part instance in the data
 * model. Initialize stores the models, builds a MaterialMapUpdater for the part's material, looks
 * up the transform updater for the instance and has partData create the part under that transform
 * group. StartMapping subscribes to property changes, asset updates, material events and a
 * visibility watcher, and CeaseMapping removes those subscriptions. The handlers open a
 * transaction and call partData to update visibility, mesh offset or material, or to rebuild. Mesh
 * rebuilds and displacement changes are queued through delayedBatchOperator under keys built from
 * the part's object name.
 */
using System;
using LANLETRA.ProRender.Visualize.Api;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// Uses the base class for the IsMapping flag, the Transactor and UniqueNamer given to it, and
    /// PushTransaction, which each handler here uses to open the transaction it passes to partData.
    /// </summary>
    public class PartMapUpdater : ANodeMapUpdater, IPartMapUpdater
    {
        #region private data

        private readonly IAnimationAssetAccessor animationAssetAccessor;

        private readonly IDocumentMapUpdater documentMapUpdater;

        private readonly IDocumentMapper documentMapper;
        private readonly IDelayedBatchOperator delayedBatchOperator;

        private readonly IContext context;

        private readonly IUserSettings userSettings;

        /// <summary>
        /// Null until Initialize runs with a non-null part instance, and null again after Destroy;
        /// many methods here return early while it is null.
        /// </summary>
        private IPartMapData partData;

        private ITransformMapUpdater transformMapUpdater;

        /// <summary>
        /// Material updater owned by this part: created in ConstructCurrentMaterial, destroyed and
        /// replaced in UpdateMaterial, and destroyed in Destroy.
        /// </summary>
        private IMaterialMapUpdater currentMaterial;

        /// <summary>
        /// Exists only while mapping: created in StartMapping, then unsubscribed, disposed and
        /// cleared in CeaseMapping.
        /// </summary>
        private PartVisibilityWatcher partVisibilityWatcher;

        /// <summary>
        /// Taken from Initialize's allowInstancing argument and passed on to partData.CreateData.
        /// </summary>
        private bool _allowMeshInstancing;
        #endregion

        #region constructors
        public PartMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IAnimationAssetAccessor animationAssetAccessor, IDocumentMapUpdater documentMapUpdater, IContext context, IDocumentMapper documentMapper, IDelayedBatchOperator delayedBatchOperator, IUserSettings userSettings)
            : base(transactor, uniqueNamer)
        {
            this.context = context;
            this.delayedBatchOperator = delayedBatchOperator;
            this.documentMapper = documentMapper;
            this.documentMapUpdater = documentMapUpdater;
            this.animationAssetAccessor = animationAssetAccessor;
            this.userSettings = userSettings;
        }
        #endregion

        #region public properties

        public IInventoryPartDataModel PartDataModel { get; private set; }

        public IPartInstanceDataModel PartInstanceDataModel { get; private set; }

        public IInventoryMaterialDataModel MaterialDataModel { get; private set; }

        public IModelInstanceDataModel ModelInstanceDataModel { get; private set; }

        public bool AllowMeshInstancing { get; set; }

        public float MeshNormalOffset { get; private set; }

        #endregion

        /// <summary>
        /// With a null part instance this returns right after storing the models, so partData stays
        /// null and StartMapping, UpdateMaterial and CeaseMapping then do nothing.
        /// </summary>
        public void Initialize(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart, IModelInstanceDataModel modelInstance, IInventoryMaterialDataModel material, float meshNormalOffset, ITransactionApi transaction, bool allowInstancing = true)
        {
            PartDataModel = inventoryPart;
            PartInstanceDataModel = partInstance;
            ModelInstanceDataModel = modelInstance;
            MaterialDataModel = material;
            MeshNormalOffset = meshNormalOffset;
            _allowMeshInstancing = allowInstancing;

            if (PartInstanceDataModel == null)
            {
                return;
            }

            // Must come before CreateData, which takes the new updater's MaterialData.
            ConstructCurrentMaterial(transaction);

            // Its TransformGroupName tells CreateData which transform group the part goes under.
            transformMapUpdater = documentMapUpdater.FindTransformMapUpdater(PartInstanceDataModel);

            // Obtained from the context rather than constructed here.
            partData = context.Get<IPartMapData>();

            partData.CreateData(PartInstanceDataModel, PartDataModel, ModelInstanceDataModel, currentMaterial.MaterialData, 
                MeshNormalOffset, transformMapUpdater.TransformGroupName, transaction, _allowMeshInstancing);

            if (currentMaterial != null)
            {
                partData.SetDisplacability(currentMaterial.IsDisplaced, transaction);
            }
        }
    
        /// <summary>
        /// Returns early if partData is missing or the material is the same reference; otherwise
        /// swaps in a new material updater and passes its material data and displacement state to
        /// partData.
        /// </summary>
        public void UpdateMaterial(IInventoryMaterialDataModel material, ITransactionApi transaction)
        {
            if (partData == null)
            {
                return;
            }

            if (MaterialDataModel == material)
            {
                // no updates necessary
                return;
            }

            MaterialDataModel = material;

            // Unhooking before Destroy keeps events from the old updater from reaching this part's
            // handlers.
            if (IsMapping)
            {
                UnhookMaterialMap();
            }

            if (currentMaterial != null)
            {
                currentMaterial.Destroy(transaction);
            }

            currentMaterial = null;

            ConstructCurrentMaterial(transaction);

            if (currentMaterial != null)
            {
                partData.AssignMaterial(currentMaterial.MaterialData, transaction);
                partData.SetDisplacability(currentMaterial.IsDisplaced, transaction);
            }
            else
            {
                partData.AssignMaterial(null, transaction);
                partData.SetDisplacability(false, transaction);
            }

            // Rehooking only while mapping matches StartMapping, which hooks the material itself.
            if (IsMapping)
            {
                HookMaterialMapper();
            }
        }

        /// <summary>
        /// Same as the overload above but opens and disposes its own transaction.
        /// </summary>
        public void UpdateMaterial(IInventoryMaterialDataModel material)
        {
            using (ITransactionApi transaction = PushTransaction())
            {
                UpdateMaterial(material, transaction);
            }

        }

        /// <summary>
        /// Assigns a new started updater for MaterialDataModel over currentMaterial, so callers
        /// destroy any previous one first, as UpdateMaterial does.
        /// </summary>
        private void ConstructCurrentMaterial(ITransactionApi transaction)
        {
            currentMaterial = new MaterialMapUpdater(Transactor, UniqueNamer, documentMapper, context, delayedBatchOperator, animationAssetAccessor, userSettings);
            currentMaterial.Initialize(MaterialDataModel, PartInstanceDataModel, true, transaction, false, false);
            currentMaterial.StartMapping();
        }

        #region RPRVis specific

        /// <summary>
        /// The decal methods forward the name to partData with no null check, so call them only
        /// after Initialize with a part instance and before Destroy.
        /// </summary>
        public void AddDecal(string decalname)
        {
            // RPR Specific:
            partData.AddDecal(decalname);
        }

        public void RemoveDecal(string decalname)
        {
            partData.RemoveDecal(decalname);
        }

        public void HideDecal(string decalname)
        {
            partData.HideDecal(decalname);
        }

        public void ShowDecal(string decalname)
        {
            partData.ShowDecal(decalname);
        }

        #endregion
        
        #region event handlers
        private void ModelInstanceNode_ModelInstancePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ModelInstancePropertyChanged(sender, e);
        }

        /// <summary>
        /// Raised by the watcher when resolved visibility changes; partData recomputes visibility
        /// in its own transaction.
        /// </summary>
        private void PartVisibilityWatcherOnVisibilityResolvedChanged(object sender, EventArgs eventArgs)
        {
            using (var transaction = PushTransaction())
            {
                partData.UpdateVisibility(transaction);
            }
        }

        // Updates visibility
        private void ModelInstancePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (partData == null) return;
            // Only these three model instance properties affect the part's visibility; other
            // changes are ignored.
            if (e.PropertyName == "Active" || e.PropertyName == "Enabled" || e.PropertyName == "ShowInEnvironmentPassesOnly")
            {
                using (ITransactionApi transaction = PushTransaction())
                {
                    partData.UpdateVisibility(transaction);
                }
            }
        }

        private void PartInstanceNode_PartInstancePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PartInstancePropertyChanged(sender, e);
        }

        /// <summary>
        /// Dispatches by property name: visibility, mesh offset or a mesh rebuild; a "Material"
        /// change does nothing here, and other names are ignored.
        /// </summary>
        private void PartInstancePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (partData == null) return;
            if (e.PropertyName == "ShowInEnvironmentPassesOnly")
            {
                using (ITransactionApi transaction = PushTransaction())
                {
                    partData.UpdateVisibility(transaction);
                }
            }
            else if (e.PropertyName == "MeshOffset")
            {
                using (ITransactionApi transaction = PushTransaction())
                {
                    partData.RebuildMeshOffset(transaction);
                }
            }
            else if (e.PropertyName == "Material")
            {
            }
            else if (e.PropertyName == "InventoryPart")
            {
                // The new inventory part is set on both this updater and partData before the
                // rebuild is queued, so the rebuild works from the new part.
                PartDataModel = PartInstanceDataModel.InventoryPart;
                partData.PartDataModel = PartDataModel;
                // Uses the same key as AssetUpdated, so a part change and an asset update for the
                // same part share one queued rebuild.
                delayedBatchOperator.Invoke(partData.ObjectName + "_rebuild", DoRebuildMesh);
            }
        }

        /// <summary>
        /// Ignores asset updates unless the event key is this part's inventory part.
        /// </summary>
        private void projectAssetManager_AssetWrapperUpdated(object sender, Daldarix.Common.Interfaces.DataStore.DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            if (PartDataModel == null || e.Key != PartDataModel)
            {
                return;
            }

            AssetUpdated(e);
        }

        private void AssetUpdated(Daldarix.Common.Interfaces.DataStore.DataStoreEventArgs<IAssetHandleDataModel> e)
        {
            if (e.Key == PartDataModel)
            {
                delayedBatchOperator.Invoke(partData.ObjectName + "_rebuild", DoRebuildMesh);
            }
        }

        /// <summary>
        /// Runs later through the batch operator, so it checks partData again in case Destroy ran
        /// meanwhile.
        /// </summary>
        private void DoRebuildMesh()
        {
            if (partData == null) return;
            using (var transaction = PushTransaction())
            {
                partData.RebuildMesh(transaction);
            }
        }

        #endregion

        /// <summary>
        /// Returns early if already mapping or if Initialize did not create partData, so repeated
        /// calls don't subscribe twice.
        /// </summary>
        public override void StartMapping()
        {
            if (IsMapping == true)
            {
                return;
            }

            if (partData == null)
            {
                return;
            }

            HookMaterialMapper();

            IsMapping = true;

            ModelInstanceDataModel.PropertyChanged += ModelInstanceNode_ModelInstancePropertyChanged;
            PartInstanceDataModel.PropertyChanged += PartInstanceNode_PartInstancePropertyChanged;

            // Asset updates are filtered in projectAssetManager_AssetWrapperUpdated, so only this
            // part's asset triggers a rebuild.
            animationAssetAccessor.ItemUpdated += projectAssetManager_AssetWrapperUpdated;

            // A new visibility watcher is created on each start; CeaseMapping unsubscribes from,
            // releases and drops the previous one.
            partVisibilityWatcher = new PartVisibilityWatcher(PartInstanceDataModel);
            partVisibilityWatcher.VisibilityResolvedChanged += PartVisibilityWatcherOnVisibilityResolvedChanged;
        }

        /// <summary>
        /// Subscribes to the current material updater's two events; UnhookMaterialMap removes them,
        /// and calling this twice without unhooking adds each handler twice.
        /// </summary>
        public void HookMaterialMapper()
        {
            if (currentMaterial != null)
            {
                currentMaterial.RequiresModelUpdate += currentMaterial_RequiresModelUpdate;
                currentMaterial.IsDisplacedChanged += currentMaterial_IsDisplacedChanged;
            }
        }

        /// <summary>
        /// Queued rather than run at once, so a burst of displacement changes leads to one
        /// SetDisplacability call.
        /// </summary>
        void currentMaterial_IsDisplacedChanged(object sender, EventArgs e)
        {
            // The key includes this part instance's object name, so repeated displacement changes
            // for one instance batch into a single update.
            delayedBatchOperator.Invoke("updatepartdisplacementability for " + partData.ObjectName, DoDisplaceChanged);
        }

        /// <summary>
        /// Checks both fields again because Destroy or UpdateMaterial may have run before the
        /// queued call.
        /// </summary>
        private void DoDisplaceChanged()
        {
            if (partData == null || currentMaterial == null) return;
            using (ITransactionApi transaction = PushTransaction())
            {
                partData.SetDisplacability(currentMaterial.IsDisplaced, transaction);
            }
        }

        private void UnhookMaterialMap()
        {
            if (currentMaterial != null)
            {
                currentMaterial.RequiresModelUpdate -= currentMaterial_RequiresModelUpdate;
                currentMaterial.IsDisplacedChanged -= currentMaterial_IsDisplacedChanged;
            }

        }

        /// <summary>
        /// Runs at once rather than queued; with the RprVizApi renderer only the instance material
        /// is rebuilt, otherwise the whole mesh.
        /// </summary>
        void currentMaterial_RequiresModelUpdate(object sender, EventArgs e)
        {            
            using (ITransactionApi transaction = PushTransaction())
            {
                if (Transactor.Api is RprVizApi)
                {
                    partData.RebuildInstanceMaterial(transaction);
                }
                else
                {
                    partData.RebuildMesh(transaction);
                }
            }
        }
        /// <summary>
        /// Reverses StartMapping; returns early if not mapping or if partData is null.
        /// </summary>
        public override void CeaseMapping()
        {
            if (IsMapping == false)
            {
                return;
            }

            if (partData == null)
            {
                return;
            }

            // Material handlers are removed first, so only the currently hooked updater is
            // affected.
            UnhookMaterialMap();

            if (partVisibilityWatcher != null)
            {
                partVisibilityWatcher.VisibilityResolvedChanged -= PartVisibilityWatcherOnVisibilityResolvedChanged;
                partVisibilityWatcher.Dispose();
                partVisibilityWatcher = null;
            }

            // Cleared before detaching the model events; these handlers read partData, not
            // IsMapping.
            IsMapping = false;

            ModelInstanceDataModel.PropertyChanged -= ModelInstanceNode_ModelInstancePropertyChanged;
            PartInstanceDataModel.PropertyChanged -= PartInstanceNode_PartInstancePropertyChanged;

            animationAssetAccessor.ItemUpdated -= projectAssetManager_AssetWrapperUpdated;
        }

        /// <summary>
        /// Ceases mapping first so no handler fires on destroyed data, then destroys the part data
        /// and its material updater; a second call returns once partData is null.
        /// </summary>
        public override void Destroy(ITransactionApi neuray)
        {
            CeaseMapping();

            if (partData == null)
            {
                return;
            }

            partData.Destroy(neuray);
            partData = null;

            if (currentMaterial != null)
            {
                currentMaterial.Destroy(neuray);
                currentMaterial = null;
            }
        }
    }

}
