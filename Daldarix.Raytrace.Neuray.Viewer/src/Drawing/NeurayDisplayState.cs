namespace Daldarix.Raytrace.Neuray.Viewer.Drawing
{
	/// <summary>
	/// Drawing modes that the Neurayview can exist inside.  This governs what's drawn and how.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public enum NeurayDisplayState
	{
		/// <summary>
		/// This Display State uses the layered render targets to create a render preview that resembles the daldarix raster renderer.
		/// </summary>
		Rastering,

		/// <summary>
		/// This Display state blends the raster estimate with the baked render to display an image that represents the final render quality, but degrades gracefully based on CPU load.
		/// </summary>
		Blending,

		/// <summary>
		/// This Display state simply displays the baked raytrace result.
		/// </summary>
		Rendering,
	}
}
