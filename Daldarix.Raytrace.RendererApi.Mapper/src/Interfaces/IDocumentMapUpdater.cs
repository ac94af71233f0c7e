namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using System.Collections.Generic;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Provides a mechanism to strongly couple data model observation to DataModel/Api representation.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IDocumentMapUpdater
	{
		/// <summary>
		/// Provides all current map updaters.
		/// </summary>
		ICollection<INodeMapUpdater> AllUpdaters { get; }

        /// <summary>
        /// returns the name of the triangle mesh object that this part instance is linked to.
        /// </summary>
        string FindTriangleMeshForPartInstance(IInventoryPartDataModel inventoryPartDataModel);

        /// <summary>
        /// Records the name of the triangle mesh object built for the given inventory part. It is
        /// the write side of FindTriangleMeshForPartInstance above, which takes the same
        /// IInventoryPartDataModel as its key and returns this mesh object name. Both members are
        /// keyed by the inventory part, not by a part instance. That lets every instance of one
        /// inventory part find the same mesh object by name. This contract does not say what
        /// happens when an entry already exists for the part, when meshObjectName is null or empty,
        /// or what the lookup returns when no entry was made. Callers should not rely on either
        /// behaviour without checking the implementation.
        /// </summary>
        void CreateEntryInPartToTriangleMeshesDict(IInventoryPartDataModel inventoryPartDataModel, string meshObjectName);       

		/// <summary>
		/// provides a (probably fresh) map between a data model and it's api representation via <see cref="ITransformMapUpdater"/>.
		/// </summary>
		/// <param name="posDataModel">the datamodel associated with this api</param>
		/// <param name="instanceContainer">the container to instance this TransformMapUpdater to.</param>
		/// <param name="transaction">the transaction used to propogate changes to api</param>
		/// <returns>a <see cref="ITransformMapUpdater"/></returns>
		ITransformMapUpdater CreateTransformMapUpdater(IPositionableDataModel posDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction);

		/// <summary>
		/// Finds an existing mapping.
		/// </summary>
		/// <param name="posDataModel">the datamodel associated with this api</param>
		/// <returns>the mapper in question</returns>
		ITransformMapUpdater FindTransformMapUpdater(IPositionableDataModel posDataModel);

		/// <summary>
		/// deletes the mapper and destroys any api mappings.
		/// </summary>
		/// <param name="posDataModel">the datamodel associated with this api</param>
		/// <param name="transaction">the transaction used to propogate changes to api</param>
		void DeleteTransformMapUpdater(IPositionableDataModel posDataModel, ITransactionApi transaction);

		/// <summary>
		/// Provides a map between a data model and it's api representation via a <see cref="IPartMapMultiLayerUpdater"/>.
		/// </summary>
		/// <param name="partInstanceDataModel">The dataModel to obtain the map for.</param>
		/// <param name="transaction">the transaction used to propogate changes to api</param>
		/// <param name="camera">The camera for this map</param>
		/// <returns>The map associated with this dataModel/api.</returns>
		IPartMapMultiLayerUpdater CreatePartMapUpdater(IPartInstanceDataModel partInstanceDataModel, ITransactionApi transaction, ICameraDataModel camera = null);

		/// <summary>
		/// Finds an already Existing map
		/// </summary>
		/// <param name="partInstanceDataModel">The dataModel to obtain the map for.</param>
		/// <returns>The map associated with this dataModel/api.</returns>
		IPartMapMultiLayerUpdater FindPartMapUpdater(IPartInstanceDataModel partInstanceDataModel);

		/// <summary>
		/// Deletes the map from the document structure and destroys it at the API level
		/// </summary>
		/// <param name="partInstanceDataModel">The dataModel to obtain the map for.</param>
		/// <param name="transaction">the transaction used to propogate changes to api</param>
		/// <param name="camera">The camera for this map</param>
		void DeletePartMapUpdater(IPartInstanceDataModel partInstanceDataModel, ITransactionApi transaction, ICameraDataModel camera = null);

		/// <summary>
		/// Provides a map between a data model and it's api representation via <see cref="ILightMapUpdater"/>.
		/// </summary>
		/// <param name="lightDataModel">the datamodel associated with this api</param>
		/// <param name="instanceContainer">the container to instance this LightMapper to.</param>
		/// <param name="transaction">the transaction used to propogate changes to api</param>
		/// <returns>a <see cref="ILightMapUpdater"/></returns>
		ILightMapUpdater CreateLightMapUpdater(ILightDataModel lightDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction);

		/// <summary>
		/// provides an existing mapping between an existing data model to an api representation via <see cref="ILightMapUpdater"/>.
		/// </summary>
		/// <param name="lightDataModel">the datamodel associated with this api</param>
		/// <returns>the mapper in question</returns>
		ILightMapUpdater FindLightMapUpdater(ILightDataModel lightDataModel);

		/// <summary>
		/// deletes the mapper and destroys any api mappings.
		/// </summary>
		/// <param name="lightDataModel">the datamodel associated with this api</param>
		/// <param name="transaction">the transaction used to propogate changes to api</param>
		void DeleteLightMapUpdater(ILightDataModel lightDataModel, ITransactionApi transaction);

		/// <summary>
		/// provides a mapping between a decal data model and api representation via <see cref="IDecalMapUpdater"/>.
		/// </summary>
		/// <param name="decalDataModel">the datamodel associated with this api</param>
		/// <param name="instanceContainer">the container to instance this DecalMapUpdater to.</param>
		/// <param name="transaction">the transaction used to propogate changes to api</param>
		/// <returns>a <see cref="IDecalMapUpdater"/></returns>
		IDecalMapUpdater CreateDecalMapUpdater(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction);

		/// <summary>
		/// provides an existing mapping between an existing data model to an api representation via <see cref="IDecalMapUpdater"/>.
		/// </summary>
		/// <param name="decalDataModel">the datamodel associated with this api</param>
		/// <returns>the mapper in question</returns>
		IDecalMapUpdater FindDecalMapUpdater(IDecalDataModel decalDataModel);

		/// <summary>
		/// deletes the mapper and destroys any api mappings.
		/// </summary>
		/// <param name="decalDataModel">the datamodel associated with this api</param>
		/// <param name="transaction">the transaction used to propogate changes to api</param>
		void DeleteDecalMapUpdater(IDecalDataModel decalDataModel, ITransactionApi transaction);

		/// <summary>
		/// For starting the mapping operations on all <see cref="INodeMapUpdater"/>.
		/// </summary>
		void StartAllUpdaters();

		/// <summary>
		/// Halts all mapping operations on all <see cref="INodeMapUpdater"/>.
		/// </summary>
		void StopAllUpdaters();

		/// <summary>
		/// called to destroy all data.
		/// </summary>
		/// <param name="transactionApi">data destruction api representations</param>
		void DestroyAll(ITransactionApi transactionApi);
	}
}
