namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Raytrace.RendererApi.Mapper.Mappers;

	/// <summary>
	/// Provides an api and interface for a <see cref="SceneSetupMapper"/> to source names from.
	/// It's purpose is largely to provide something suitable to the level of a document for this name source
	/// interface. It does not deal with name evaluation, but rather the ability to generate 'whatever approach
	/// is best' to name the sceneSetups api support
	/// The projectmapupdaters should be used to source names from, and keep the maps for and against them.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface ISceneSetupNamesSource
	{
		/// <summary>
		/// Provides the <see cref="SceneName"/> associated with the given <see cref="SceneSetupMapper"/>
		/// </summary>
		string SceneName { get; }

		/// <summary>
		/// Provides an Interface to the Options assigned to the <see cref="SceneSetupMapper"/>
		/// </summary>
		string OptionsName { get; }

		/// <summary>
		/// provides an interface to the Environment Name
		/// </summary>
		IEnvironmentMapper CurrentEnvironmentMapper { get; }

		/// <summary>
		/// Provides and interface the <see cref="ICameraMapper"/> of the current <see cref="SceneSetupMapper"/>.
		/// </summary>
		ICameraMapper CurrentCameraMapper { get; }
	}
}
