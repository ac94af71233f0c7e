namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.DataModel.Currents;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// For mapping between EnvironmentLightDataModel and Api counterpart. In Cameras collection.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IEnvironmentMapper : INodeMapper
	{
		/// <summary>
		/// Provides the Background the Bridge is representing for this camera
		/// as determined by the current background quality settings
		/// </summary>
		IBackgroundDataModel BackgroundDataModel { get; }

		/// <summary>
		/// TextureMapper for the background
		/// From which to extract aspect ratio of background image
		/// </summary>
		ITextureMapper TextureMapper { get; }

		/// <summary>
		/// Initializes from the <see cref="ProjectCurrent"/> and the <see cref="CameraCurrent"/> in the currently active project and camera.
		/// </summary>
		/// <param name="cameraName">the api name for the camera used to build this environment for.</param>
		/// <param name="optionsName">the api name for the render options related to this environment using it.</param>
		/// <param name="projectCurrents">the current settings from the application</param>
		/// <param name="trans">the transaction for live interactivity</param>
		void MapCurrentBackground(string cameraName, string optionsName, IAnimationCurrents projectCurrents, ITransactionApi trans);

		/// <summary>
		/// Maps Background to Api object and enforeces the quality limits set at the QualitySettings camera.
		/// </summary>
		/// <param name="cameraName">the api name for the camera used to build this environment for.</param>
		/// <param name="optionsName">the api name for the render options related to this environment using it.</param>
		/// <param name="background">Holds the DataModel associated with this Background / Environment.</param>
		/// <param name="backgroundPlate">Holds the DataModel associated with this Background plate if used.</param>
		/// <param name="scene">basically for mc drive data somethings</param>
		/// <param name="trans">the transaction for live interactivity</param>
		void MapBackground(string cameraName, string optionsName, IBackgroundDataModel background,
			IBackgroundPlateDataModel backgroundPlate, ISceneDataModel scene, ITransactionApi trans);

		/// <summary>
		/// makes the modifications to the render options necessary for proper environment rendering
		/// </summary>
		/// <param name="optionsName">the bridge api name for the render options used</param>
		/// <param name="trans">the tarnsaction to do it under</param>
		void ModifyOptionsForEnvironment(string optionsName, ITransactionApi trans);

		/// <summary>
		/// Set full resolution mode. required for turntable generating high quality NYT images
		/// will override the setting if any otherwise
		/// </summary>
		void SetFullResolutionMode();

		/// <summary>
		/// Turn off full resolution mode this is the default (superior to old 'glossy' checkbox)
		/// will override the setting if any otherwise
		/// </summary>
		void SetNormalResolutionMode();
    
		/// <summary>
		/// This exists for DistillLive to confirm that Full Resolution Background 
		/// ideals have not been undone by some studio area code.
		/// </summary>
		string ActiveEnvironmentShader { get; }
	}
}
