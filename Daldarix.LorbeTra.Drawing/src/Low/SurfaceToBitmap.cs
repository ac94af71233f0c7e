/*
 * Reads GPU textures back to the CPU and returns them as a GDI+ Bitmap, a WPF BitmapImage or raw
 * pixel bytes in a MemoryStream. Each public entry point first checks for a device and a source.
 * Multisampled sources are resolved to a single-sample texture. The result is copied into a
 * CPU-readable staging texture taken from a small cache keyed by resolution and format. Float
 * surfaces may be converted per pixel to 8-bit BGRA before encoding or a row-by-row byte copy. The
 * cache holds up to four staging textures, replaces the least recently used one, and is emptied
 * whenever the device context raises its VRAM-cleaning, device-lost or disposing events.
 */
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Rectangle = System.Drawing.Rectangle;

namespace Daldarix.LorbeTra.Drawing.Low
{
    /// <summary>
    /// Textures handed back by the private helpers belong to the surface cache, so callers never
    /// dispose them, and a later request for another size or format may replace them.
    /// </summary>
    public class SurfaceToBitmap
    {
        /// <summary>
        /// Once four distinct resolution/format pairs are cached, a fifth pair rebuilds the entry
        /// with the smallest LastUsed instead of growing the list.
        /// </summary>
        private const int MaxSurfaceCacheCount = 4;

        /// <summary>
        /// Counter stamped onto an entry on every hit or creation, so a lower LastUsed means less
        /// recently used; FlushAllSystemSurfaces resets it to zero.
        /// </summary>
        private long CurrentUsageCount = 0;
        /// <summary>
        /// A new entry is added only when no entry matches the resolution and format, so each pair
        /// appears at most once.
        /// </summary>
        private readonly List<SystemMemorySurfaceCacheEntry> surfaceCache = new List<SystemMemorySurfaceCacheEntry>();
        private readonly Common.Interfaces.Framework.IDeviceContext deviceContext;

        public SurfaceToBitmap(Common.Interfaces.Framework.IDeviceContext deviceContext)
        {
            this.deviceContext = deviceContext;

            // Staging textures are created on this device, so all three events drop the whole
            // cache rather than keep textures the device may no longer back.
            deviceContext.CleaningVram += deviceContext_CleaningVram;
            deviceContext.DeviceLostEvent += deviceContext_DeviceLostEvent;
            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposingEvent;
        }

        /// <summary>
        /// Converts a GPU Texture2D to a Bitmap.
        /// This process is CPU intensive but has a cap on how much memory will be used over the runtime of the application.
        /// </summary>
        public Bitmap ConvertGPUSurfaceToBitmap(Texture2D src, bool dumpAlpha)
        {
            // With no device or no source, null is returned before the cache is touched.
            if (deviceContext == null ||
                deviceContext.Device == null ||
                src == null)
            {
                return null;
            }

            // The returned staging texture is owned by the cache and must not be disposed here.
            Texture2D systemMemorySurface = ConvertGPUSurfaceToSystemMemorySurface(src);

            // Fast path for LDR surfaces.
            if (systemMemorySurface.Description.Format == Format.R8G8B8A8_UNorm)
            {
                return ConvertLDRSystemMemorySurfaceToBitmap(systemMemorySurface, dumpAlpha);
            }

            // B8G8R8X8 is rejected outright instead of going through the non-LDR conversion below.
            if (systemMemorySurface.Description.Format == Format.B8G8R8X8_UNorm)
            {
                throw new NotImplementedException("Bitmap output must use Format.R8G8B8A8_UNorm.");
            }

            // Float surfaces are converted pixel by pixel into a B8G8R8A8 staging texture; any
            // other format is copied into it with CopyResource.
            Texture2D systemMemorySurfaceLDR = ConvertNonLDRSystemMemorySurfaceToLDRSystemMemorySurface(systemMemorySurface);

            // Write the surface into a bitmap
            return ConvertLDRSystemMemorySurfaceToBitmap(systemMemorySurfaceLDR, dumpAlpha);
        }

        /// <summary>
        /// Converts a GPU Texture2D to a BitmapImage.
        /// This process is CPU intensive but has a cap on how much memory will be used over the runtime of the application.
        /// </summary>
        public BitmapImage ConvertGPUSurfaceToBitmapImage(Texture2D src, bool dumpAlpha)
        {
            if (deviceContext == null ||
                deviceContext.Device == null ||
                src == null)
            {
                return null;
            }

            Texture2D systemMemorySurface = ConvertGPUSurfaceToSystemMemorySurface(src);

            // Fast path for LDR surfaces.
            if (systemMemorySurface.Description.Format == Format.R8G8B8A8_UNorm)
            {
                return ConvertLDRSystemMemorySurfaceToBitmapImage(systemMemorySurface, dumpAlpha);
            }

            if (systemMemorySurface.Description.Format == Format.B8G8R8X8_UNorm)
            {
                throw new NotImplementedException("BitmapImage output must use Format.R8G8B8A8_UNorm.");
            }

            Texture2D systemMemorySurfaceLDR = ConvertNonLDRSystemMemorySurfaceToLDRSystemMemorySurface(systemMemorySurface);

            // Write the surface into a bitmap
            return ConvertLDRSystemMemorySurfaceToBitmapImage(systemMemorySurfaceLDR, dumpAlpha);
        }

        /// <summary>
        /// This function writes the GPU surface information to a provided stream as raw bytes
        /// </summary>
        public bool ConvertGPUSurfaceToMemoryStream(Texture2D src, MemoryStream stream)
        {
            if (deviceContext == null ||
                deviceContext.Device == null ||
                src == null)
            {
                return false;
            }

            Texture2D systemMemorySurface = ConvertGPUSurfaceToSystemMemorySurface(src);

            // Fast path for LDR surfaces.
            if (systemMemorySurface.Description.Format == Format.B8G8R8A8_UNorm)
            {
                return ConvertSystemMemorySurfaceToMemoryStream(systemMemorySurface, stream);
            }

            if (systemMemorySurface.Description.Format == Format.R8G8B8A8_UNorm)
            {
                throw new NotImplementedException("MemoryStream output must use Format.B8G8R8A8_UNorm).");
            }

            Texture2D systemMemorySurfaceLDR = ConvertNonLDRSystemMemorySurfaceToLDRSystemMemorySurface(systemMemorySurface);

            // Write the surface into the memory stream
            return ConvertSystemMemorySurfaceToMemoryStream(systemMemorySurfaceLDR, stream);
        }

        /// <summary>
        /// This function writes the GPU surface information to a provided stream as raw bytes
        /// </summary>
        public bool ConvertGPUSurfaceToHDRMemoryStream(Texture2D src, MemoryStream stream)
        {
            if (deviceContext == null ||
                deviceContext.Device == null ||
                src == null)
            {
                return false;
            }

            // The HDR path keeps the source format, so float surfaces are written at 16 or 8 bytes
            // per pixel instead of being reduced to 8-bit.
            Texture2D systemMemorySurface = ConvertGPUHDRSurfaceToSystemMemoryHDRSurface(src);

            // An 8-bit BGRA surface makes this return false, leaving the stream untouched.
            if (systemMemorySurface.Description.Format == Format.B8G8R8A8_UNorm)
            {
                return false;
            }

            // Write the surface into the memory stream
            return ConvertSystemMemorySurfaceToMemoryStream(systemMemorySurface, stream);
        }

        /// <summary>
        /// Copies a Texture2D from the GPU to a System accessible Texture2D preserving the input Texture2D description.
        /// Use this in your non performance critical path code.
        /// </summary>
        private Texture2D ConvertGPUSurfaceToSystemMemorySurface(Texture2D src)
        {
            // A sample count of one or less means the texture is not multisampled and can be
            // copied directly; Direct3D 11 CopyResource needs matching sample counts, so
            // multisampled textures are resolved first.
            if (src.Description.SampleDescription.Count <= 1)
            {
                return ConvertGPUNormalSurfaceToSystemMemorySurface(src);
            }
            else
            {
                // The resolved temporary texture is disposed on leaving the using block, after its
                // copy into the cached staging texture has been issued; only the staging texture
                // is returned.
                using (Texture2D antialiasedToNormalDest = ConvertGPUAntialiasedSurfaceToGPUNormalSurface(src))
                {
                    return ConvertGPUNormalSurfaceToSystemMemorySurface(antialiasedToNormalDest);
                }
            }
        }

        private Texture2D ConvertGPUNormalSurfaceToSystemMemorySurface(Texture2D src)
        {
            // The staging texture matches the source in width, height and format, which
            // CopyResource requires.
            Texture2D destSystemMemorySurface = FindOrBuildCachedSurface(new Int2(src.Description.Width, src.Description.Height), src.Description.Format);
            deviceContext.ImmediateContext.CopyResource(src, destSystemMemorySurface);

            return destSystemMemorySurface;
        }

        private Texture2D ConvertGPUHDRSurfaceToSystemMemoryHDRSurface(Texture2D src)
        {
            if (src.Description.SampleDescription.Count <= 1)
            {
                return ConvertGPUNormalHDRSurfaceToSystemMemoryHDRSurface(src);
            }
            else
            {
                using (Texture2D antialiasedToNormalDest = ConvertGPUAntialiasedSurfaceToGPUNormalSurface(src))
                {
                    return ConvertGPUNormalHDRSurfaceToSystemMemoryHDRSurface(antialiasedToNormalDest);
                }
            }
        }

        private Texture2D ConvertGPUNormalHDRSurfaceToSystemMemoryHDRSurface(Texture2D src)
        {
            // Same lookup and copy as the LDR variant; the staging texture keeps the source's
            // float format.
            Texture2D destSystemMemorySurface = FindOrBuildCachedSurface(new Int2(src.Description.Width, src.Description.Height), src.Description.Format);
            deviceContext.ImmediateContext.CopyResource(src, destSystemMemorySurface);

            return destSystemMemorySurface;
        }

        /// <summary>
        /// Builds a single-sample, default-usage texture of the same size and format, then resolves
        /// subresource 0 of the multisampled source into it; the caller owns and disposes the
        /// result.
        /// </summary>
        private Texture2D ConvertGPUAntialiasedSurfaceToGPUNormalSurface(Texture2D src)
        {
            Texture2DDescription gpuNormalDesc = new Texture2DDescription();
            gpuNormalDesc.ArraySize = 1;
            gpuNormalDesc.BindFlags = 0;
            gpuNormalDesc.CpuAccessFlags = 0;
            gpuNormalDesc.Format = src.Description.Format;
            gpuNormalDesc.Height = src.Description.Height;
            gpuNormalDesc.Width = src.Description.Width;
            gpuNormalDesc.MipLevels = 1;
            gpuNormalDesc.OptionFlags = 0;
            gpuNormalDesc.Usage = SharpDX.Direct3D11.ResourceUsage.Default;
            // Count 1 and quality 0 describe a non-multisampled texture, as required for a resolve
            // destination.
            gpuNormalDesc.SampleDescription = new SampleDescription(1, 0);

            Texture2D tempTextureDeviceSurface = new Texture2D(deviceContext.Device, gpuNormalDesc);

            deviceContext.ImmediateContext.ResolveSubresource(
                src,
                0,
                tempTextureDeviceSurface,
                0,
                tempTextureDeviceSurface.Description.Format);

            return tempTextureDeviceSurface;
        }

        /// <summary>
        /// Converts a System memory accessible surface to a bitmap.
        /// This copies data from the GPU to the SYSTEM memory
        /// </summary>
        private Bitmap ConvertLDRSystemMemorySurfaceToBitmap(Texture2D surface, bool dumpAlpha)
        {
            try
            {
                Bitmap b = null;

                SharpDX.Direct3D9.ImageFileFormat destinationFileFormat;
                // True selects BMP encoding and false selects PNG; the encoded bytes are decoded
                // again by the Bitmap constructor below.
                if (dumpAlpha == true)
                {
                    destinationFileFormat = SharpDX.Direct3D9.ImageFileFormat.Bmp;
                }
                else
                {
                    destinationFileFormat = SharpDX.Direct3D9.ImageFileFormat.Png;
                }

                // The initial capacity is four bytes per pixel, for example 1920 x 1080 gives
                // 8,294,400 bytes; the stream grows if the encoded image is larger.
                using (MemoryStream gs = new MemoryStream(surface.Description.Width * surface.Description.Height * 4))
                {
                    // Writes the staging surface into gs in the chosen file format.
                    Texture2DUtils.ToStream(deviceContext.Device, deviceContext.ImmediateContext, surface, destinationFileFormat, gs);

                    // A GDI+ Bitmap built from a stream depends on that stream, so its pixels are
                    // drawn into a fresh Bitmap that stays valid after gs is disposed.
                    using (Bitmap loadedBmp = new Bitmap(gs))
                    {
                        b = new Bitmap(loadedBmp.Width, loadedBmp.Height, loadedBmp.PixelFormat);
                        using (Graphics graphics = Graphics.FromImage(b))
                        {
                            graphics.DrawImage(loadedBmp, new Rectangle(new System.Drawing.Point(0, 0), new System.Drawing.Size(loadedBmp.Width, loadedBmp.Height)));
                        }
                    }

                    gs.Close();
                }

                // Any exception while encoding or decoding is swallowed and null is returned, the
                // same result as for missing input.
                return b;
            }
            catch
            {
                // do nothing        
            }

            return null;
        }

        private BitmapImage ConvertLDRSystemMemorySurfaceToBitmapImage(Texture2D surface, bool dumpAlpha)
        {
            try
            {
                SharpDX.Direct3D9.ImageFileFormat destinationFileFormat;
                if (dumpAlpha == true)
                {
                    destinationFileFormat = SharpDX.Direct3D9.ImageFileFormat.Bmp;
                }
                else
                {
                    destinationFileFormat = SharpDX.Direct3D9.ImageFileFormat.Png;
                }

                using (MemoryStream gs = new MemoryStream(surface.Description.Width * surface.Description.Height * 4))
                {
                    Texture2DUtils.ToStream(deviceContext.Device, deviceContext.ImmediateContext, surface, destinationFileFormat, gs);

                    // Rewinds so the whole encoded image is read from its start into an array
                    // owned by a new stream for the BitmapImage.
                    gs.Seek(0, System.IO.SeekOrigin.Begin);
                    byte[] data = new byte[gs.Length];
                    gs.Read(data, 0, (int)gs.Length);
                    MemoryStream imageMs = new MemoryStream(data);

                    // Do not put this within a using block. This stream must remain alive after the function completes.
                    BitmapImage bmp = new BitmapImage();
                    // OnLoad makes EndInit decode all pixels at once, so the image does not keep
                    // reading imageMs; Freeze makes it immutable so it can be used from other
                    // threads.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.BeginInit();
                    bmp.StreamSource = imageMs;
                    bmp.EndInit();
                    bmp.Freeze();

                    gs.Close();

                    return bmp;
                }
            }
            catch
            {
                // do nothing        
            }

            return null;
        }

        private bool ConvertSystemMemorySurfaceToMemoryStream(Texture2D surface, System.IO.MemoryStream memoryStream)
        {
            try
            {
                // Mapping exposes the staging texture's memory with a RowPitch that may exceed
                // width times bytes per pixel, which is why rows are copied one at a time below.
                DataBox dataBox = deviceContext.ImmediateContext.MapSubresource(surface, 0, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out SharpDX.DataStream dataStream);

                // Bytes per pixel: 16 for RGBA 32-bit float, 8 for RGBA 16-bit float, and 4 for
                // every other format.
                int componentSize = 4;
                if (surface.Description.Format == SharpDX.DXGI.Format.R32G32B32A32_Float)
                {
                    componentSize = 16;
                }
                else if (surface.Description.Format == SharpDX.DXGI.Format.R16G16B16A16_Float)
                {
                    componentSize = 8;
                }

                int destWidth = surface.Description.Width;
                int destHeight = surface.Description.Height;

                // Capacity is only grown, never shrunk; SetLength then fixes the exact size, for
                // example 256 x 128 at 8 bytes gives 262,144.
                if (memoryStream.Capacity < (destWidth * destHeight * componentSize))
                {
                    memoryStream.Capacity = destWidth * destHeight * componentSize;
                }

                memoryStream.SetLength(destWidth * destHeight * componentSize);
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);

                for (int destY = 0; destY < destHeight; ++destY)
                {
                    // With width 100 at 4 bytes, a row holds 400 bytes but may start every 512
                    // bytes; the source seeks by RowPitch, while the output is packed at 400 * y.
                    dataStream.Seek(dataBox.RowPitch * destY, System.IO.SeekOrigin.Begin);

                    // Writes straight into the stream's underlying buffer, bypassing its position,
                    // which is why the length was set beforehand.
                    dataStream.ReadRange(memoryStream.GetBuffer(), destWidth * componentSize * destY, destWidth * componentSize);
                }

                // Rewinds so the caller reads the pixels from the start.
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                deviceContext.ImmediateContext.UnmapSubresource(surface, 0);

                return true;
            }
            catch
            {
                // do nothing        
            }

            return false;
        }

        private Texture2D ConvertNonLDRSystemMemorySurfaceToLDRSystemMemorySurface(Texture2D src)
        {
            // The destination is a B8G8R8A8 staging texture of the same size, taken from the
            // cache.
            Texture2D destSystemMemorySurfaceLDR = FindOrBuildCachedSurface(new Int2(src.Description.Width, src.Description.Height), SharpDX.DXGI.Format.B8G8R8A8_UNorm);
            Format srcFormat = src.Description.Format;
            // Formats other than 16- or 32-bit float get no per-pixel conversion; the resource is
            // copied as is.
            if (srcFormat != Format.R16G16B16A16_Float && srcFormat != Format.R32G32B32A32_Float)
            {
                deviceContext.ImmediateContext.CopyResource(src, destSystemMemorySurfaceLDR);
                return destSystemMemorySurfaceLDR;
            }

            // Float surfaces are converted per pixel on the CPU, clamped to 0..1.
            DataBox srcBox = deviceContext.ImmediateContext.MapSubresource(src, 0, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out DataStream srcStream);
            // The nested finally blocks unmap both textures even if the second map or the pixel
            // loop throws.
            try
            {
                DataBox destBox = deviceContext.ImmediateContext.MapSubresource(destSystemMemorySurfaceLDR, 0, 0, MapMode.Write, SharpDX.Direct3D11.MapFlags.None, out DataStream destStream);
                try
                {
                    int width = src.Description.Width;
                    int height = src.Description.Height;
                    for (int y = 0; y < height; ++y)
                    {
                        // Each row starts at RowPitch * y because rows may be padded; the long
                        // cast keeps the product from overflowing int.
                        srcStream.Seek((long)srcBox.RowPitch * y, System.IO.SeekOrigin.Begin);
                        destStream.Seek((long)destBox.RowPitch * y, System.IO.SeekOrigin.Begin);
                        for (int x = 0; x < width; ++x)
                        {
                            // Half-float pixels are decoded by ReadFromImage; 32-bit pixels are
                            // read as four floats in R, G, B, A order.
                            Color4F c = srcFormat == Format.R16G16B16A16_Float
                                ? ReadFromImage(srcStream, Common.Interfaces.Draw.Format.R16G16B16A16_Float)
                                : new Common.Base.Types.Color4F(srcStream.Read<float>(), srcStream.Read<float>(), srcStream.Read<float>(), srcStream.Read<float>());
                            // Channels are written in B, G, R, A byte order to match the B8G8R8A8
                            // destination.
                            destStream.WriteByte(ToUNormByte(c.b));
                            destStream.WriteByte(ToUNormByte(c.g));
                            destStream.WriteByte(ToUNormByte(c.r));
                            destStream.WriteByte(ToUNormByte(c.a));
                        }
                    }
                }
                finally
                {
                    deviceContext.ImmediateContext.UnmapSubresource(destSystemMemorySurfaceLDR, 0);
                }
            }
            finally
            {
                deviceContext.ImmediateContext.UnmapSubresource(src, 0);
            }

            return destSystemMemorySurfaceLDR;
        }

        /// <summary>
        /// Clamps to 0..1, scales to 255 and adds 0.5 before truncating, which rounds: 0.5 gives
        /// 128, 1.7 gives 255 and -0.2 gives 0.
        /// </summary>
        private static byte ToUNormByte(float value)
        {
            return (byte)(Math.Max(0.0f, Math.Min(1.0f, value)) * 255.0f + 0.5f);
        }

        /// <summary>
        /// Reads one pixel from the stream's current position and advances it by that pixel's size;
        /// multi-byte channels are taken low byte first.
        /// </summary>
        private Color4F ReadFromImage(DataStream gs, Common.Interfaces.Draw.Format format)
        {
            switch (format)
            {
                // Reads bytes in B, G, R, A order and divides each by 255, so 255 maps to 1.0.
                case Common.Interfaces.Draw.Format.B8G8R8A8_UNorm:
                    return new Common.Base.Types.Color4F
                    {
                        b = (byte)gs.ReadByte() / 255.0f,
                        g = (byte)gs.ReadByte() / 255.0f,
                        r = (byte)gs.ReadByte() / 255.0f,
                        a = (byte)gs.ReadByte() / 255.0f
                    };

                case Common.Interfaces.Draw.Format.R16G16B16A16_UInt:
                    {
                        // Low byte first: the bytes 0x34 then 0x12 give 0x1234, and dividing by
                        // 65535 maps the full range to 0..1.
                        UInt16 r = (UInt16)(gs.ReadByte() + (gs.ReadByte() << 8));
                        UInt16 g = (UInt16)(gs.ReadByte() + (gs.ReadByte() << 8));
                        UInt16 b = (UInt16)(gs.ReadByte() + (gs.ReadByte() << 8));
                        UInt16 a = (UInt16)(gs.ReadByte() + (gs.ReadByte() << 8));

                        return new Common.Base.Types.Color4F(
                            r / 65535.0f,
                            g / 65535.0f,
                            b / 65535.0f,
                            a / 65535.0f);
                    }
                case Common.Interfaces.Draw.Format.R16G16B16A16_Float:
                    {
                        // The raw 16-bit pattern of each channel is handed to
                        // DrawHelpers.FloatFromHalf rather than scaled.
                        UInt16 r = (UInt16)(gs.ReadByte() + (gs.ReadByte() << 8));
                        UInt16 g = (UInt16)(gs.ReadByte() + (gs.ReadByte() << 8));
                        UInt16 b = (UInt16)(gs.ReadByte() + (gs.ReadByte() << 8));
                        UInt16 a = (UInt16)(gs.ReadByte() + (gs.ReadByte() << 8));

                        return new Common.Base.Types.Color4F(
                            DrawHelpers.FloatFromHalf(r),
                            DrawHelpers.FloatFromHalf(g),
                            DrawHelpers.FloatFromHalf(b),
                            DrawHelpers.FloatFromHalf(a));
                    }

                // A single channel goes to red, with green and blue at zero and alpha at one.
                case Common.Interfaces.Draw.Format.R16_Float:
                    {
                        UInt16 r = (UInt16)(gs.ReadByte() + (gs.ReadByte() << 8));

                        return new Common.Base.Types.Color4F(
                            DrawHelpers.FloatFromHalf(r),
                            0.0f,
                            0.0f,
                            1.0f);
                    }

                case Common.Interfaces.Draw.Format.R32_Float:
                    {
                        // The four bytes are kept in stream order; BitConverter reads them in the
                        // machine's byte order.
                        byte[] bytes = new byte[4] { (byte)gs.ReadByte(), (byte)gs.ReadByte(), (byte)gs.ReadByte(), (byte)gs.ReadByte() };
                        return new Common.Base.Types.Color4F(
                            BitConverter.ToSingle(bytes, 0),
                            0.0f,
                            0.0f,
                            1.0f);
                    }
                default:

                    // Unsupported formats are logged and yield transparent black without reading,
                    // so the stream position does not move.
                    ConsoleOutput.Error("Unsupported Direct3D format for read-back:" + format.ToString());
                    return new Common.Base.Types.Color4F(0, 0, 0, 0);
            }
        }

        private Texture2D FindOrBuildCachedSurface(Int2 res, Format format)
        {
            // A hit requires an exact match on both resolution and format.
            SystemMemorySurfaceCacheEntry cachedSurface = surfaceCache.FirstOrDefault(x => x.Resolution == res && x.Format == format);

            if (cachedSurface == null)
            {
                // Below the cap, a new staging texture is created with CPU read and write access,
                // one mip level, no bind flags and no multisampling.
                if (surfaceCache.Count < MaxSurfaceCacheCount)
                {
                    Texture2DDescription gpuSystemDesc = new Texture2DDescription
                    {
                        ArraySize = 1,
                        BindFlags = SharpDX.Direct3D11.BindFlags.None,
                        CpuAccessFlags = CpuAccessFlags.Read | CpuAccessFlags.Write,
                        MipLevels = 1,
                        OptionFlags = ResourceOptionFlags.None,
                        Usage = SharpDX.Direct3D11.ResourceUsage.Staging,
                        SampleDescription = new SampleDescription(1, 0),
                        Format = format,
                        Height = res.y,
                        Width = res.x
                    };

                    cachedSurface = new SystemMemorySurfaceCacheEntry
                    {
                        TextureDescription = gpuSystemDesc,
                        Texture = new Texture2D(deviceContext.Device, gpuSystemDesc),
                        Resolution = res,
                        Format = format
                    };

                    surfaceCache.Add(cachedSurface);
                }
                else
                {
                    // When full, the entry with the smallest LastUsed is evicted; any texture
                    // previously returned from that entry is disposed here.
                    cachedSurface = surfaceCache.OrderBy(x => x.LastUsed).First();

                    cachedSurface.Texture.Dispose();

                    // Reuses the stored description so only size and format change when the
                    // texture is rebuilt.
                    Texture2DDescription desc = cachedSurface.TextureDescription;
                    desc.Format = format;
                    desc.Height = res.Y;
                    desc.Width = res.X;
                    cachedSurface.TextureDescription = desc;

                    cachedSurface.Texture = new Texture2D(deviceContext.Device, desc);
                    cachedSurface.Resolution = res;
                    cachedSurface.Format = format;
                }
            }

            // Post-increment, so the first use after a flush is stamped 0 and each later use gets
            // a strictly larger stamp.
            cachedSurface.LastUsed = CurrentUsageCount++;
            return cachedSurface.Texture;
        }

        /// <summary>
        /// The staging textures belong to the device, so they are released while it is being
        /// disposed.
        /// </summary>
        private void deviceContext_DeviceDisposingEvent(object sender, EventArgs e)
        {
            FlushAllSystemSurfaces();
        }

        private void deviceContext_DeviceLostEvent(object sender, EventArgs e)
        {
            FlushAllSystemSurfaces();
        }

        private void deviceContext_CleaningVram(object sender, CleaningVramEventArgs e)
        {
            FlushAllSystemSurfaces();
        }

        /// <summary>
        /// Disposes every cached staging texture, empties the list and resets the usage counter;
        /// the next request builds fresh textures.
        /// </summary>
        private void FlushAllSystemSurfaces()
        {
            foreach (var surface in surfaceCache)
            {
                surface.Texture.Dispose();
                surface.Texture = null;
            }

            surfaceCache.Clear();

            //reset usage stats
            CurrentUsageCount = 0;
        }

        /// <summary>
        /// Pairs a staging texture with its cache key and last-use stamp; the stored description
        /// lets eviction rebuild the texture with the same settings.
        /// </summary>
        private class SystemMemorySurfaceCacheEntry
        {
            public Int2 Resolution { get; set; }
            public Format Format { get; set; }
            public long LastUsed { get; set; }
            public Texture2D Texture { get; set; }
            public Texture2DDescription TextureDescription { get; set; }
        }
    }
}
