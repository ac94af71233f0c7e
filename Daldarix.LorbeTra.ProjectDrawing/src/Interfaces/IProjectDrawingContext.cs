/*
 * Drawing-wide context holding the frame queue that controllers request redraws from, a viewport
 * extension manager, and a debug output-override extension.
 */
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
	[Obfuscation(Exclude = true)]
	public interface IProjectDrawingContext
	{
		[Build]
		[Implementation(typeof(FrameQueueing))]
		IFrameQueueing FrameQueueing { get; }

		[Implementation(typeof(ViewportDrawingExtensionManager))]
		IViewportDrawingExtensionManager ViewportDrawingExtensionManager { get; }

		[Build]
		OutputOverrideDebugDrawingExtension OutputOverrideDebugDrawingExtension { get; }
	}
}
