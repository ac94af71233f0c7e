namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeurayViewManager : Mapper.Interfaces.ISceneSetupNamesSource
    {
		/// <summary>
		/// Sets up the view for these currents; Shutdown releases it.
		/// </summary>
		void Initialize(Common.DataModel.Currents.IAnimationCurrents projectCurrents);
		void Shutdown();

        /// <summary>
        /// Gets the name of the environment object created from the projectIndicies and creates it if it doesn't already exist. The first call to this property will
        /// cause all the mappers(camera, environment) to be initialized. May return null
        /// </summary>
        string EnvironmentName { get; }

        /// <summary>
        /// Gets the name of the root group object created from the projectIndecies and creates it if it doesn't already exist. The first call to this property
        /// will cause all the mappers(camera, environment) to be initialized. May return null
        /// </summary>
    	string RootGroupName { get; }

		/// <summary>
		/// Current sample count of the viewport render.
		/// </summary>
		int GetSampleCount();

		Mapper.Interfaces.ICameraMapper ViewportCamera { get; }
	    Mapper.Interfaces.IEnvironmentMapper ViewportEnvironment { get; }
    }

	/// <summary>
	/// This interface is an abstraction for the management responsibilities of a Neuray control.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeurayViewportManager
    {
		/// <summary>
		/// startPaused decides whether rendering begins paused.
		/// </summary>
		void Initialize(bool startPaused);
		void Shutdown(bool clearAnimationCurrents = true);

		bool IsPaused { get; }
		void Pause();
		void Unpause();
		void InitializeViewportRendering();
		/// <summary>
		/// Raised when IsPaused changes through Pause or Unpause.
		/// </summary>
		event	System.EventHandler	IsPausedChanged;	
    }
}
