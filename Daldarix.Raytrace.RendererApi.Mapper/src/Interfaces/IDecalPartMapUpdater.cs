namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Maintains the mapping(s) between DataModel and Raytrace objects.
	/// You never use this class stand alone.
	/// It is always created within another mapper object; check Document, for example.
	/// According to the design, it will resides inside the object it maps.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IDecalPartMapUpdater : INodeMapUpdater
	{
		/// <summary>
		/// Get the current decal data model.
		/// </summary>
		IDecalDataModel DecalDataModel { get; }

		/// <summary>
		/// Get the current Part Instance data model.
		/// </summary>
		IPartInstanceDataModel PartDataModel { get; }

		/// <summary>
		/// This is a hack to cover 2 ways that location things are changed.
		/// the simple decal transform change and the keyframing one.
		/// One's GOT to be wrong
		/// </summary>
		void DoLocationChanged();

		/// <summary>
		/// Initialize the Mapper
		/// </summary>
		/// <param name="decalDataModel">model containing the DataModel content representing the decal.</param>
		/// <param name="partDataModel">model containing the DataModel content representing the part Asset.</param>
		/// <param name="decalMaterialMapUpdater">of the material to apply to the decal</param>
		/// <param name="transaction">All actions are built on transactions</param>
		void Initialize(IDecalDataModel decalDataModel, IPartInstanceDataModel partDataModel, IDecalMaterialMapUpdater decalMaterialMapUpdater, ITransactionApi transaction);
	}
}
