using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Makes mouse cursors from WPF images. An instance shows its cursor over the whole
    /// application until it is disposed.
    /// </summary>
    public class CursorHelper : System.IDisposable
    {
        private readonly Cursor previousCursor;
        private bool disposed;

        public CursorHelper(Cursor cursor)
        {
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
        }

        /// <summary>
        /// Gives back the cursor shown before this one.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            Mouse.OverrideCursor = previousCursor;
        }

        /// <summary>
        /// A cursor showing the image at its own size, with the hot spot (hsPot, vsPot) in pixels
        /// from its top-left corner.
        /// </summary>
        public static Cursor CreateCursor(ImageSource image, int hsPot, int vsPot)
        {
            int width = (int)System.Math.Ceiling(image.Width);
            int height = (int)System.Math.Ceiling(image.Height);
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawImage(image, new Rect(0, 0, image.Width, image.Height));
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            var png = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(png);

            // A .cur file holding one PNG image: header, one directory entry with the hot spot,
            // then the image.
            var cursor = new MemoryStream();
            var writer = new BinaryWriter(cursor);
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            writer.Write((byte)(width >= 256 ? 0 : width));
            writer.Write((byte)(height >= 256 ? 0 : height));
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)hsPot);
            writer.Write((short)vsPot);
            writer.Write((int)png.Length);
            writer.Write(22);
            writer.Write(png.ToArray());
            writer.Flush();
            cursor.Position = 0;
            return new Cursor(cursor);
        }
    }
}
