/*
 * Builds a JPEG thumbnail from a Radiance HDR stream. The image is decoded with
 * RadiancePlugin.Load and converted from RGBE8 to ARGB8. It is then point-sampled down to the
 * requested width, with the height derived from the aspect ratio, and encoded into a MemoryStream.
 * The path overload opens the file for shared reading and closes it once the stream overload
 * returns.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ImagePlugins.ImagePluginCommon;

namespace Daldarix.Imaging.Radiance
{
	public static class RadianceUtility
	{
		public static MemoryStream BuildHDRThumbnail(string sourceFile, int targetWidth)
		{
			using (FileStream file = File.Open(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return BuildHDRThumbnail(file, targetWidth);
			}
		}
		public static MemoryStream BuildHDRThumbnail(Stream source, int targetWidth)
		{
			// load HDR images using the RadiancePlugin
			RadiancePlugin plugin = new RadiancePlugin();
			Image image = plugin.Load(source, progressReportDelegate:null);
			
			// Malformed input makes Load throw rather than return null, so this guard only covers
			// a missing image or buffer.
			if (image == null || image.PrimaryImageBuffer == null)
				return null;
			
			// target size given as a single dimension integer, compute aspect ratio
			float aspectRatio = (float)image.PrimaryImageBuffer.Width/(float)image.PrimaryImageBuffer.Height;
			// The height is truncated, not rounded: for a 342x241 source and targetWidth 128, the
			// aspect ratio is 1.419, and 128/1.419 = 90.2 gives 90 rows.
			int targetHeight  = (int)(targetWidth/aspectRatio);
			byte[] argb       = PixelDataConverter.RGBE8ToARGB8(image.PrimaryImageBuffer.PixelData,
			                                              image.PrimaryImageBuffer.Width,
			                                              image.PrimaryImageBuffer.Height);
	
			// scale for thumbnail
			byte[] thumbnailData = new byte[targetHeight * targetWidth * 4];
			
			for (int x=0; x < targetWidth; x++)
			{
				// Each thumbnail column maps to a proportional source column; x=127 of 128 over
				// 342 pixels gives 339.3, truncated to 339.
				int xRatio = (int)((float)x/(float)targetWidth * image.PrimaryImageBuffer.Width);
				
				for (int y=0; y < targetHeight; y++)
				{
					int yRatio = (int)((float)y/(float)targetHeight * image.PrimaryImageBuffer.Height);
					
					thumbnailData[(x+y*targetWidth)*4]   = argb[(xRatio+yRatio*image.PrimaryImageBuffer.Width)*4];
					thumbnailData[(x+y*targetWidth)*4+1] = argb[(xRatio+yRatio*image.PrimaryImageBuffer.Width)*4+1];
					thumbnailData[(x+y*targetWidth)*4+2] = argb[(xRatio+yRatio*image.PrimaryImageBuffer.Width)*4+2];
					thumbnailData[(x+y*targetWidth)*4+3] = argb[(xRatio+yRatio*image.PrimaryImageBuffer.Width)*4+3];
				}
			}
			
			JpegBitmapEncoder encoder = new JpegBitmapEncoder();
			
			// No metadata is currently attached
			BitmapSource thumbnailBMP = BitmapSource.Create(targetWidth, targetHeight, 72, 72, 
			                                                PixelFormats.Bgra32,
			                                                BitmapPalettes.WebPalette,
			                                                thumbnailData, 
			                                                targetWidth*4);
			
			encoder.Frames.Add(BitmapFrame.Create(thumbnailBMP));
			
			MemoryStream result = new MemoryStream();
            
            encoder.Save(result);
            
            // Encoding leaves the position at the end, so it is rewound for the caller to read
            // from the start.
            result.Seek(0, SeekOrigin.Begin);

            return result;
		}
	}
}
