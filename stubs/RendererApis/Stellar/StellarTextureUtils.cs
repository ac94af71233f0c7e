// Stand-in for the texture helpers of the Stellar renderer adapter (Daldarix.Raytrace.Stellar.Adapter.Utilities), which is not rebuilt: the one helper called, on 017's image flip.
using Daldarix.Common.Image;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Raytrace.Stellar.Adapter.Utilities
{
    public static class StellarTextureUtils
    {
        /// <summary>
        /// Mirrors a 4-byte-per-pixel image left to right, in place, and returns its pixels.
        /// </summary>
        public static byte[] FlipHorizontal(int width, int height, byte[] argb)
        {
            ImageTransformerFlipX.FlipX(new Image { PrimaryImageBuffer = new ImageBuffer { Format = ImageBufferFormat.ARGB8, Width = width, Height = height, PixelData = argb } });
            return argb;
        }
    }
}
