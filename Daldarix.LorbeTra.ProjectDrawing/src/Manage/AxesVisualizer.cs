/*
 * Draws the world axes and their X, Y and Z text labels as a viewport drawing extension. The
 * ObjectBuilder container calls OnBuiltUp after construction, which registers the instance with
 * the extension manager, and OnTearingDown, which unregisters it. Only while registered does it
 * receive BuildWorldPass for each world pass, where it either adds the axes drawable and sets the
 * three labels or removes them.
 */
using System;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Base.Types;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.LorbeTra.ProjectDrawing.Manage
{
	public class AxesVisualizer : IViewportDrawingExtension, IBuilderAware
	{
		private IGlobalDrawingSettings globalDrawingSettings;

		private ITextOverlayData textOverlayData;

		private IToolKit toolkit;

		private IViewportDrawingExtensionManager extensionManager;

		public int Priority
		{
			get { return 0; }
		}

		public AxesVisualizer(IGlobalDrawingSettings globalDrawingSettings, IToolKit toolkit, ITextOverlayData textOverlayData, IViewportDrawingExtensionManager extensionManager)
		{
			this.globalDrawingSettings = globalDrawingSettings;
			this.extensionManager = extensionManager;
			this.textOverlayData = textOverlayData;
			this.toolkit = toolkit;
		}

		public void BuildWorldPass(IProjectDrawingStrategy strategy, Daldarix.LorbeTra.Drawing.Interfaces.IDrawingPass pass)
		{
			// Supersampled passes return early, so they neither add the axes nor touch the labels,
			// and whatever labels the last ordinary pass left stay in place.
			if (pass.FrameContext.DrawingSettings.SuperSamplingOn)
				return;

			// All three must hold: the per-frame setting, the global setting, and snapshot mode
			// being off.
			if (pass.FrameContext.DrawingSettings.ShowWorldAxes && globalDrawingSettings.ShowWorldAxes && !pass.FrameContext.DrawingSettings.EnableSnapshotMode)
			{
				// Cutting planes are turned off so the axes are not clipped along with scene
				// geometry.
				var drawState = new DrawState { EnableCuttingPlanes = false };
				pass.DrawList.AddDrawable(toolkit.ColorMaterial, toolkit.Axes, Matrix34.Identity, null, null, false, Guid.Empty, Guid.Empty, drawState);
				// Each label sits at 1.1 along its axis, just beyond the tip of the axes drawable,
				// under a key matching the RemoveText calls below.
				textOverlayData.SetText("xaxis", new Float3(1.1f, 0.0f, 0.0f), new Color4(255, 55, 55, 255), "X");
				textOverlayData.SetText("yaxis", new Float3(0.0f, 1.1f, 0.0f), new Color4(55, 255, 55, 255), "Y");
				textOverlayData.SetText("zaxis", new Float3(0.0f, 0.0f, 1.1f), new Color4(55, 55, 255, 255), "Z");
			}
			else
			{
				// Removing the labels here stops them lingering in the overlay once the axes are
				// hidden.
				textOverlayData.RemoveText("xaxis");
				textOverlayData.RemoveText("yaxis");
				textOverlayData.RemoveText("zaxis");
			}
		}

		public void OnBuiltUp(string id)
		{
			extensionManager.RegisterExtension(this);
		}

		public void OnTearingDown()
		{
			extensionManager.UnregisterExtension(this);
		}
	}
}
