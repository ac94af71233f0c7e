namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using Daldarix.Common.Base.Renderer;

	/// <summary>
	/// This is basically a plug point for the Studio's desire to start and stop a rendering process
	/// and a stop watch to measure the progress, and a set of events to track progress of the
	/// RayTracer.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IOutputRenderDriver
	{
		/// <summary>
		/// This method provides the clock interface for the renderer
		/// typically it's user provided and thru specialized wait calls measures
		/// actual rendering time.
		/// </summary>
		/// <returns>the elapsed time we've been rendering</returns>
		System.TimeSpan GetElapsedRenderingTime();

		/// <summary>
		/// Returns the number of frames fully rendered
		/// </summary>
		/// <returns>the total amount of frames that have completed rendering.</returns>
		int GetRenderedFrameCount();

		/// <summary>
		/// Method to allow the rendering driver to provide and estimated finish percentage, 
		/// Used to work with values not available via Events sent to driver.
		/// All events will be taken in priority over this evaluation.
		///
		/// LuxVR.  This is currently used for progress percent
		/// if value is less than 0 the value will be set to the current progress percent.
		/// This allows the driver to pass this along to the UI
		/// Iray will not use this method.
		/// </summary>
		/// <returns>Estimated percentatge value.</returns>
		double EstimateCompletionPercentage();

		/// <summary>
		/// Update the Error threshold, as per renderingconfiguration
		/// </summary>
		void UpdateIrayErrorThreshhold();

		/// <summary>
		/// This is a fake rasterized image ready that raytracers should raise.
		/// And the receiver should pickup and present either incase the raytracer cannot provide an image
		/// in time.
		/// </summary>
		event System.EventHandler<FrameReadyEventArgs> FrameRendered;

		/// <summary>
		/// This should be invoked by the raytracer, the image receiver
		/// can take care of the image, progress has now completed.
		/// This does not manage the Image Frame work this is handled in the 
		/// rendering core for Luxvr (bypassing the image function interface)
		/// </summary>
		event System.EventHandler ImageComplete;

		/// <summary>
		/// Initialize the renderer, if it needs such a method.
		/// </summary>
		void Initialize();

		/// <summary>
		/// The Shutdown sequence for the renderer, responsible for cleaning up resources,
		/// as well as ceasing any process lingering after it's scope has ended.
		/// </summary>
		void Shutdown();

		/// <summary>
		/// Pause the Renderer.
		/// </summary>
		void Pause();

		/// <summary>
		/// Resume Renderer where paused (definately build any sanity checks in it that it wasn't stopped not paused)
		/// </summary>
		void Unpause();

		/// <summary>
		/// Returns true if the renderer is in a Paused State.
		/// Necessary for Scripted (legacy)RenderJob
		/// </summary>
		bool IsPaused { get; }

		/// <summary>
		/// True to subscribing to or unsubscribing from IsPausedChanged
		/// </summary>
		event System.EventHandler IsPausedChanged;
	}
}
