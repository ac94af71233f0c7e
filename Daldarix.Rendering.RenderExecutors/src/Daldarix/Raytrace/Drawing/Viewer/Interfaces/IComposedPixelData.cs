using System.Collections.Generic;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
	/// <summary>
	/// One composed pass: its render layer and one image per layer of the canvas (two for stereo,
	/// the right eye first).
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IComposedPixelData
	{
		RenderLayers RenderLayer { get; }

		List<Image> Layers { get; }
	}
}
