// Stand-in for the ProRender CAD kit's image files (LANLETRA.ProRender.CADKit.Utilities: ImageFileUtilities, ImageFormat, ImageFormatInfo, ImageFormatsInfo), on the WPF codecs.
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LANLETRA.ProRender.Engine.FrameBuffers;

namespace LANLETRA.ProRender.CADKit.Utilities
{
    public enum ImageFormat
    {
        Png,
        Jpeg,
        Bmp,
        Tiff
    }

    public class ImageFormatInfo
    {
        public ImageFormat Format { get; set; }
        public string Extension { get; set; }
    }

    public class ImageFormatsInfo
    {
        public ImageFormatInfo GetFormatInfo(ImageFormat format)
            => new ImageFormatInfo { Format = format, Extension = "." + (format == ImageFormat.Jpeg ? "jpg" : format.ToString().ToLowerInvariant()) };
    }

    public class ImageFileUtilities
    {
        public BitmapSource CreateBitmapSource(RprFrameBufferData128 frame, ImageFormatInfo info)
            => BitmapSource.Create(frame.Width, frame.Height, 96, 96, PixelFormats.Rgba128Float, null, frame.Pixels, frame.Width * 16);

        public void WriteBitmapSource(BitmapSource source, string path, ImageFormatInfo info)
        {
            BitmapEncoder encoder;
            switch (info.Format)
            {
                case ImageFormat.Jpeg: encoder = new JpegBitmapEncoder(); break;
                case ImageFormat.Bmp: encoder = new BmpBitmapEncoder(); break;
                case ImageFormat.Tiff: encoder = new TiffBitmapEncoder(); break;
                default: encoder = new PngBitmapEncoder(); break;
            }
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }
}
