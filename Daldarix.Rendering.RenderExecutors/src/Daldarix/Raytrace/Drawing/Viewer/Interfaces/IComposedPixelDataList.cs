using System.Collections.Generic;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
	/// <summary>
	/// The composed passes of a render, in the order of the render target's canvases.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IComposedPixelDataList : IList<IComposedPixelData>
	{
	}
}
