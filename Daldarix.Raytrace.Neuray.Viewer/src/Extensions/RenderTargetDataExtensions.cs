using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces.Neuray;

namespace Daldarix.Raytrace.Neuray.Viewer.Extensions
{
	public static class RenderTargetDataExtensions
	{
		/// <summary>
		/// The first layer of an 8-bit target as a bitmap: the target's rows run bottom-up in RGBA, the
		/// bitmap's top-down in BGRA.
		/// </summary>
		public static BitmapSource ToBitmapSource(this IRenderTargetData target)
		{
			int width = target.Width;
			int height = target.Height;
			var pixels = new byte[width * height * 4];
			Marshal.Copy(target.GetData(0, 0), pixels, 0, pixels.Length);

			var flipped = new byte[pixels.Length];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int from = (y * width + x) * 4;
					int to = ((height - y - 1) * width + x) * 4;
					flipped[to] = pixels[from + 2];
					flipped[to + 1] = pixels[from + 1];
					flipped[to + 2] = pixels[from];
					flipped[to + 3] = pixels[from + 3];
				}
			}

			var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, flipped, width * 4);
			bitmap.Freeze();
			return bitmap;
		}
	}
}
