using System.IO;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.Neuray;

namespace Daldarix.Raytrace.Drawing.Viewer.Render
{
	/// <summary>
	/// File names and pixel copies for rendered output.
	/// </summary>
	public static class ImageOutputHelper
	{
		/// <summary>
		/// Returns path\prefix.extension, or, when that file exists and may not be overwritten,
		/// the first free path\prefix_N.extension counting from 1.
		/// </summary>
		public static string GetNextAvailableOutputFilename(string path, string prefix, string extension, bool overwrite = false)
		{
			string filename = Path.Combine(path, prefix + extension);
			for (int index = 1; !overwrite && LongFile.Exists(filename); index++)
			{
				filename = Path.Combine(path, prefix + "_" + index + extension);
			}

			return filename;
		}

		/// <summary>
		/// Copies the first canvas of an 8-bit RGBA buffer into a byte array with red and blue
		/// swapped (BGRA order), rows as they are.
		/// </summary>
		public static byte[] ConvertIntPtrToBytesAndFlipRB(IRenderTargetData buffer)
		{
			byte[] pixels = new byte[buffer.Width * buffer.Height * 4];
			Marshal.Copy(buffer.GetData(0, 0), pixels, 0, pixels.Length);
			for (int i = 0; i < pixels.Length; i += 4)
			{
				byte red = pixels[i];
				pixels[i] = pixels[i + 2];
				pixels[i + 2] = red;
			}

			return pixels;
		}
	}
}
