/*
 * Wraps a WPF BitmapImage so that XmlSerializer can store it. XML serialization ignores the image
 * itself, and a byte-array property carries it as PNG data instead. Reading the bytes encodes the
 * current image, and writing them decodes a new, frozen image.
 */
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Daldarix.Common.Project.Project
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BitmapImageSerializable
    {
        [XmlIgnore]
        private BitmapImage bitmapImage;

        [XmlIgnore]
        public BitmapImage BitmapImage
        {
            get { return this.bitmapImage; }
            set { this.bitmapImage = value; }
        }

        [Browsable(false)]
        public byte[] BitMapDataSerializable
        {
            // Encodes the image as a single-frame PNG on every read, so each access builds a new
            // array; a null image gives null.
            get
            {
                if (this.bitmapImage == null)
                {
                    return null;
                }
                else
                {
                    MemoryStream memory = new MemoryStream();
                    PngBitmapEncoder imageEncoder = new PngBitmapEncoder();
                    imageEncoder.Frames.Add(BitmapFrame.Create(this.bitmapImage));
                    imageEncoder.Save(memory);
                    return memory.GetBuffer();
                }
            }

            set
            {
                // Null bytes clear the image, so a missing element round-trips as no image.
                if (value != null)
                {
                    BitmapImage newBitmap = new BitmapImage();

                    MemoryStream memory = new MemoryStream(value);

                    // StreamSource may only be set between BeginInit and EndInit, and the stream
                    // is rewound first so that decoding starts at byte 0.
                    newBitmap.BeginInit();
                    memory.Seek(0, SeekOrigin.Begin);
                    newBitmap.StreamSource = memory;
                    newBitmap.EndInit();
                    // Freezing makes the decoded image read-only, so it can be used from threads
                    // other than the one that created it.
                    newBitmap.Freeze();

                    this.bitmapImage = newBitmap;
                }
                else
                {
                    this.bitmapImage = null;
                }
            }
        }
    }
}
