namespace Daldarix.Common.DataModel.Manipulate
{
	using Project;
	using Interfaces;
	using DataModels;
	using Manage;
	using Microsoft.Practices.ObjectBuilder;
	using Daldarix.Common.Interfaces.Draw;
	using Daldarix.Common.Interfaces.Asset;

	/// <summary>
	/// 	This class updates "live" <see cref="IMeshWrapper"/>s.
	/// 	Here's why:  Part data models can hold mesh settings and mesh operations.
	/// 	When these parameters change in the data model, we do not want to have to create new IMeshWrapper instances to update
	/// 	these mesh settings and mesh operations in the render engine.  (This mechanism maintains a running instance of a renderer, specific 
	/// 	to a [set of] configuration(s).)
	/// 	The answer to being able to tweak those parameters, is to listen for data model changes (notice "IPM" and "AdvancedCollection" resolving to their actual types)
	/// 	and push those changes down to the running engine through the related IMeshWrapper.
	/// </summary>
	public class MeshAssetUpdater :
		IBuilderAware
	{
		private readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;
		private readonly IChanges changes;

		/// <summary>
		///	Instantiate one of these <see cref="MeshAssetUpdater"/>.
		/// </summary>
		/// <param name="projectPackageDataStoreProvider">The project package data store provider.</param>
		/// <param name="changes">The changes.</param>
		public MeshAssetUpdater(IProjectPackageDataStoreProvider projectPackageDataStoreProvider, IChanges changes)
		{
			this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
			this.changes = changes;
		}

		/// <summary>
		///	Turn Dependency Injection into something we can test, BUILD UP!  Can be used as a constructor when DI is not available.
		/// </summary>
		/// <param name="id">The identifier supplied by the builder; not used.</param>
		public void OnBuiltUp(string id)
		{
			// Subscribing here rather than in the constructor means no updates arrive until the
			// builder calls OnBuiltUp; OnTearingDown must run to unsubscribe, or the handler stays
			// attached to changes.
			changes.PropertyChanged += changes_PropertyChanged;
		}

		private void changes_PropertyChanged(object sender, DataModelPropertyChangedEventArgs e)
		{
			// Handle MeshSettings
			if (e.DataModel is IInventoryPartDataModel && e.PropertyName == nameof(IInventoryPartDataModel.MeshSettings))
			{
				IInventoryPartDataModel partDm = (IInventoryPartDataModel)e.DataModel;

				// Parts with no loaded wrapper are skipped, because only meshes already in the
				// store have a live engine object to update.
				if (!projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(partDm))
					return; // Project Doesn't have it.  Won't need live updates

				// The stored value is cast to IMeshWrapper, so every entry for an inventory part
				// must be a mesh wrapper or this throws.
				IMeshWrapper wrapper = (IMeshWrapper)projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(partDm); // Project has it.  Push updates
				if (wrapper != null)
				{
					wrapper.ApplyMeshSettings(partDm.MeshSettings);
					// The wrapper is written back after changing it so the store registers the
					// update.
					projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(partDm, wrapper);
				}
			}
			// Handle MeshOperations
			else if (e.DataModel is IInventoryPartDataModel && e.PropertyName == nameof(IInventoryPartDataModel.MeshOperations))
			{
				IInventoryPartDataModel partDm = (IInventoryPartDataModel)e.DataModel;
				if (partDm.MeshOperations == null)
				{
					// A null MeshOperations is ignored and the wrapper keeps its previous
					// operations; MeshSettings has no such check.
					return; // nulls aren't valid!
				}

				if (!projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(partDm))
					return; // Project Doesn't have it.  Won't need live updates

				IMeshWrapper wrapper = (IMeshWrapper)projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(partDm); // Project has it.  Push updates
				if (wrapper != null)
				{
					wrapper.ApplyMeshOperations(partDm.MeshOperations);
					projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(partDm, wrapper);
				}
			}
		}

		/// <summary>
		///	Turn Dependency Injection into something we can test, TEAR DOWN!  Can be used as a destructor when DI is not available.
		/// </summary>
		public void OnTearingDown()
		{
			changes.PropertyChanged -= changes_PropertyChanged;
		}
	}
}
