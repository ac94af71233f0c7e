/*
 * Copies a GPU texture back to the CPU and turns it into an ARGB8 Image. A multisampled source is
 * first resolved into a temporary single-sample texture. The texture is then copied into a
 * CPU-readable staging texture, and float or half-float data is converted to 8 bits per channel on
 * the CPU. Finally the staging texture is mapped and its pixels are copied into the Image buffer.
 * Staging textures come from a small least-recently-used cache keyed by resolution and format. The
 * class owns and disposes them, and device loss, device disposal and VRAM cleaning all empty that
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Exchange.Imaging.Types;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;

namespace Daldarix.LorbeTra.Drawing.Low {
    /// <summary>
    /// Given a surface to convert, SurfaceToImage will convert it to a CPU image, presumably with some computation performed in it first. This class also
    /// takes care of pooling these resources, so as to avoid creating them on every pass.
    /// </summary>
    public class SurfaceToImage {
        /// <summary>
        /// Its immediate context performs every copy, resolve and map. The constructor subscribes
        /// to its events, so a null context fails there even though ConvertGPUSurfaceToImage also
        /// checks it for null.
        /// </summary>
        private readonly IDeviceContext deviceContext;
        /// <summary>
        /// Caps the number of cached staging textures; once four resolution/format pairs exist, a
        /// new pair evicts the least recently used entry instead of growing the list.
        /// </summary>
        private const int MaxSurfaceCacheCount = 4;
        /// <summary>
        /// Stamp given to an entry each time it is returned, so a larger LastUsed means more
        /// recently used; it restarts at 0 when the cache is flushed.
        /// </summary>
        private long CurrentUsageCount = 0;
        /// <summary>
        /// The entries own their textures, which are disposed on eviction or flush, so callers of
        /// FindOrBuildCachedSurface must not dispose what they get back.
        /// </summary>
        private readonly List<SystemMemorySurfaceCacheEntry> surfaceCache = new List<SystemMemorySurfaceCacheEntry>();

        public SurfaceToImage(IDeviceContext deviceContext) {
            this.deviceContext = deviceContext;
            // Every one of the three handlers flushes the cache, so staging textures built on a
            // lost or disposing device are not reused afterwards.
            deviceContext.CleaningVram += deviceContext_CleaningVram;
            deviceContext.DeviceLostEvent += deviceContext_DeviceLostEvent;
            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposingEvent;
        }

        /// <summary>
        /// Returns null when there is no device or no source, and also when the final pixel copy
        /// throws. With dumpAlpha true the output alpha is forced to 255; with false the source
        /// alpha byte is kept. The source texture is only read, never disposed here.
        /// </summary>
        public Image ConvertGPUSurfaceToImage(Texture2D src, bool dumpAlpha) {
            if(deviceContext == null || deviceContext.Device == null || src == null)
                return null;
            Texture2D systemSurface = ConvertGPUSurfaceToSystemMemorySurface(src);
            // R8G8B8A8 data is already 8 bits per channel, so it goes straight to the pixel copy,
            // which swaps its first and third byte per pixel.
            if(systemSurface.Description.Format == Format.R8G8B8A8_UNorm) {
                //If we are a surface already formatted correctly, just perform our conversion.
                return ConvertLDRSystemMemorySurfaceToImage(systemSurface, dumpAlpha);
            }
            if(systemSurface.Description.Format == Format.B8G8R8X8_UNorm)
                throw new NotImplementedException("Bitmap output must use Format.R8G8B8A8_UNorm.");
            //If we aren't in our output format, we need to convert
            Texture2D resultSurface = ConvertNonLDRSystemMemorySurfaceToLDRSystemMemorySurface(systemSurface);
            return ConvertLDRSystemMemorySurfaceToImage(resultSurface, dumpAlpha);
        }

        /// <summary>
        /// Both branches end in a staging texture owned by the cache; the resolved intermediate is
        /// disposed by the using block once its contents have been copied out.
        /// </summary>
        private Texture2D ConvertGPUSurfaceToSystemMemorySurface(Texture2D src) {
            Texture2D result;
            if(src.Description.SampleDescription.Count <= 1) {
                //If we have no antialiasing, just move src to system memory.
                result = ConvertGPUNormalSurfaceToSystemMemorySurface(src);
            }
            else {
                //If we have antialiasing, we need to resolve src, then move that to system memory.
                using(Texture2D resolved = ConvertGPUAntialiasedSurfaceToGPUNormalSurface(src)) {
                    result = ConvertGPUNormalSurfaceToSystemMemorySurface(resolved);
                }
            }
            return result;
        }
        /// <summary>
        /// CopyResource needs matching dimensions and format, so the staging texture is requested
        /// with exactly the source's size and format.
        /// </summary>
        private Texture2D ConvertGPUNormalSurfaceToSystemMemorySurface(Texture2D src) {
            Int2 srcResolution = new Int2(src.Description.Width, src.Description.Height);
            Texture2D surface = FindOrBuildCachedSurface(srcResolution, src.Description.Format);
            // The copy is queued on the immediate context; the later read map of this staging
            // texture waits for it to finish.
            deviceContext.ImmediateContext.CopyResource(src, surface);
            return surface;
        }
        /// <summary>
        /// Follows the same resolve-then-copy route as ConvertGPUSurfaceToSystemMemorySurface,
        /// through the same cache.
        /// </summary>
        private Texture2D ConvertGPUHDRSurfaceToSystemMemoryHDRSurface(Texture2D src) {
            Texture2D result;
            if (src.Description.SampleDescription.Count <= 1)
            {
                //If we have no antialiasing, just move src to system memory.
                result = ConvertGPUNormalHDRSurfaceToSystemMemoryHDRSurface(src);
            }
            else
            {
                //If we have antialiasing, we need to resolve src, then move that to system memory.
                using (Texture2D resolved = ConvertGPUAntialiasedSurfaceToGPUNormalSurface(src))
                {
                    result = ConvertGPUNormalHDRSurfaceToSystemMemoryHDRSurface(resolved);
                }
            }
            return result;
        }

        private Texture2D ConvertGPUNormalHDRSurfaceToSystemMemoryHDRSurface(Texture2D src) {
            Int2 srcResolution = new Int2(src.Description.Width, src.Description.Height);
            Texture2D surface = FindOrBuildCachedSurface(srcResolution, src.Description.Format);
            deviceContext.ImmediateContext.CopyResource(src, surface);
            return surface;
        }

        /// <summary>
        /// Creates a new single-sample, default-usage texture of the source's size and format; it
        /// is not cached, so the caller owns and disposes it.
        /// </summary>
        private Texture2D ConvertGPUAntialiasedSurfaceToGPUNormalSurface(Texture2D src) {
            //First, build a normal surface out of the antialiased surface.
            Texture2DDescription normalDesc = new Texture2DDescription() {
                ArraySize = 1,
                BindFlags = BindFlags.None,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = src.Description.Format,
                Height = src.Description.Height,
                Width = src.Description.Width,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                Usage = ResourceUsage.Default,
                SampleDescription = new SampleDescription(1, 0)
            };
            Texture2D normalSurface = new Texture2D(deviceContext.Device, normalDesc);
            // Collapses the multisample data of subresource 0 into the single-sample texture,
            // keeping the source format.
            deviceContext.ImmediateContext.ResolveSubresource(src, 0, normalSurface, 0, normalSurface.Description.Format);
            return normalSurface;
        }

        /// <summary>
        /// The finally block unmaps in every case, including when the copy throws and null is
        /// returned, so the cached surface can be mapped again by a later call.
        /// </summary>
        private unsafe Image ConvertLDRSystemMemorySurfaceToImage(Texture2D surface, bool dumpAlpha) {
            try {
                // The output rows are packed at width*4 bytes, while mapped rows are RowPitch
                // bytes apart and may be longer, hence one seek per pixel instead of a block copy.
                Image output = new Image() {PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB8, surface.Description.Width, surface.Description.Height)};
                SharpDX.DataBox mappedData = deviceContext.ImmediateContext.MapSubresource(surface, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out SharpDX.DataStream dataStream);
                if(dumpAlpha) {
                    if(surface.Description.Format == Format.B8G8R8A8_UNorm) {
                        for(int x = 0; x < output.Width; x++) {
                            for(int y = 0; y < output.Height; y++) {
                                // Example: RowPitch 256, width 60, pixel x=3, y=2 reads from byte
                                // 524 and writes output index 492.
                                dataStream.Seek(mappedData.RowPitch * y + x * 4, System.IO.SeekOrigin.Begin);
                                long bufferIndex = output.Width * 4 * y + x * 4;
                                output.PrimaryImageBuffer.PixelData[bufferIndex] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 1] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 2] = (byte)dataStream.ReadByte();
                                // Only three bytes are read; the unread source alpha is skipped
                                // because the next pixel seeks to its own offset.
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 3] = 255;
                            }
                        }
                    }
                    else {
                        //We need to actually write BGRA -> RGBA here, because of DirectX.
                        for (int x = 0; x < output.Width; x++) {
                            for (int y = 0; y < output.Height; y++) {
                                dataStream.Seek(mappedData.RowPitch * y + x * 4, System.IO.SeekOrigin.Begin);
                                long bufferIndex = output.Width * 4 * y + x * 4;
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 2] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 1] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 3] = 255;
                            }
                        }
                    }
                }
                else {
                    // B8G8R8A8 bytes are copied in memory order; any other format, such as
                    // R8G8B8A8 from the caller, gets bytes 0 and 2 swapped.
                    if(surface.Description.Format == Format.B8G8R8A8_UNorm) {
                        for(int x = 0; x < output.Width; x++) {
                            for(int y = 0; y < output.Height; y++) {
                                dataStream.Seek(mappedData.RowPitch * y + x * 4, System.IO.SeekOrigin.Begin);
                                long bufferIndex = output.Width * 4 * y + x * 4;
                                output.PrimaryImageBuffer.PixelData[bufferIndex] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 1] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 2] = (byte)dataStream.ReadByte();
                                // Here the fourth byte is copied, keeping the source alpha.
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 3] = (byte)dataStream.ReadByte();
                            }
                        }
                    }
                    else {
                        //We need to actually write BGRA -> RGBA here, because of DirectX.
                        for(int x = 0; x < output.Width; x++) {
                            for(int y = 0; y < output.Height; y++) {
                                dataStream.Seek(mappedData.RowPitch * y + x * 4, System.IO.SeekOrigin.Begin);
                                long bufferIndex = output.Width * 4 * y + x * 4;
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 2] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 1] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex] = (byte)dataStream.ReadByte();
                                output.PrimaryImageBuffer.PixelData[bufferIndex + 3] = (byte)dataStream.ReadByte();
                            }
                        }
                    }
                }
                return output;
            }
            catch {
                return null;
            }
            finally {
                //No matter what, we need to unmap the texture.
                deviceContext.ImmediateContext.UnmapSubresource(surface, 0);
            }
        }

        /// <summary>
        /// The surface is taken from the cache with format B8G8R8A8; half-float and float sources
        /// are converted per pixel on the CPU, clamped to 0..1, other sources are copied.
        /// </summary>
        private Texture2D ConvertNonLDRSystemMemorySurfaceToLDRSystemMemorySurface(Texture2D src) {
            Int2 srcResolution = new Int2(src.Description.Width, src.Description.Height);
            // Destination staging texture from the cache in B8G8R8A8 at the source size.
            Texture2D LDRsurface = FindOrBuildCachedSurface(srcResolution, Format.B8G8R8A8_UNorm);
            Format srcFormat = src.Description.Format;
            // Formats other than the two float layouts are passed to CopyResource unchanged, with
            // no per-pixel conversion.
            if(srcFormat != Format.R16G16B16A16_Float && srcFormat != Format.R32G32B32A32_Float) {
                deviceContext.ImmediateContext.CopyResource(src, LDRsurface);
                return LDRsurface;
            }
            // The source is mapped for reading first and the destination for writing inside its
            // try; the nested finally blocks unmap the destination, then the source.
            SharpDX.DataBox srcBox = deviceContext.ImmediateContext.MapSubresource(src, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out SharpDX.DataStream srcStream);
            try {
                SharpDX.DataBox destBox = deviceContext.ImmediateContext.MapSubresource(LDRsurface, 0, MapMode.Write, SharpDX.Direct3D11.MapFlags.None, out SharpDX.DataStream destStream);
                try {
                    float[] rgba = new float[4];
                    for(int y = 0; y < srcResolution.y; y++) {
                        // Each row re-seeks by its own RowPitch on both sides to skip row padding;
                        // within a row, reads advance 8 or 16 bytes per pixel and writes advance
                        // 4.
                        srcStream.Seek((long)srcBox.RowPitch * y, System.IO.SeekOrigin.Begin);
                        destStream.Seek((long)destBox.RowPitch * y, System.IO.SeekOrigin.Begin);
                        for(int x = 0; x < srcResolution.x; x++) {
                            // Half-float channels are read as 2-byte values and widened by
                            // DrawHelpers.FloatFromHalf; float channels are read as 4 bytes. Both
                            // are read in R, G, B, A memory order.
                            for(int c = 0; c < 4; c++)
                                rgba[c] = srcFormat == Format.R16G16B16A16_Float ? DrawHelpers.FloatFromHalf(srcStream.Read<ushort>()) : srcStream.Read<float>();
                            // The index c == 3 ? 3 : 2 - c writes rgba[2], rgba[1], rgba[0],
                            // rgba[3], which is B, G, R, A. Each value is clamped to 0..1, scaled
                            // by 255 and rounded by adding 0.5 before truncation: 0.5 gives 128,
                            // 1.7 gives 255 and -0.2 gives 0.
                            for(int c = 0; c < 4; c++)
                                destStream.WriteByte((byte)(Math.Max(0.0f, Math.Min(1.0f, rgba[c == 3 ? 3 : 2 - c])) * 255.0f + 0.5f));
                        }
                    }
                }
                finally {
                    deviceContext.ImmediateContext.UnmapSubresource(LDRsurface, 0);
                }
            }
            finally {
                deviceContext.ImmediateContext.UnmapSubresource(src, 0);
            }
            return LDRsurface;
        }

        /// <summary>
        /// Returns a staging texture with CPU read/write access, one mip and one sample for the
        /// exact resolution and format. A hit reuses the entry, a miss under the cap builds a new
        /// one, and a miss at the cap rebuilds the least recently used entry.
        /// </summary>
        private Texture2D FindOrBuildCachedSurface(Int2 res, Format format) {
            SystemMemorySurfaceCacheEntry entry = surfaceCache.FirstOrDefault(x => x.Resolution == res && x.Format == format);
            if(entry == null) {
                //If we didn't find one, build a new one and add it to our list.
                if(surfaceCache.Count < MaxSurfaceCacheCount) {
                    //If we are below out max count, just add a new entry.
                    Texture2DDescription desc = new Texture2DDescription() {
                        ArraySize = 1,
                        BindFlags = BindFlags.None,
                        CpuAccessFlags = CpuAccessFlags.Read | CpuAccessFlags.Write,
                        MipLevels = 1,
                        OptionFlags = ResourceOptionFlags.None,
                        Usage = ResourceUsage.Staging,
                        SampleDescription = new SampleDescription(1, 0),
                        Format = format,
                        Height = res.y,
                        Width = res.x
                    };
                    entry = new SystemMemorySurfaceCacheEntry() { TextureDescription = desc, Texture = new Texture2D(deviceContext.Device, desc), Resolution = res, Format = format };
                    surfaceCache.Add(entry);
                }
                else {
                    //But if we are, then we need to remove an old surface and replace it with this one.
                    entry = surfaceCache.OrderBy(x => x.LastUsed).First();
                    entry.Texture.Dispose();
                    // The stored description keeps the staging usage and access flags; only format
                    // and size are replaced.
                    Texture2DDescription desc = entry.TextureDescription;
                    desc.Format = format;
                    desc.Height = res.Y;
                    desc.Width = res.X;
                    entry.TextureDescription = desc;
                    entry.Texture = new Texture2D(deviceContext.Device, desc);
                    entry.Resolution = res;
                    entry.Format = format;
                }
            }
            // The stamp is set on hits and misses alike, so the surface just returned carries the
            // highest stamp and is the last candidate for eviction.
            entry.LastUsed = CurrentUsageCount++;
            return entry.Texture;
        }

        /// <summary>
        /// Resolution and Format form the lookup key, LastUsed orders eviction, and
        /// TextureDescription is kept so an evicted entry can be rebuilt with the same flags.
        /// </summary>
        private class SystemMemorySurfaceCacheEntry {
            public Int2 Resolution { get; set; }
            public Format Format { get; set; }
            public long LastUsed { get; set; }
            public Texture2D Texture { get; set; }
            public Texture2DDescription TextureDescription { get; set; }
        }

        private void deviceContext_DeviceDisposingEvent(object sender, EventArgs e) {
            FlushAllSystemSurfaces();
        }

        private void deviceContext_DeviceLostEvent(object sender, EventArgs e) {
            FlushAllSystemSurfaces();
        }

        private void deviceContext_CleaningVram(object sender, CleaningVramEventArgs e) {
            FlushAllSystemSurfaces();
        }

        /// <summary>
        /// Any texture previously returned from the cache is disposed here, and the next request
        /// builds fresh ones.
        /// </summary>
        private void FlushAllSystemSurfaces() {
            //Loop through all our surfaces, dispose them and null them out. Then flush the cache.
            foreach(var surface in surfaceCache) {
                surface.Texture.Dispose();
                surface.Texture = null;
            }
            surfaceCache.Clear();
            CurrentUsageCount = 0;
        }
    }
}
