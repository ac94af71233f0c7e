/*
 * Declares a raster view context with one drawing controller, which is registered as the provider
 * of both the drawing-controller settings and the draw-controller interfaces.
 */
#region Using

using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.Neuray.Viewer.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Controls;

#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Contexts
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IRasterViewContext
	{
		#region Drawing

		[Provides(typeof(IProjectViewDrawingControllerSettings))]
		[Provides(typeof(IDrawController))]
		RasterProjectDrawingController NeurayDrawingController { get; }

		#endregion
	}
}
