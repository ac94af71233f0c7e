/*
 * Keeps a renderer-side part record in step with a part instance, its inventory part, its model
 * instance and its material. Initialize stores the models, builds and starts a material map
 * updater, finds the transform updater for the instance and gets a part map data object from the
 * context to create the renderer data. StartMapping subscribes to property changes on the model
 * and part instances, to asset updates and to a visibility watcher. Each handler pushes its own
 * transaction to refresh visibility, mesh offset, corner rounding, material or mesh. Mesh rebuilds
 * and displacement changes are queued through the delayed batch operator, keyed by the part's
 * object name; CeaseMapping removes the subscriptions and Destroy also tears down the material
 * updaters and the part data.
 */
namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
	using System;
	using System.ComponentModel;

	using Daldarix.Common.Base;
	using Daldarix.Common.Base.General;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.DataModel.Interfaces;
	using Daldarix.Common.DataModel.TransformHierarchy;
	using Daldarix.Common.Interfaces.DataStore;
	using Daldarix.Common.Interfaces.Raytrace;
	using Daldarix.Common.Interfaces.System;
	using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

    /// <summary>
    /// Maps a <see cref="IPartInstanceDataModel"/> and its <see cref="IInventoryPartDataModel"/> to a PartData as used in RendererWrappersSdk.
    /// This involves owning a MaterialMapper instance also.
    /// </summary>
    public class PartMapUpdater : ANodeMapUpdater, IPartMapUpdater
	{
		#region Fields
		private readonly IAnimationAssetAccessor animationAssetAccessor;
		private readonly IDocumentMapUpdater documentMapUpdater;
		private readonly IDocumentMapper documentMapper;
		private readonly IDelayedBatchOperator delayedBatchOperator;
		private readonly IContext context;
		private readonly IUserSettings userSettings;
		/// <summary>
		/// Stays null until Initialize runs with a non-null part instance, and Destroy sets it back
		/// to null; most handlers and StartMapping return early while it is null.
		/// </summary>
		private IPartMapData partData;
		// cache this so we don't have to fetch it constantly
		private ITransformMapUpdater transformMapUpdater;

		/// <summary>
		/// The updater whose material is normally assigned to the part; tempMaterial holds a
		/// substitute built by SubstituteMaterialTemporarily. UpdateMaterial and Destroy destroy
		/// both and clear the references.
		/// </summary>
		private IMaterialMapUpdater currentMaterial;
		private IMaterialMapUpdater tempMaterial;

		private PartVisibilityWatcher partVisibilityWatcher;

		/// <summary>
		/// Set by Initialize and passed to CreateData; the public AllowMeshInstancing property is a
		/// separate value.
		/// </summary>
		private bool _allowMeshInstancing;
		#endregion

		#region Constructors and Destructors

		public PartMapUpdater(ITransactor transactor, 
			IUniqueNamer uniqueNamer,
			IAnimationAssetAccessor animationAssetAccessor,
			IDocumentMapUpdater documentMapUpdater,
			IContext context,
			IDocumentMapper documentMapper,
			IDelayedBatchOperator delayedBatchOperator,
			IUserSettings userSettings) : base(transactor, uniqueNamer)
		{
			this.context = context;
			this.delayedBatchOperator = delayedBatchOperator;
			this.documentMapper = documentMapper;
			this.documentMapUpdater = documentMapUpdater;
			this.animationAssetAccessor = animationAssetAccessor;
			this.userSettings = userSettings;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Handle to the IInventoryPartDataModel associated with this PartMapUpater.
		/// </summary>
		public IInventoryPartDataModel InventoryPartDataModel { get; private set; }

        /// <summary>
        /// Handle to the IPartInstanceDataModel associated with this PartMapUpater.
        /// </summary>
        public IPartInstanceDataModel PartInstanceDataModel { get; private set; }

        /// <summary>
        /// Handle to the IInventoryMaterialDataModel associated with this PartMapUpater.
        /// </summary>
        public IInventoryMaterialDataModel MaterialDataModel { get; private set; }

        /// <summary>
        /// Handle to the IModelInstanceDataModel associated with this PartMapUpater.
        /// </summary>
        public IModelInstanceDataModel ModelInstanceDataModel { get; private set; }

		public bool AllowMeshInstancing { get; set; }

		public float MeshNormalOffset { get; private set; }
		#endregion

		#region IPartMapper members
		/// <summary>
		/// The models are stored before the null check, so a null part instance leaves the
		/// properties set but partData null. The material is built first because its MaterialData
		/// goes into CreateData, along with the transform updater's group name.
		/// </summary>
		public void Initialize(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart, IModelInstanceDataModel modelInstance, IInventoryMaterialDataModel material, float meshNormalOffset, ITransactionApi transaction, bool allowInstancing = true, ICameraDataModel camera = null)
		{
			this.InventoryPartDataModel = inventoryPart;
			this.PartInstanceDataModel = partInstance;
			this.ModelInstanceDataModel = modelInstance;
			this.MaterialDataModel = material;

			this.MeshNormalOffset = meshNormalOffset;

			_allowMeshInstancing = allowInstancing;
   
            if (this.PartInstanceDataModel == null)
			{
				return;
			}

			this.ConstructCurrentMaterial(transaction, camera);
			this.transformMapUpdater = this.documentMapUpdater.FindTransformMapUpdater(this.PartInstanceDataModel);
			this.partData = this.context.Get<IPartMapData>();
			this.partData.CreateData(this.PartInstanceDataModel, this.InventoryPartDataModel, this.ModelInstanceDataModel, this.currentMaterial.MaterialData, this.MeshNormalOffset, this.transformMapUpdater.TransformGroupName, transaction, _allowMeshInstancing);
			if (currentMaterial != null)
				partData.SetDisplacability(currentMaterial.IsDisplaced, transaction);
		}

		/// <summary>
		/// Returns without change when there is no part data or the material is the same reference,
		/// unless forceUpdate is set. The old updater's events are unhooked before it is destroyed
		/// and the new one is hooked afterwards, but only while mapping. Destroying tempMaterial
		/// here also drops any temporary substitution.
		/// </summary>
		public void UpdateMaterial(IInventoryMaterialDataModel material, ITransactionApi transaction, ICameraDataModel camera = null, bool forceUpdate = false)
		{
			if (this.partData == null || this.MaterialDataModel == material)
			{
				if (!forceUpdate)
					return;
			}

			this.MaterialDataModel = material;

			if (this.IsMapping)
			{
				this.UnhookMaterialMap();
			}

			this.currentMaterial?.Destroy(transaction);
			this.tempMaterial?.Destroy(transaction);
			this.currentMaterial = null;
			this.tempMaterial = null;

			// Rebuilds from the MaterialDataModel just stored, and starts the new updater's
			// mapping.
			this.ConstructCurrentMaterial(transaction, camera);

			if (this.currentMaterial != null)
			{
				this.partData.AssignMaterial(this.currentMaterial.MaterialData, transaction);
				this.partData.SetDisplacability(this.currentMaterial.IsDisplaced, transaction);
			}
			else
			{
				this.partData.AssignMaterial(null, transaction);
				this.partData.SetDisplacability(false, transaction);
			}

			if (this.IsMapping)
			{
				this.HookMaterialMapper();
			}
		}
		
		/// <summary>
		/// Destroys any earlier substitute first. Only when the camera's toon shading colour
		/// override is checked is a new updater built, from the stored MaterialDataModel and this
		/// camera, and unlike ConstructCurrentMaterial it is not started. Otherwise the current
		/// material is assigned again.
		/// </summary>
		public void SubstituteMaterialTemporarily(IInventoryMaterialDataModel material, ITransactionApi transaction, ICameraDataModel camera)
		{
			this.tempMaterial?.Destroy(transaction);
			if (camera.ToonShadingColorOverrideChecked)
			{
				this.tempMaterial = new MaterialMapUpdater(this.Transactor, this.UniqueNamer, this.documentMapper, this.context, this.delayedBatchOperator, this.animationAssetAccessor, this.userSettings);
				this.tempMaterial.Initialize(this.MaterialDataModel, this.PartInstanceDataModel, true, transaction, false, false, camera);
			}

			var tMap = camera.ToonShadingColorOverrideChecked ? this.tempMaterial : this.currentMaterial;

			this.partData.AssignMaterial(tMap.MaterialData, transaction);
			this.partData.SetDisplacability(tMap.IsDisplaced, transaction);
		}

		/// <summary>
		/// Overload for callers without a transaction; it pushes its own and passes no camera.
		/// </summary>
		public void UpdateMaterial(IInventoryMaterialDataModel material, bool forceUpdate = false)
		{
			using (var transaction = this.PushTransaction())
			{
				this.UpdateMaterial(material, transaction, null, forceUpdate);
			}
		}
		/// <summary>
		/// Overwrites currentMaterial without destroying it, so callers destroy the previous
		/// updater first, as UpdateMaterial does.
		/// </summary>
		private void ConstructCurrentMaterial(ITransactionApi transaction, ICameraDataModel camera = null)
		{
			this.currentMaterial = new MaterialMapUpdater(this.Transactor, this.UniqueNamer, this.documentMapper, this.context, this.delayedBatchOperator, this.animationAssetAccessor, this.userSettings);
			this.currentMaterial.Initialize(this.MaterialDataModel, this.PartInstanceDataModel, true, transaction, false, false, camera);
			this.currentMaterial.StartMapping();
		}

		/// <summary>
		/// The decal methods forward the name to the part data, so they need a prior Initialize
		/// with a non-null part instance.
		/// </summary>
		public void AddDecal(string decalname)
		{
			this.partData.AddDecal(decalname);
		}

		public void RemoveDecal(string decalname)
		{
			this.partData.RemoveDecal(decalname);
		}

		public void HideDecal(string decalname)
		{
			this.partData.HideDecal(decalname);
		}

		public void ShowDecal(string decalname)
		{
			this.partData.ShowDecal(decalname);
		}
		#endregion

		#region Event Handling

		private void ModelInstanceNode_ModelInstancePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.ModelInstancePropertyChanged(sender, e);
		}

		/// <summary>
		/// Raised by the watcher created in StartMapping; visibility is recomputed in a fresh
		/// transaction.
		/// </summary>
		private void PartVisibilityWatcherOnVisibilityResolvedChanged(object sender, EventArgs eventArgs)
		{
			using (var transaction = this.PushTransaction())
			{
				this.partData.UpdateVisibility(transaction);
			}
		}

		private void ModelInstancePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.partData == null)
			{
				return;
			}

			// Only these three property names affect visibility; other model instance changes are
			// ignored.
			if (e.PropertyName == "Active" || e.PropertyName == "Enabled" || e.PropertyName == "ShowInEnvironmentPassesOnly")
			{
				using (var transaction = this.PushTransaction())
				{
					this.partData.UpdateVisibility(transaction);
				}
			}
		}

		private void PartInstanceNode_PartInstancePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.PartInstancePropertyChanged(sender, e);
		}

		private void PartInstancePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.partData == null)
			{
				return;
			}

			if (e.PropertyName == "MeshOffset")
			{
				using (var transaction = this.PushTransaction())
				{
					this.partData.RebuildMeshOffset(transaction);
				}
			}
			else if (e.PropertyName == "InventoryPart")
			{
				// The new inventory part is read from the part instance, not from the event. The
				// rebuild is queued rather than run now. For an object named "Part1" the key is
				// "Part1_rebuild", the same key AssetUpdated uses.
				this.InventoryPartDataModel = this.PartInstanceDataModel.InventoryPart;

				this.partData.PartDataModel = this.InventoryPartDataModel;

				this.delayedBatchOperator.Invoke($"{this.partData.ObjectName}_rebuild", this.DoRebuildMesh);
			}
			else if (e.PropertyName == "IsShadowCatcher" ||
			         e.PropertyName == "ShadowCatcherIntensity" || 
					 e.PropertyName == "ShadowCatcherReflection" ||
					 e.PropertyName == "ShadowCatcherRoughness")
			{
				// The transaction declared with using var stays open to the end of this block. The
				// forced material update therefore pushes its own transaction inside it, and the
				// force makes the rebuild happen even though the material reference is unchanged.
				using var transaction = this.PushTransaction();
				this.partData.UpdateVisibility(transaction);
				this.UpdateMaterial(this.PartInstanceDataModel.Material, true);
			}
			else if (e.PropertyName == "CornerRounding")
			{
				using var transaction = this.PushTransaction();
				this.partData.UpdateCornerRounding(transaction);
            }

		}

		private void projectAssetManager_AssetWrapperUpdated(object sender, DataStoreEventArgs<IAssetHandleDataModel> e)
		{
			// Only updates whose key is the same object as this part's inventory part are handled;
			// a null inventory part ignores every update.
			if (this.InventoryPartDataModel == null || e.Key != this.InventoryPartDataModel)
			{
				return;
			}

			this.AssetUpdated(e);
		}

		private void AssetUpdated(DataStoreEventArgs<IAssetHandleDataModel> e)
		{
			if (e.Key == this.InventoryPartDataModel)
			{
				this.delayedBatchOperator.Invoke($"{this.partData.ObjectName}_rebuild", this.DoRebuildMesh);
			}
		}

		/// <summary>
		/// Runs later through the batch operator, so the part data may have been destroyed by then;
		/// the null-conditional call skips the rebuild in that case.
		/// </summary>
		private void DoRebuildMesh()
		{
			using (var transaction = this.PushTransaction())
			{
				this.partData?.RebuildMesh(transaction);
			}
		}
		#endregion

		#region Mapping Methods

		/// <summary>
		/// Does nothing if already mapping or if Initialize produced no part data. Material events
		/// are hooked before the flag is set and the model subscriptions are made.
		/// </summary>
		public override void StartMapping()
		{
			if (this.IsMapping)
			{
				return;
			}

			if (this.partData == null)
			{
				return;
			}

			this.HookMaterialMapper();
			
			this.IsMapping = true;

			this.ModelInstanceDataModel.PropertyChanged += this.ModelInstanceNode_ModelInstancePropertyChanged;
			this.PartInstanceDataModel.PropertyChanged += this.PartInstanceNode_PartInstancePropertyChanged;
			
			this.animationAssetAccessor.ItemUpdated += this.projectAssetManager_AssetWrapperUpdated;

			// A new visibility watcher is created each time mapping starts. CeaseMapping detaches
			// from it, releases it and drops the reference; Dispose releases it only while it is still
			// referenced.
			this.partVisibilityWatcher = new PartVisibilityWatcher(this.PartInstanceDataModel);
			this.partVisibilityWatcher.VisibilityResolvedChanged += this.PartVisibilityWatcherOnVisibilityResolvedChanged;
		}

		/// <summary>
		/// Attaches to the current updater only; UpdateMaterial calls it again after replacing that
		/// updater.
		/// </summary>
		public void HookMaterialMapper()
		{
			if (this.currentMaterial != null)
			{
				this.currentMaterial.RequiresModelUpdate += this.currentMaterial_RequiresModelUpdate;
				this.currentMaterial.IsDisplacedChanged += this.currentMaterial_IsDisplacedChanged;
			}
		}

		private void currentMaterial_IsDisplacedChanged(object sender, EventArgs e)
		{
			// Deferred with a key built from the object name; DoDisplaceChanged re-checks state
			// when it finally runs.
			this.delayedBatchOperator.Invoke($"updatepartdisplacementability for {this.partData.ObjectName}", this.DoDisplaceChanged);
		}

		private void DoDisplaceChanged()
		{
			// Part data or material may be gone by the time the queued call runs.
			if (this.partData == null || this.currentMaterial == null)
			{
				return;
			}

			using var transaction = this.PushTransaction();
			this.partData.SetDisplacability(this.currentMaterial.IsDisplaced, transaction);
		}

		private void UnhookMaterialMap()
		{
			if (this.currentMaterial != null)
			{
				this.currentMaterial.RequiresModelUpdate -= this.currentMaterial_RequiresModelUpdate;
				this.currentMaterial.IsDisplacedChanged -= this.currentMaterial_IsDisplacedChanged;
			}
		}

		private void currentMaterial_RequiresModelUpdate(object sender, EventArgs e)
		{
			using (var transaction = this.PushTransaction())
			{
				// The renderer API details choose the path: when parts assign material per
				// instance only the instance material is rebuilt, otherwise the whole mesh is
				// rebuilt.
				if (this.Transactor.Api.Details.PartsAssignMaterialToInstance)
					this.partData.RebuildInstanceMaterial(transaction);
				else
					this.partData.RebuildMesh(transaction);
			}
		}

		/// <summary>
		/// Undoes StartMapping, returning early under the same two conditions, so it is a no-op
		/// when not mapping or without part data.
		/// </summary>
		public override void CeaseMapping()
		{
			if (!this.IsMapping)
			{
				return;
			}

			if (this.partData == null)
			{
				return;
			}

			this.UnhookMaterialMap();
			if (this.partVisibilityWatcher != null)
			{
				this.partVisibilityWatcher.VisibilityResolvedChanged -= this.PartVisibilityWatcherOnVisibilityResolvedChanged;
				this.partVisibilityWatcher.Dispose();
				this.partVisibilityWatcher = null;
			}

			this.IsMapping = false;

			this.ModelInstanceDataModel.PropertyChanged -= this.ModelInstanceNode_ModelInstancePropertyChanged;
			this.PartInstanceDataModel.PropertyChanged -= this.PartInstanceNode_PartInstancePropertyChanged;
			
			this.animationAssetAccessor.ItemUpdated -= this.projectAssetManager_AssetWrapperUpdated;
		}

		/// <summary>
		/// Mapping stops first so no handler fires against objects being destroyed. The material
		/// updaters are destroyed even when there is no part data; the part data is destroyed last.
		/// </summary>
		public override void Destroy(ITransactionApi trans)
		{
			this.CeaseMapping();

			this.currentMaterial?.Destroy(trans);
			this.tempMaterial?.Destroy(trans);
			this.currentMaterial = null;
			this.tempMaterial = null;

			if (this.partData == null)
			{
				return;
			}

			this.partData.Destroy(trans);
			this.partData = null;
		}
		#endregion

		#region IDisposable Support
		// To detect redundant calls
		private bool _disposedValue = false;

		/// <summary>
		/// Releases only the visibility watcher; part data and material updaters need Destroy with
		/// a transaction. The flag makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					this.partVisibilityWatcher?.Dispose();
				}

				_disposedValue = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

	}
}
