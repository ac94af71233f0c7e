namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using System;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Instances of this can have it's properties mapped to other objects.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IMaterialMapUpdater : INodeMapUpdater
	{
		/// <summary>
		/// This event is raised whenever material requires a rebuild
		/// </summary>
		event EventHandler RequiresModelUpdate;

		/// <summary>
		/// this event is raised whenever the bus needs to receive
		/// notice that the scene has updated (ESP for preview)
		/// </summary>
		event EventHandler MaterialUpdated;

		/// <summary>
		/// Provides the data model associated with this.
		/// </summary>
		IInventoryMaterialDataModel MaterialDataModel { get; }

		/// <summary>
		/// Provides the mapping of the Displacemant Bump.
		/// </summary>
		bool EnableDisplacement { get; }

		/// <summary>
		/// Provides the Name of the material being mapped with this mapper.
		/// </summary>
		string MaterialName { get; }

        /// <summary>
        /// raised to inform of a displacement change.
        /// </summary>
        event EventHandler IsDisplacedChanged;

        /// <summary>
        /// Allows access to the core map data for the cachable materials.
        /// </summary>
        IMaterialMapData MaterialData { get; }

		/// <summary>
		/// Provides the mapping of the Displacemant Bump.
		/// </summary>
		bool IsDisplaced { get; }

		/// <summary>
		/// Begins the process of mapping and connects the MapData to the api representation whenever possible.
		/// </summary>
		/// <param name="materialDataModel">the material data model to assign an the material for.</param>
		/// <param name="partDataModel">the partDataModel for context.</param>
		/// <param name="enableDisplacement">is it possible to allow displacement</param>
		/// <param name="transaction">The transaction which will collect the changes.</param>
		/// <param name="forIesThumb">This is for an IES thumb where LINEAR is required color space</param>
		/// <param name="isDistiller">Are we for Distiller which some textures should have gamma for on True Color</param>
		/// <param name="camera">The camera for the material we want to apply (or null, if default is wanted)</param>
		void Initialize(IInventoryMaterialDataModel materialDataModel, IPartInstanceDataModel partDataModel, bool enableDisplacement, ITransactionApi transaction, bool forIesThumb = false, bool isDistiller = false, ICameraDataModel camera = null);

		/// <summary>
		/// Are these textures Cachable or uncachable this is the consideration of the caching parallax texture
		/// </summary>
		bool CacheTextures { get; }
	}
}
