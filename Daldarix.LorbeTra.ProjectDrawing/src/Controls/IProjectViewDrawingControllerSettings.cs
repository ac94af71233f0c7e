/*
 * Settings a view's drawing controller exposes to callers: mostly write-only switches for drawing
 * and the drop-target highlight, plus a flag for accumulating the next raster frame.
 */
using System.Reflection;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.LorbeTra.ProjectDrawing.Controls
{
	[Obfuscation(Exclude = true)]
	public interface IProjectViewDrawingControllerSettings
	{
		bool EnableDrawing { set; }

		IBaseDataModel DropTargetHighlight { set; }

		UserMaterial DropTargetHighlightMaterial { set; }

		TextureSet DropTargetHighlightMaterialTextures { set; }

		bool NextRasterFrameUseAccumulation { get; set; }

		void DoManualNextRasterAccum();
	}
}
