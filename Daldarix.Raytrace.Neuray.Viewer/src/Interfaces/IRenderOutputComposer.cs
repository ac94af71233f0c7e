#region Using

using System.Collections.Generic;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Exchange.Imaging.Types;

#endregion


namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
	/// <summary>
	/// RenderOutputComposer takes the neuray render data and turns it into good data for a high res render.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IRenderOutputComposer
	{
		List<Image> ComposedPixelData { get; }
		FloatTargetResolutionDelegate FloatTargetResolver { get; set; }
		/// <summary>
		/// Composes the pixel rectangle between the bottom-left and top-right corners.
		/// </summary>
		void Compose(IRenderTargetData renderTarget, Int2 blPixel, Int2 trPixel);
		void ModifyPixels(Int2 blpixel, Int2 trpixel, ImageTransformerPerColor.PixelOperatorDelegate operation);
	}
}
