/*
 * Holds a texture's asset handle, operations, settings and usage, plus a preview image that is not
 * serialized, raising a change notification from each setter. The operations, settings and preview
 * setters skip the notification when the new value equals the current one. Clone gives the copy
 * its own operations and settings objects. HasTransparency loads the image named by its argument,
 * or by the handle's URI when the argument is empty, and reports whether any pixel in use is less
 * than fully opaque, choosing a palette scan, a raw alpha-byte scan or a per-pixel scan by pixel
 * format.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Project.Nodes;

using ExchangeImage = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
#pragma warning disable 618
    [Obfuscation(Exclude = true)]
#pragma warning restore 618
    public class InventoryTextureDataModel : BaseDataModel, IInventoryTextureDataModel, IAssetHandleDataModel
    {
        private IAssetHandle assetHandle;
        private TextureOperations textureOperations = new TextureOperations();
        private TextureSettings textureSettings  = new TextureSettings();
        private TextureUsage textureUsage;

        /// <summary>
        /// Excluded from serialization, so a deserialized instance starts with no preview.
        /// </summary>
        [NonSerialized]
        private ExchangeImage runtimePreview;

        public IAssetHandle AssetHandle
        {
            get { return assetHandle; }
            set
            {
                assetHandle = value;
                RaiseThisPropertyChanged("AssetHandle");
            }
        }
        public TextureOperations TextureOperations
        {
            get { return textureOperations; }
            set
            {
                // Equals is only consulted when both values are non-null; assigning null, or
                // assigning to a null field, always stores and notifies.
                if (textureOperations != null && value != null && textureOperations.Equals(value))
                {
                    return; 
                }

                textureOperations = value;
                RaiseThisPropertyChanged("TextureOperations");
            }
        }
        public TextureSettings TextureSettings
        {
            get { return textureSettings; }
            set
            {
                if (textureSettings != null && value != null && textureSettings.Equals(value))
                {
                    return;
                }
                textureSettings = value;
                RaiseThisPropertyChanged("TextureSettings");
            }
        }
        public TextureUsage TextureUsage
        {
            get { return textureUsage; }
            set
            {
                textureUsage = value;
                RaiseThisPropertyChanged("TextureUsage");
            }
        }
        public ExchangeImage ProxyImage
        {
            get
            {
                return runtimePreview;
            }
            set
            {
                if (runtimePreview == value)
                {
                    return;
                }

                runtimePreview = value;
                RaiseThisPropertyChanged("ProxyImage");
            }
        }
      


        public override object Clone(bool replaceGuid)
        {
            var result = (InventoryTextureDataModel) base.Clone(replaceGuid);
            // Only operations and settings are cloned here; the handle, usage and preview stay as
            // base.Clone left them.
            if (textureOperations != null)
            {
                result.textureOperations = (TextureOperations) textureOperations.Clone();
            }
            if (textureSettings != null)
            {
                result.textureSettings = (TextureSettings) textureSettings.Clone();
            }

            return result;
        }

        public bool HasTransparency(string filename)
        {

           // An explicit filename wins; only when it is null or empty is a path taken from a
           // UriImageHandle, unescaped so that %20 becomes a space.
           if (string.IsNullOrEmpty(filename))
            {
                var uriImageHandle = AssetHandle as UriImageHandle;
                if (uriImageHandle != null)
                {
                    Uri uri = uriImageHandle.Uri;
                    if (uri.IsAbsoluteUri)
                    {
                        filename = Uri.UnescapeDataString(uri.AbsolutePath);
                    }
                    else
                    {
                        filename = Uri.UnescapeDataString(uri.ToString());
                    }
                }
            }
            // A missing or unresolvable file is reported as transparent, whereas a file that fails
            // to load below is reported as opaque.
            if (string.IsNullOrEmpty(filename) || File.Exists(filename) == false)
            {
                return true;
            }

            System.Drawing.Image image;
            try
            {
                image = System.Drawing.Image.FromFile(filename);
            }
            catch (Exception)
            {
                return false;
            }

            // Both images are disposed by the using blocks on every return path.
            using (image)
            using (var bmp = new Bitmap(image))
            {

            // Doesn't have alpha channel
            if ((bmp.Flags & (int)ImageFlags.HasAlpha) == 0)
            {
                return false;
            }

            // Indexed image, check if any color has alpha
            if (bmp.PixelFormat == PixelFormat.Format8bppIndexed || bmp.PixelFormat == PixelFormat.Format4bppIndexed)
            {
                // For palette formats the alpha flag alone is not trusted: the first palette entry
                // with alpha below 255 becomes transparentIndex, and pixels are then compared
                // against that index only.
                ColorPalette pal = bmp.Palette;
                int transparentIndex = -1;
                for (int i = 0; i < pal.Entries.Length; i++)
                {
                    var c = pal.Entries[i];
                    if (c.A != 255)
                    {
                        transparentIndex = i;
                        break;
                    }
                }

                // Doesn't have alpha, eventhough it reports it does
                if (transparentIndex == -1)
                {
                    return false;
                }

                int bpp = System.Drawing.Image.GetPixelFormatSize(bmp.PixelFormat);

                // Pixel bytes are copied out and the lock released before scanning; rows are
                // stride bytes long, which can exceed the bytes the pixels need because of row
                // padding.
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);

                int stride = data.Stride;
                var bmpPixels = new byte[bmp.Height * stride];

                Marshal.Copy(data.Scan0, bmpPixels, 0, bmpPixels.Length);
                bmp.UnlockBits(data);

                if (bpp == 8)
                {
                    // Padding bytes at the end of each row are skipped; for width 10 and stride
                    // 12, offsets 10 and 11 are ignored.
                    int maxInStride = bmp.Width - 1;
                    for (int i = 0; i < bmpPixels.Length; i++)
                    {
                        if (i % stride > maxInStride)
                        {
                            continue;
                        }

                        if (bmpPixels[i] == transparentIndex)
                        {
                            return true;
                        }
                    }
                }
                else if (bpp == 4)
                {
                    // Last byte offset in a row that holds pixels: width 6 gives 3 full bytes, so
                    // 3 - 1 = 2; width 5 gives 5 / 2 = 2, where byte 2 holds only one pixel.
                    int maxInStride1 = bmp.Width / 2;
                    bool uneven = bmp.Width % 2 != 0;

                    if (!uneven)
                    {
                        maxInStride1 -= 1;
                    }

                    for (int i = 0; i < bmpPixels.Length; i++)
                    {
                        int offset = i % stride;
                        if (offset > maxInStride1)
                        {
                            continue;
                        }

                        byte pbyte = bmpPixels[i];
                        if ((pbyte & 0x0F) == transparentIndex)
                            return true;

                        // In an odd-width row the last used byte carries a single pixel, so its
                        // second nibble is padding and is not compared.
                        if (uneven && offset == maxInStride1)
                        {
                            continue; // only 1 pixel
                        }

                        if (((pbyte & 0xF0) >> 4) == transparentIndex)
                        {
                            return true;
                        }
                    }
                }

                // Reached when no pixel in use refers to transparentIndex, even though the palette
                // contains that entry.
                return false;
            }

            // 32 bpp with alpha channel, check if it uses per pixel alpha
            if (bmp.PixelFormat == PixelFormat.Format32bppArgb || bmp.PixelFormat == PixelFormat.Format32bppPArgb)
            {
                // Every fourth byte starting at offset 3 is the alpha byte of a 32-bit pixel
                // stored as B, G, R, A; any value below 255 means transparency.
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);

                var pixels = new byte[bmp.Height * data.Stride];

                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                bmp.UnlockBits(data);

                for (int i = 3; i < pixels.Length; i += 4)
                {
                    if (pixels[i] != 255)
                        return true;
                }

                return false;
            }

            // fallback to full color check
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    // Other formats that report alpha are checked pixel by pixel through GetPixel,
                    // stopping at the first pixel that is not fully opaque.
                    Color pixel = bmp.GetPixel(x, y);

                    if (pixel.A != 255)
                    {
                        return true;
                    }
                }
            }

            return false;
            }
        }
    }
}
