using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
	/// <summary>
	/// RenderOutputComposer takes the render target's data and turns it into images of a high res
	/// render: one entry of PixelDataList per canvas (render pass), one image per layer (eye).
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IRenderOutputComposer
	{
		IComposedPixelDataList PixelDataList { get; }

		/// <summary>
		/// Composes the pixel rectangle between the bottom-left (inclusive) and top-right
		/// (exclusive) corners.
		/// </summary>
		void Compose(IRenderTarget renderTarget, Int2 blPixel, Int2 trPixel);

		void ModifyPixels(Int2 blpixel, Int2 trpixel, ImageTransformerPerColor.PixelOperatorDelegate operation);
	}
}
