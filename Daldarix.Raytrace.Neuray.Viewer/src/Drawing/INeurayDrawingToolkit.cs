using Daldarix.Common.Asset.Direct3DWrapper;

namespace Daldarix.Raytrace.Neuray.Viewer.Drawing
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeurayDrawingToolkit
	{
		/// <summary>
		/// Shared meshes for drawing on screen.
		/// </summary>
		MeshWrapper FullArc { get; }
		MeshWrapper ScreenCircle1 { get; }
		MeshWrapper ScreenCircle2 { get; }
		/// <summary>
		/// Used to draw the watermark when the render launcher is open.
		/// </summary>
		TextureWrapper WatermarkWrapper { get; }
	}
}
