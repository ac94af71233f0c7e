using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
	/// <summary>
	/// The render targets a viewport shows.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IRenderTargets
	{
		/// <summary>
		/// The target shown while the viewport is not previewing.
		/// </summary>
		IRenderTarget NormalModeTarget { get; set; }

		int PixelScale { get; set; }
	}
}
