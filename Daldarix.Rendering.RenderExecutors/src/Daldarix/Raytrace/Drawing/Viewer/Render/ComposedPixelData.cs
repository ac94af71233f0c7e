/*
 * Holds the images of one render layer. The layer is fixed at construction, and the Layers list
 * starts empty for callers to fill.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;

namespace Daldarix.Raytrace.Drawing.Viewer.Render
{
	public class ComposedPixelData : IComposedPixelData
	{
		public ComposedPixelData(RenderLayers renderLayer)
		{
			RenderLayer = renderLayer;
		}

		public RenderLayers RenderLayer { get; }

		public List<Image> Layers { get; } = new List<Image>();
	}
}
