/*
 * Creates, loads, converts and saves the bitmaps used as glTF textures. Pixel work goes through
 * locked 32-bit premultiplied-ARGB buffers, read as one int per pixel. Rows are processed in
 * parallel, and each row writes only its own range of the output. LoadBitmap reads an image
 * through GDI+ or, failing that, through the DirectDraw loader, then can turn a height map into a
 * tangent-space normal map or extract the green channel. SaveBitmap resizes to power-of-two sizes,
 * writes PNG and returns the path it actually used, which may differ from the one requested.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Image.DirectDraw;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Imaging.Types;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfTextureOps
    {
        private const int FLAKESSIZE = 1024;

        /// <summary>
        /// Backs the bitmap with a pinned, zero-filled int array, so a new bitmap is fully
        /// transparent black. Its stride is Width * 4 bytes, which lets callers index pixels as y *
        /// width + x.
        /// </summary>
        public static System.Drawing.Bitmap CreateBitmap(int Width, int Height)
        {
            GCHandle handle = GCHandle.Alloc(new int[Width * Height], GCHandleType.Pinned);
            return new System.Drawing.Bitmap(Width, Height, Width * ((Bitmap.GetPixelFormatSize(PixelFormat.Format32bppPArgb) + 7) / 8), PixelFormat.Format32bppPArgb, handle.AddrOfPinnedObject());
        }

        public static unsafe System.Drawing.Bitmap GenerateFlakesBitmap()
        {
            // Fills a FLAKESSIZE-square bitmap from GltfFlakes.flakesData. That array holds three
            // bytes per pixel in row-major order, used as R, G and B, with alpha forced to 255.
            Bitmap result = CreateBitmap(FLAKESSIZE, FLAKESSIZE);
            BitmapData bData = GltfUtility.LockBits(result, new Rectangle(0, 0, FLAKESSIZE, FLAKESSIZE), ImageLockMode.ReadWrite, result.PixelFormat);
            int* pTexels = (int*)bData.Scan0.ToPointer();
            Parallel.For(0, FLAKESSIZE, (y, state) =>
            {
                for (int x = 0; x < FLAKESSIZE; x++)
                {
                    int cc = ((y * FLAKESSIZE) + x) * 3;
                    var rgb = System.Drawing.Color.FromArgb(255, GltfFlakes.flakesData[cc + 0], GltfFlakes.flakesData[cc + 1], GltfFlakes.flakesData[cc + 2]);
                    *(pTexels + (y * FLAKESSIZE) + x) = rgb.ToArgb();
                }
            });

            result.UnlockBits(bData);

            return result;
        }
        /// <summary>
        /// Color components are expected in 0..1 and are scaled by 255, with W used as alpha. For
        /// example, (1, 0.5, 0, 1) fills every pixel with ARGB 255, 255, 127, 0.
        /// </summary>
        public static unsafe System.Drawing.Bitmap GenerateColorBitmap(int w, int h, Float4 color)
        {
            Bitmap result = CreateBitmap(w, h);
            BitmapData bData = GltfUtility.LockBits(result, new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, result.PixelFormat);
            int* pTexels = (int*)bData.Scan0.ToPointer();
            int col = System.Drawing.Color.FromArgb((byte)(color.W * 255), (byte)(color.X * 255), (byte)(color.Y * 255), (byte)(color.Z * 255)).ToArgb();
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int index = (y * w) + x;
                    *(pTexels + index) = col;
                }
            }
            result.UnlockBits(bData);
            return result;
        }

        /// <summary>
        /// SourceCopy replaces destination pixels instead of blending with them. The TileFlipXY
        /// wrap mode makes the filter read mirrored pixels past the image border rather than
        /// transparent ones, which keeps edges from darkening. The result is a new bitmap in the
        /// default 32-bit ARGB format with the source's resolution.
        /// </summary>
        public static System.Drawing.Bitmap ResizeBitmap(System.Drawing.Bitmap image, int width, int height, InterpolationMode interp = InterpolationMode.HighQualityBilinear)
        {
            Rectangle destRect = new Rectangle(0, 0, width, height);
            Bitmap destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = interp;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        /// <summary>
        /// Rounds to the nearer power of two. It smears the high bit of w - 1 to get the next power
        /// up, then compares that with half of it; ties go down. Examples: 600 gives 1024 up and
        /// 512 down, at distances 424 and 88, so 512. 768 is 256 from both and gives 512. 512 stays
        /// 512. For w = 1 the lower value is 0, so 1 is returned.
        /// </summary>
        public static int RoundPowerOfTwo(int w)
        {
            int v = w;
            int roundUpPowerOfTwo = w;
            v--;
            v |= v >> 1;
            v |= v >> 2;
            v |= v >> 4;
            v |= v >> 8;
            v |= v >> 16;
            v++;

            int roundDownPowerOfTwo = v >> 1;

            if (roundDownPowerOfTwo == 0)
                roundUpPowerOfTwo = v;
            else
            {
                int roundUpDistance = Math.Abs(v - w);
                int roundDownDistance = Math.Abs(roundDownPowerOfTwo - w);
                roundUpPowerOfTwo = roundUpDistance < roundDownDistance ? v : roundDownPowerOfTwo;
            }
            return roundUpPowerOfTwo;
        }

        public static System.Drawing.Bitmap RoundBitmap(System.Drawing.Bitmap bmpIn)
        {
            int w = bmpIn.Width;
            int h = bmpIn.Height;

            int round_w = RoundPowerOfTwo(w);
            int round_h = RoundPowerOfTwo(h);

            // A positive mLimitTextures caps each side after rounding; zero or less means no cap.
            if (GltfOptions.mLimitTextures > 0)
            {
                if (round_w > GltfOptions.mLimitTextures)
                    round_w = GltfOptions.mLimitTextures;
                if (round_h > GltfOptions.mLimitTextures)
                    round_h = GltfOptions.mLimitTextures;
            }

            // Returns the same Bitmap object when no resize is needed, and a new one otherwise.
            if (round_w == w && round_h == h)
                return bmpIn;

            return ResizeBitmap(bmpIn, round_w, round_h);
        }

        /// <summary>
        /// Picks the path to write. With overwrite set, an existing file is deleted; if the
        /// deletion throws, numbered names "name_1.ext", "name_2.ext" and so on are tried in its
        /// place. After that, a name that is still taken moves on to the next number, so the PNG
        /// goes to a name that did not exist at check time. The bitmap is rounded before saving and
        /// always stored as PNG, whatever the extension. The returned path is the one actually
        /// used.
        /// </summary>
        public static string SaveBitmap(System.Drawing.Bitmap bmp, string path, bool overwrite)
        {
            string realpath = path;
            int tryCount = 1;
            bool keepTrying = true;

            // Delete file first if overwrite is set to true
            if (overwrite)
            {
                while (keepTrying)
                {
                    try
                    {
                        if (System.IO.File.Exists(realpath))
                            GltfUtility.DeleteFile(realpath);
                        keepTrying = false;
                    }
                    catch
                    {
                        realpath = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(path) + "_" + (tryCount++) + Path.GetExtension(path);
                    }
                }
            }

            while (System.IO.File.Exists(realpath))
            {
                realpath = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(path) + "_" + (tryCount++) + Path.GetExtension(path);
            }

            bmp = RoundBitmap(bmp);
            bmp.Save(realpath, ImageFormat.Png);
            return realpath;
        }

        /// <summary>
        /// Decides whether a bitmap meant as a normal map is really a height or grey map. It reads
        /// 128 pixels at positions from a fixed-seed generator, so the same image gives the same
        /// result on every run, and averages CalculateNormalMapHeuristicValue over them. A mean
        /// above 0.2 means the pixels do not decode to unit vectors, so conversion is needed.
        /// </summary>
        public static unsafe bool DoesRequireNormalConversion(System.Drawing.Bitmap bmp)
        {
            float bluenessheuristic = 0.0f;
            int numtests = 128;
            float thresholdtotest = 0.2f;
            BitmapData sData = GltfUtility.LockBits(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
            int* pSrc = (int*)sData.Scan0.ToPointer();
            System.Random prng = new Random(12345);

            for (int x = 0; x < numtests; x++)
            {
                int xpos = (int)(prng.NextDouble() * bmp.Width);
                int ypos = (int)(prng.NextDouble() * bmp.Height);
                int texel = (ypos * bmp.Width) + xpos;
                int texelValue = *(pSrc + texel);
                System.Drawing.Color c = Color.FromArgb(texelValue);
                Float3 normalValue = new Float3(c.R * (1.0f / 255.0f), c.G * (1.0f / 255.0f), c.B * (1.0f / 255.0f));
                float currheuristic = CalculateNormalMapHeuristicValue(normalValue);
                bluenessheuristic += currheuristic;
            }


            bmp.UnlockBits(sData);

            bluenessheuristic /= numtests;
            if (bluenessheuristic > thresholdtotest)
                return true;

            return false;
        }
        // returns 0 if there is 100% confidence that the texel is a normal map value derived from a height map
        // returns > 0 and <= 1 if we are not sure it comes from a height map
        public static float CalculateNormalMapHeuristicValue(Float3 texel)
        {
            // X, Y and Z are remapped from 0..1 to -1..1.
            Float3 normalvec = new Float3((texel.X - 0.5f) * 2.0f, (texel.Y - 0.5f) * 2.0f, (texel.Z - 0.5f) * 2.0f);
            // Example: bytes (128, 128, 255) decode to about (0.004, 0.004, 1), of length about 1,
            // giving about 0. A mid grey (128, 128, 128) decodes to a length near 0.007 and gives
            // about 0.99.
            return Math.Abs(normalvec.Magnitude() - 1.0f);
        }

        /// <summary>
        /// Writes a new opaque grey bitmap whose value is the integer mean of R, G and B; for
        /// example, (30, 60, 90) becomes 60. The source is only read.
        /// </summary>
        public static unsafe System.Drawing.Bitmap DesaturateBitmap(System.Drawing.Bitmap bmp)
        {
            int width = bmp.Width;
            int height = bmp.Height;
            Bitmap res = CreateBitmap(width, height);
            BitmapData rData = GltfUtility.LockBits(res, new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
            int* pDst = (int*)rData.Scan0.ToPointer();

            BitmapData sData = GltfUtility.LockBits(bmp, new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
            int* pSrc = (int*)sData.Scan0.ToPointer();
            Parallel.For(0, height, (y, state) =>
            {
                int* pStartRow = pSrc + (y * width);
                int* pDstRow = pDst + (y * width);
                for (int x = 0; x < width; x++)
                {
                    int texel = *(pStartRow + x);
                    Color c = Color.FromArgb(texel);
                    byte newVal = (byte)((c.R + c.G + c.B) / 3);
                    *(pDstRow + x) = Color.FromArgb(255, newVal, newVal, newVal).ToArgb();
                }
            });
            bmp.UnlockBits(sData);
            res.UnlockBits(rData);
            return res;
        }

        /// <summary>
        /// Copies the green channel into R, G and B of a new opaque bitmap, so only green survives,
        /// as grey.
        /// </summary>
        public static unsafe System.Drawing.Bitmap makeAOBitmap(System.Drawing.Bitmap bmp)
        {
            int width = bmp.Width;
            int height = bmp.Height;
            Bitmap res = CreateBitmap(width, height);
            BitmapData rData = GltfUtility.LockBits(res, new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
            int* pDst = (int*)rData.Scan0.ToPointer();

            BitmapData sData = GltfUtility.LockBits(bmp, new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
            int* pSrc = (int*)sData.Scan0.ToPointer();
            Parallel.For(0, height, (y, state) =>
            {
                int* pStartRow = pSrc + (y * width);
                int* pDstRow = pDst + (y * width);
                for (int x = 0; x < width; x++)
                {
                    int texel = *(pStartRow + x);
                    Color c = Color.FromArgb(texel);
                    *(pDstRow + x) = Color.FromArgb(255, c.G, c.G, c.G).ToArgb();
                }
            });
            bmp.UnlockBits(sData);
            res.UnlockBits(rData);
            return res;
        }

        /// <summary>
        /// Adds the offset, then wraps the coordinate into the image like a tiled texture; for
        /// example, u = -1 on a 256-wide image reads column 255. Returns RGB scaled to 0..1. The
        /// loops handle offsets of any size but need positive width and height.
        /// </summary>
        public static unsafe Float3 SampleBitmap(int* img, int u, int v, int width, int height, int offX = 0, int offY = 0)
        {
            u += offX;
            v += offY;
            while (u < 0)
                u += width;
            while (v < 0)
                v += height;
            while (u >= width)
                u -= width;
            while (v >= height)
                v -= height;
            int texel = *(img + (v * width) + u);
            Color c = Color.FromArgb(texel);
            return new Float3(c.R * (1.0f / 255.0f), c.G * (1.0f / 255.0f), c.B * (1.0f / 255.0f));
        }

        /// <summary>
        /// Treats the red channel as height; all channels are equal after DesaturateBitmap. It
        /// takes forward differences to the right and lower neighbours, wrapping at the edges. The
        /// cross product of (1, 0, 10·dx) and (0, 1, 10·dy) points along (-10·dx, -10·dy, 1); it is
        /// normalized and mapped from -1..1 to 0..255. A flat area gives (127, 127, 255), and dx =
        /// 0.1 with dy = 0 gives about (37, 127, 217).
        /// </summary>
        public static unsafe System.Drawing.Bitmap BitmapHeightToNormalMap(System.Drawing.Bitmap bmp)
        {
            Bitmap res = CreateBitmap(bmp.Width, bmp.Height);
            BitmapData rData = GltfUtility.LockBits(res, new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
            int* pDst = (int*)rData.Scan0.ToPointer();

            BitmapData sData = GltfUtility.LockBits(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
            int* pSrc = (int*)sData.Scan0.ToPointer();
            int width = bmp.Width;
            int height = bmp.Height;
            Float2 size = new Float2(1.0f, 0.0f);
            int[] off = new int[3] { -1, 0, 1 };
            // Multiplies the height differences, so a larger depth gives steeper normals.
            float depth = 10.0f;
            Parallel.For(0, height, (y, state) =>
            {
                int* pDstRow = pDst + (y * width);
                for (int x = 0; x < width; x++)
                {
                    float s11 = SampleBitmap(pSrc, x, y, width, height, off[1], off[1]).X;
                    float s10 = SampleBitmap(pSrc, x, y, width, height, off[2], off[1]).X;
                    float s01 = SampleBitmap(pSrc, x, y, width, height, off[1], off[2]).X;
                    Float3 va = Float3.Normalize(new Float3(size.X, size.Y, depth * (s10 - s11)));
                    Float3 vb = Float3.Normalize(new Float3(size.Y, size.X, depth * (s01 - s11)));
                    Float3 bump = Float3.Normalize(Float3.Cross(va, vb));
                    bump *= 0.5f;
                    bump += 0.5f;
                    bump = Float3.Clamp(bump, new Float3(0, 0, 0), new Float3(1, 1, 1));
                    bump *= 255.0f;
                    Color newVal = Color.FromArgb(255, (int)bump.X, (int)bump.Y, (int)bump.Z);
                    *(pDstRow + x) = newVal.ToArgb();
                }
            });
            bmp.UnlockBits(sData);
            res.UnlockBits(rData);
            return res;
        }

        /// <summary>
        /// Clamps only from above; for example, 1.5 becomes 255 rather than wrapping.
        /// </summary>
        private static byte ConvertFloatToByte(float v)
        {
            return (byte)(Math.Min(v * 255.0f, 255));
        }
        /// <summary>
        /// Returns null when neither loader yields a bitmap, or when the fallback image is in a
        /// format other than ARGB8 or ARGB16F. Exceptions from both loaders are swallowed.
        /// </summary>
        public static unsafe System.Drawing.Bitmap LoadBitmap(string path, bool asNormalMap = false, bool asAO = false)
        {
            System.Drawing.Bitmap bmp = null;

            try
            {
                // A file that GDI+ opens as something other than a Bitmap leaves bmp null and
                // falls through to the second loader.
                System.Drawing.Image im = System.Drawing.Image.FromFile(path, true);
                if (im != null)
                    bmp = im as Bitmap;
            }
            catch
            {
            }

            if (bmp == null)
            {
                Daldarix.Exchange.Imaging.Types.Image image = null;

                try
                {
                    image = DirectDrawImageLoadSave.Load(path);
                }
                catch { }

                if (image != null)
                {
                    ImageBufferFormat imgFormat = image.PrimaryImageBuffer.Format;
                    if (imgFormat == ImageBufferFormat.ARGB8)
                    {
                        byte[] data = image.PrimaryImageBuffer.PixelData;
                        bmp = new System.Drawing.Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                        BitmapData sData = GltfUtility.LockBits(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
                        int* pDst = (int*)sData.Scan0.ToPointer();
                        int width = bmp.Width;
                        int height = bmp.Height;
                        Parallel.For(0, height, (i, state) =>
                        {
                            for (int j = 0; j < width; j++)
                            {
                                // Despite the variable names, FromArgb below takes its arguments
                                // as alpha, red, green, blue. So byte 0 of each 4-byte pixel ends
                                // up as blue, byte 1 as green, byte 2 as red and byte 3 as alpha.
                                int offset = ((i * width) + j) * 4;
                                byte A = data[offset + 0];
                                byte B = data[offset + 1];
                                byte G = data[offset + 2];
                                byte R = data[offset + 3];
                                int texelValue = System.Drawing.Color.FromArgb(R, G, B, A).ToArgb();
                                int* pTexels = (pDst + i * width);
                                *(pTexels + j) = texelValue;
                            }
                        });
                        bmp.UnlockBits(sData);
                    }
                    else if (imgFormat == ImageBufferFormat.ARGB16F)
                    {
                        byte[] data = image.PrimaryImageBuffer.PixelData;
                        bmp = new System.Drawing.Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                        BitmapData sData = GltfUtility.LockBits(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
                        int* pDst = (int*)sData.Scan0.ToPointer();
                        int width = bmp.Width;
                        int height = bmp.Height;
                        Parallel.For(0, height, (i, state) =>
                        {
                            for (int j = 0; j < width; j++)
                            {
                                // Half-float pixels use 8 bytes each, 2 per channel, in R, G, B, A
                                // order.
                                int offset = ((i * width) + j) * 8;
                                float R = BitConverterHalf.ToSingle(data, offset + 0);
                                float G = BitConverterHalf.ToSingle(data, offset + 2);
                                float B = BitConverterHalf.ToSingle(data, offset + 4);
                                float A = BitConverterHalf.ToSingle(data, offset + 6);
                                // Half-float values above 1 saturate at 255.
                                byte Ab = ConvertFloatToByte(A);
                                byte Bb = ConvertFloatToByte(B);
                                byte Gb = ConvertFloatToByte(G);
                                byte Rb = ConvertFloatToByte(R);
                                int texelValue = System.Drawing.Color.FromArgb(Ab, Rb, Gb, Bb).ToArgb();
                                int* pTexels = (pDst + i * width);
                                *(pTexels + j) = texelValue;
                            }
                        });
                        bmp.UnlockBits(sData);
                    }
                }
            }
            // if texture was loaded as normal map still,
            if (bmp != null && asNormalMap && DoesRequireNormalConversion(bmp))
            {
                bmp = DesaturateBitmap(bmp);
                bmp = BitmapHeightToNormalMap(bmp);
            }
            // asAO is applied after any normal conversion, so asking for both yields the green
            // channel of the generated normal map.
            if (bmp != null && asAO)
            {
                bmp = makeAOBitmap(bmp);
            }
            return bmp;
        }
    }
}
