namespace Daldarix.Raytrace.Neuray.Viewer.View
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public enum RenderingState
	{
		/// <summary>
		/// States in render order, starting at NotReady.
		/// </summary>
		NotReady,
		Idle,
		// Init mappers
		PreRender,
		// Send draw jobs to IRO (asynchronous)
		Rendering,
		PostRender
	}
}
