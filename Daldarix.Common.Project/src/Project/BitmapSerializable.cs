/*
 * Wraps a System.Drawing Bitmap so that XmlSerializer can store it as PNG bytes through a
 * byte-array property, while XML serialization ignores the Bitmap itself. Disposing the wrapper
 * releases the held bitmap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Serialization;

namespace Daldarix.Common.Project.Project
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class BitmapSerializable : IDisposable
    {
        [XmlIgnore]
        private Bitmap bitmap;

        [XmlIgnore]
        public Bitmap Bitmap
        {
            get { return bitmap; }
            set { bitmap = value; }
        }

        [Browsable(false)]
        public byte[] BitMapDataSerializable
        {
            // Saves the bitmap as PNG into a new stream on every read; a null bitmap gives null.
            get
            {
                if (bitmap == null)
                {
                    return null;
                }
                else
                {
                    MemoryStream memory = new MemoryStream();
                    bitmap.Save(memory, ImageFormat.Png);
                    return memory.GetBuffer();
                }
            }

            set
            {
                // Null bytes clear the bitmap reference.
                if (value != null)
                {
                    using (MemoryStream memory = new MemoryStream(value))
                    {
                        // The decoded image is drawn into a new bitmap of the same size and pixel
                        // format. The held bitmap then no longer needs the memory stream, which
                        // both using blocks dispose right after.
                        using (Bitmap image = new Bitmap(memory))
                        {
                            bitmap = new Bitmap(image.Width, image.Height, image.PixelFormat);
                            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                                g.DrawImage(image, new Rectangle(new Point(0, 0), new Size(bitmap.Width, bitmap.Height)));
                        }
                    }
                }
                else
                {
                    bitmap = null;
                }
            }
        }

        /// <summary>
        /// Releases the held bitmap's resources when one is set; calling this with no bitmap does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (bitmap != null)
            {
                bitmap.Dispose();
            }
        }
    }
}
