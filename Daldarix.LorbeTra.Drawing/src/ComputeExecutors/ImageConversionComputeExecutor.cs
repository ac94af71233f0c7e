/*
 * Runs Direct3D 11 compute shaders that convert, compose and blend images, moving pixel data
 * between CPU-side Image buffers and GPU textures. Each operation uploads its inputs into a cached
 * texture, binds a shader, dispatches it onto a cached render target, then reads the render target
 * back through SurfaceToBitmap into the output image's pixel data. Both caches are matched by
 * DirectX format and resolution, shared by every method and released only by Dispose. Setup must
 * run before any method that uses the generated shader, because it fills that shader and the
 * conversion flags the tiling path reads. Large conversions can be split into tiles that are
 * copied out row by row, converted one by one and written back, mirrored when the conversion
 * flips.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using MapFlags = SharpDX.Direct3D11.MapFlags;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
    public class ImageConversionComputeExecutor : IImageConversionComputeExecutor, IDisposable
    {
        /// <summary>
        /// Device whose immediate context does every shader bind, dispatch, map and readback in
        /// this class.
        /// </summary>
        private readonly IDeviceContext _deviceContext;
        private readonly IShaderManager _shaderManager;
        /// <summary>
        /// Cache of uploaded source textures; a lookup by format and resolution reuses an entry by
        /// writing new pixel data into it instead of creating a new texture.
        /// </summary>
        private readonly List<Texture2DAdapter> _texture2DAdapters = new List<Texture2DAdapter>();
        /// <summary>
        /// Cache of output render targets matched by format and resolution; any method may reuse a
        /// target another method created with the same key.
        /// </summary>
        private readonly List<RenderTarget> _offscreenRenderTargets = new List<RenderTarget>();
        private readonly SurfaceToBitmap _surfaceToBitmap;
        /// <summary>
        /// Shader for the first pass of both compose methods, acquired once in the constructor for
        /// the Equirect conversion and never replaced.
        /// </summary>
        private readonly GeneratedComputeShader _composeGeneratedShader;
        private readonly ImageTranslatorTexture _imageTranslatorTexture;
        private readonly ImagingComputeExecutorTileSplitter _imagingTileSplitter;
        /// <summary>
        /// Conversion chosen in Setup; the tiling path reads its flip flags to place tiles.
        /// </summary>
        private TextureMappingImageConversion _conversion;
        /// <summary>
        /// Shader acquired in Setup; it is null until Setup runs, and all public methods use it.
        /// </summary>
        private GeneratedComputeShader _generatedShader;

        public ImageConversionComputeExecutor(IDeviceContext deviceContext, IShaderManager shaderManager,
            ITranslator<Image, BaseTexture> imageTranslatorTexture, SurfaceToBitmap surfaceToBitmap, ImagingComputeExecutorTileSplitter imagingTileSplitter)
        {
            _deviceContext = deviceContext;
            _shaderManager = shaderManager;
            _surfaceToBitmap = surfaceToBitmap;
            _composeGeneratedShader = _shaderManager.AcquireComputeShaderForImageConversion(TextureMappingImageConversion.Equirect);
            // The cast requires the injected translator to be an ImageTranslatorTexture and throws
            // InvalidCastException for any other implementation.
            _imageTranslatorTexture = (ImageTranslatorTexture)imageTranslatorTexture;
            _imagingTileSplitter = imagingTileSplitter;
            // Resizing and mip generation are turned off, and the translator is given this device,
            // before any Translate call in this class.
            _imageTranslatorTexture.AllowResize = false;
            _imageTranslatorTexture.AllowMips = false;
            _imageTranslatorTexture.DeviceContext = deviceContext;
        }

        /// <summary>
        /// The finalizer passes false, so it releases nothing; the caches are freed only by an
        /// explicit Dispose call.
        /// </summary>
        ~ImageConversionComputeExecutor()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the managed path disposes the cached textures and render targets; the lists
            // keep their now-disposed entries.
            if (disposing)
            {
                _texture2DAdapters.ForEach(t => t.Dispose());
                _offscreenRenderTargets.ForEach(t => t.Dispose());
            }
        }

        /// <summary>
        /// Maps an image buffer format to the DirectX texture format: ARGB16F gives
        /// R16G16B16A16_Float, RGBE8 gives R9G9B9E5_Sharedexp, and every other value gives
        /// B8G8R8A8_UNorm.
        /// </summary>
        private Format ToDirectXFormat(ImageBufferFormat format)
        {
            if (format == ImageBufferFormat.ARGB16F)
            {
                return Format.R16G16B16A16_Float;
            }

            if (format == ImageBufferFormat.RGBE8)
            {
                return Format.R9G9B9E5_Sharedexp;
            }

            return Format.B8G8R8A8_UNorm;
        }

        /// <summary>
        /// Calling Setup again swaps the generated shader and flip flags for later calls; the
        /// cached textures and render targets stay.
        /// </summary>
        public void Setup(TextureMappingImageConversion conversion)
        {
            _conversion = conversion;
            _generatedShader = _shaderManager.AcquireComputeShaderForImageConversion(conversion);
        }

        /// <summary>
        /// Converts source into target with the shader from Setup, through tiles when canUseTiling
        /// is true and the splitter returns more than one tile, otherwise in one full-resolution
        /// pass.
        /// </summary>
        public void Execute(Image source, Image target, bool canUseTiling, Dictionary<string, object> shaderConstants)
        {
            var sw = Stopwatch.StartNew();
            Log.Info($"GPU: Converting {ToDirectXFormat(source.PrimaryImageBuffer.Format)} {source.Width}x{source.Height} Image...");
            // The shader is bound once here and stays bound across every tile dispatch, because
            // the private Execute never changes the bound shader.
            _deviceContext.ImmediateContext.ComputeShader.Set(_generatedShader.Shader);
            // Apply Context Constants
            if (shaderConstants != null)
                _generatedShader.ConstantMap.UploadProvidedConstantsForShader(shaderConstants, ShaderConstantMap.ShaderTypeEnum.Compute);
            var sourceFormat = ToDirectXFormat(source.PrimaryImageBuffer.Format);
            var targetFormat = ToDirectXFormat(target.PrimaryImageBuffer.Format);
            // Memory is on-device and limited
            // Split the image into smaller chunks for processing
            // Process the chunks
            // Stitch back together

            // If we can tile and we do need tiling, then do tiling

            if (canUseTiling)
            {
                // The split uses the source size, so tile coordinates are source pixel positions;
                // bl and tr are inclusive corners.
                var tiles = _imagingTileSplitter.SplitTiles(TilingStrategy.Conservative, new Int2(source.Width, source.Height), 1.0f);
                // A single tile covers the whole image, so the full image is converted directly
                // and the copy-in and copy-out are skipped.
                if (tiles.Count == 1)
                {
                    // Do full Resolution
                    Execute(source, target, sourceFormat, targetFormat);
                    _deviceContext.ImmediateContext.ComputeShader.Set(null);
                    sw.Stop();
                    Log.Info($"GPU: Finished Converting Image {sw.Elapsed.TotalSeconds} secs");
                    return;
                }

                // Byte size of one channel in the source buffer: 2 for ARGB16F, 4 for ARGB32F, 1
                // for any other format; the copies below multiply it by 4 channels per pixel.
                var sourceBytesPerComponent = 1;
                if (source.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
                {
                    sourceBytesPerComponent = 2;
                }
                else if (source.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB32F)
                {
                    sourceBytesPerComponent = 4;
                }

                // The target channel size comes from the mapped DirectX format rather than the
                // buffer format, so the 8-bit and shared-exponent mappings both give 1 byte, or 4
                // bytes per pixel.
                var targetBytesPerComponent = 1;
                if (targetFormat == Format.R32G32B32A32_Float)
                {
                    targetBytesPerComponent = 4;
                }
                else if (targetFormat == Format.R16G16B16A16_Float)
                {
                    targetBytesPerComponent = 2;
                }

                // The target buffer is reallocated when it is missing or its length differs from
                // the source length, so every tile write-back lands in an array sized for the full
                // image.
                if (target.PrimaryImageBuffer.PixelData == null ||
                    target.PrimaryImageBuffer.PixelData.Length != source.PrimaryImageBuffer.PixelData.Length)
                {
                    // Computed in ulong so the product cannot overflow int; for example, 8192x4096
                    // at 2 bytes per channel gives 4*2*8192*4096 = 268,435,456 bytes.
                    var targetBufferSize =
                        (ulong)4 * (ulong)targetBytesPerComponent * (ulong)source.Width * (ulong)source.Height;
                    target.PrimaryImageBuffer.PixelData = new byte[targetBufferSize];
                }

                foreach (var tile in tiles)
                {
                    // Fresh tile-sized images are made for each tile; the private Execute reuses
                    // cached textures and render targets for tiles of equal size and format.
                    var tileImage = new Image
                    {
                        PrimaryImageBuffer = new ImageBuffer(source.PrimaryImageBuffer.Format, tile.Width,
                            tile.Height)
                    };
                    var tileImageTarget = new Image
                    {
                        PrimaryImageBuffer = new ImageBuffer(target.PrimaryImageBuffer.Format, tile.Width,
                            tile.Height)
                    };
                    var bl = tile.BL;
                    var tr = tile.TR;
                    // Copies the tile out of the source one row at a time, with tr.Y + 1 because
                    // Parallel.For's end is exclusive; rows write disjoint ranges of the tile
                    // buffer, so they can run in parallel. Example: ARGB16F (8 bytes per pixel),
                    // source width 4096, tile at bl (1024, 512) and width 1024: row 512 reads from
                    // byte 8*(1024 + 4096*512) and writes 8192 bytes to offset 0.
                    Parallel.For(bl.Y, tr.Y + 1, i =>
                    {
                        System.Buffer.BlockCopy(source.PrimaryImageBuffer.PixelData, sourceBytesPerComponent * 4 * (bl.X +
                            source.Width * i), tileImage.PrimaryImageBuffer.PixelData, sourceBytesPerComponent * 4 *
                            (tile.Width * (i - bl.Y)), sourceBytesPerComponent * 4 * tile.Width);
                    });

                    // Converts this tile alone; the result replaces tileImageTarget's pixel data.
                    Execute(tileImage, tileImageTarget, sourceFormat, targetFormat);
                    // When the conversion flips, the destination rectangle is mirrored across the
                    // full image before the write-back. Example: width 4096, bl.X 0, tile width
                    // 1024 gives bl.X 3072 and tr.X 4095.
                    if (_conversion.HasFlag(TextureMappingImageConversion.FlipHorizontal))
                    {
                        bl = new Int2(source.Width - bl.X - tile.Width, bl.Y);
                        tr = new Int2(bl.X + tile.Width - 1, tr.Y);
                    }
                    if (_conversion.HasFlag(TextureMappingImageConversion.FlipVertical))
                    {
                        // Vertical mirror: height 2048, bl.Y 0, tile height 512 gives bl.Y 1536
                        // and tr.Y 2047.
                        bl = new Int2(bl.X, source.Height - bl.Y - tile.Height);
                        tr = new Int2(tr.X, bl.Y + tile.Height - 1);
                    }
                    // Writes each converted row into its place in the full target buffer, using
                    // the possibly mirrored corners; the row stride is the source width because
                    // the target holds the full source size.
                    Parallel.For(bl.Y, tr.Y + 1, i =>
                    {
                        System.Buffer.BlockCopy(tileImageTarget.PrimaryImageBuffer.PixelData,
                            targetBytesPerComponent * 4 * (tile.Width) * (i - bl.Y),
                            target.PrimaryImageBuffer.PixelData, targetBytesPerComponent * 4 * (bl.X +
                                                                                                source.Width * i),
                            targetBytesPerComponent * 4 * tile.Width);
                    });
                }
            }
            else
            {
                Execute(source, target,sourceFormat, targetFormat);
            }
            // Unbinding the compute shader runs after both branches, so the full-resolution path
            // above repeats it before its early return.
            _deviceContext.ImmediateContext.ComputeShader.Set(null);
            sw.Stop();
            Log.Info($"GPU: Finished Converting Image {sw.Elapsed.TotalSeconds} secs");
        }

        /// <summary>
        /// Converts one whole image: uploads source, binds it as resource slot 0 and the output
        /// render target as unordered-access slot 0, dispatches the currently bound shader, then
        /// reads the render target back into target.
        /// </summary>
        private void Execute(Image source, Image target, Format sourceFormat, Format targetFormat)
        {
            var sourceResolution = new Int2(source.Width, source.Height);
            // Reuses a cached texture when the format and size match; otherwise the translator
            // builds one from the image and it is added to the cache.
            var tex = _texture2DAdapters.FirstOrDefault(t =>
                t.Format == sourceFormat && t.Resolution == sourceResolution);
            if (tex == null)
            {
                tex = (Texture2DAdapter)_imageTranslatorTexture.Translate(source);
                _texture2DAdapters.Add(tex);
            }
            else
            {
                tex.WriteBufferToTexture(_deviceContext, source.PrimaryImageBuffer.PixelData,
                    source.PrimaryImageBuffer.Format, sourceResolution);
            }

            var sourceSrv = tex.GenerateShaderResourceView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, sourceSrv);
            var targetResolution = new Int2(target.Width, target.Height);
            // The render target matches the target image size, which may differ from the source
            // size when the shader scales.
            var rt = _offscreenRenderTargets.FirstOrDefault(t =>
                t.Format == targetFormat && t.Resolution == targetResolution);
            if (rt == null)
            {
                // A new render target is created with unordered access enabled so the compute
                // shader can write it, then built and cached.
                rt = new RenderTarget($"Texture Image Converted {source}");
                var support = _deviceContext.Device.CheckFormatSupport(targetFormat);
                rt.InitializeRenderTarget(targetResolution, false, targetFormat, 0,
                    true, _deviceContext);
                rt.BuildTexture(_deviceContext);
                _offscreenRenderTargets.Add(rt);
            }

            var unorderedView = rt.GetUnorderedAccessView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedView);
            // Thread groups cover the render target in 32-pixel steps per axis, rounding up; for
            // example, 1000 pixels gives ceil(31.25) = 32 groups.
            var threadGroupsForWholeImageX = (int)Math.Ceiling(rt.Resolution.X / 32.0f);
            var threadGroupsForWholeImageY = (int)Math.Ceiling(rt.Resolution.Y / 32.0f);
            _deviceContext.ImmediateContext.Dispatch(threadGroupsForWholeImageX, threadGroupsForWholeImageY, 1);
            // Unbinding both slots after the dispatch frees the render target before it is read
            // back and keeps stale views from leaking into the next bind.
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, null);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, null);
            using (var ms = new MemoryStream())
            {
                // Float render targets are read through the HDR path and all others through the
                // standard path; target's pixel data is replaced only when the conversion reports
                // success and is otherwise left unchanged.
                if (rt.Format == Format.R32G32B32A32_Float || rt.Format == Format.R16G16B16A16_Float)
                {
                    if (_surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(rt.GetUnderlyingResource(), ms))
                    {
                        // GetBuffer hands over the stream's internal array without copying it.
                        target.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                    }
                }
                else if (_surfaceToBitmap.ConvertGPUSurfaceToMemoryStream(rt.GetUnderlyingResource(), ms))
                {
                    target.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                }
            }

        }

        /// <summary>
        /// Runs the generated shader with no source texture, writing a new image at the target's
        /// size and format, then reads it back into target.
        /// </summary>
        public void Execute(Image target, Dictionary<string, object> shaderConstants)
        {
            var sw = Stopwatch.StartNew();
            Log.Info($"GPU: Composing {ToDirectXFormat(target.PrimaryImageBuffer.Format)} {target.Width}x{target.Height} Image...");
            _deviceContext.ImmediateContext.ComputeShader.Set(_generatedShader.Shader);
            // Apply Context Constants
            if (shaderConstants != null)
                _generatedShader.ConstantMap.UploadProvidedConstantsForShader(shaderConstants, ShaderConstantMap.ShaderTypeEnum.Compute);
            // The render target is looked up by the target's own size and mapped format.
            var targetResolution = new Int2(target.Width, target.Height);
            var format = ToDirectXFormat(target.PrimaryImageBuffer.Format);
            var rt = _offscreenRenderTargets.FirstOrDefault(t =>
                t.Format == format && t.Resolution == targetResolution);
            if (rt == null)
            {
                rt = new RenderTarget("Read composite Image");
                var support = _deviceContext.Device.CheckFormatSupport(format);
                rt.InitializeRenderTarget(targetResolution, false, format, 0,
                    true, _deviceContext);
                rt.BuildTexture(_deviceContext);
                _offscreenRenderTargets.Add(rt);
            }

            var unorderedView = rt.GetUnorderedAccessView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedView);
            var threadGroupsForWholeImageX = (int)Math.Ceiling(rt.Resolution.X / 32.0f);
            var threadGroupsForWholeImageY = (int)Math.Ceiling(rt.Resolution.Y / 32.0f);
            _deviceContext.ImmediateContext.Dispatch(threadGroupsForWholeImageX, threadGroupsForWholeImageY, 1);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, null);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, null);
            // Unlike the conversion path, this method unbinds its own shader before readback,
            // since nothing else runs afterwards.
            _deviceContext.ImmediateContext.ComputeShader.Set(null);
            using (var ms = new MemoryStream())
            {
                if (rt.Format == Format.R32G32B32A32_Float || rt.Format == Format.R16G16B16A16_Float)
                {
                    if (_surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(rt.GetUnderlyingResource(), ms))
                    {
                        target.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                    }
                }
                else if (_surfaceToBitmap.ConvertGPUSurfaceToMemoryStream(rt.GetUnderlyingResource(), ms))
                {
                    target.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                }
            }
            sw.Stop();
            Log.Info($"GPU: Finished Composing Image {sw.Elapsed.TotalSeconds} secs");
        }

        /// <summary>
        /// Composes in two passes on one render target of the given resolution and targetFormat.
        /// The Equirect shader first draws compositeImage into it; then the generated shader runs
        /// with the BottomLeft and TopRight constants, reading a texture filled from imageBuffer.
        /// </summary>
        public void ComposeAndExecute(IntPtr imageBuffer, Int2 resolution, Int2 bl, Int2 tr, Image compositeImage, PixelFormats sourceFormat, ImageBufferFormat targetFormat)
        {
            var sw = Stopwatch.StartNew();
            Log.Info($"GPU: Composing {ToDirectXFormat(compositeImage.PrimaryImageBuffer.Format)} {compositeImage.Width}x{compositeImage.Height} Image...");
            // The first pass uses the fixed compose shader, not the one chosen by Setup.
            _deviceContext.ImmediateContext.ComputeShader.Set(_composeGeneratedShader.Shader);
            var format = ToDirectXFormat(compositeImage.PrimaryImageBuffer.Format);
            var sourceResolution = new Int2(compositeImage.Width, compositeImage.Height);
            // The source texture is cached by compositeImage's own format and size.
            var tex = (BaseTexture)_texture2DAdapters.FirstOrDefault(t =>
                t.Format == format && t.Resolution == sourceResolution);
            if (tex == null)
            {
                tex = (BaseTexture)_imageTranslatorTexture.Translate(compositeImage);
                _texture2DAdapters.Add((Texture2DAdapter)tex);
            }
            else
            {
                ((Texture2DAdapter)tex).WriteBufferToTexture(_deviceContext, compositeImage.PrimaryImageBuffer.PixelData,
                    compositeImage.PrimaryImageBuffer.Format, sourceResolution);
            }

            var sourceSrv = tex.GenerateShaderResourceView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, sourceSrv);
            // The output format comes from the targetFormat argument, not from compositeImage, and
            // the render target uses the passed resolution.
            format = ToDirectXFormat(targetFormat);
            var rt = _offscreenRenderTargets.FirstOrDefault(t =>
                t.Format == format && t.Resolution == resolution);
            if (rt == null)
            {
                rt = new RenderTarget("Read composite Image");
                var support = _deviceContext.Device.CheckFormatSupport(format);
                rt.InitializeRenderTarget(resolution, false, format, 0,
                    true, _deviceContext);
                rt.BuildTexture(_deviceContext);
                _offscreenRenderTargets.Add(rt);
            }

            var unorderedView = rt.GetUnorderedAccessView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedView);
            var threadGroupsForWholeImageX = (int)Math.Ceiling(rt.Resolution.X / 32.0f);
            var threadGroupsForWholeImageY = (int)Math.Ceiling(rt.Resolution.Y / 32.0f);
            _deviceContext.ImmediateContext.Dispatch(threadGroupsForWholeImageX, threadGroupsForWholeImageY, 1);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, null);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, null);
            // Dispatch The Generated Shader
            _deviceContext.ImmediateContext.ComputeShader.Set(_generatedShader.Shader);
            // Apply Context Constants
            var newDict = new Dictionary<string, object>
            {
                { "BottomLeft", bl },
                { "TopRight", new Int2(tr.X - 1, tr.Y - 1) },
            };
            // TopRight is sent as tr minus one on each axis, so an exclusive corner becomes
            // inclusive; for example, tr (512, 256) is sent as (511, 255).
            _generatedShader.ConstantMap.UploadProvidedConstantsForShader(newDict, ShaderConstantMap.ShaderTypeEnum.Compute);
            // A dynamic, CPU-writable, single-mip texture at the output resolution holds the raw
            // buffer for the second pass; it is created on each call and disposed at the end of
            // the using block.
            var texDesc = new Texture2DDescription
            {
                ArraySize = 1,
                BindFlags = BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.Write,
                Height = resolution.Y,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Dynamic,
                Width = resolution.X,
                Format = Format.B8G8R8A8_UNorm
            };
            using (var dTex = new SharpDX.Direct3D11.Texture2D(_deviceContext.Device, texDesc))
            {
                var textureHeight = resolution.Y;
                var textureWidth = resolution.X;
                var bytesPerChannel = 4;
                // Channels per pixel is the target format's pixel size over 4 bytes per channel;
                // for example, a 16-byte pixel gives 4 channels.
                var channelsPerPixel = targetFormat.BytesPerPixel() / bytesPerChannel;

                // The map and fill are skipped when imageBuffer is IntPtr.Zero; WriteDiscard gives
                // a fresh mapping that ConstructTexture fills from imageBuffer in sourceFormat.
                if (imageBuffer != IntPtr.Zero)
                {
                    var dataBox = _deviceContext.ImmediateContext.MapSubresource(dTex, 0, 0, MapMode.WriteDiscard, MapFlags.None, out var stream);
                    TextureConstructionUtils.ConstructTexture(imageBuffer, sourceFormat, textureWidth, textureHeight, bytesPerChannel,
                        channelsPerPixel, dataBox, stream);
                }

                _deviceContext.ImmediateContext.UnmapSubresource(dTex, 0);
                using (var gpuTexView = new ShaderResourceView(_deviceContext.Device, dTex))
                {
                    _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, gpuTexView);
                }
            }
            // The second pass rebinds the same render target, so it draws over the first pass's
            // output, and reuses the group counts of the first dispatch.
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedView);
            _deviceContext.ImmediateContext.Dispatch(threadGroupsForWholeImageX, threadGroupsForWholeImageY, 1);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, null);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, null);
            _deviceContext.ImmediateContext.ComputeShader.Set(null);
            // Readback replaces compositeImage's pixel data with the render target's contents, so
            // the output size and format follow resolution and targetFormat.
            using (var ms = new MemoryStream())
            {
                if (rt.Format == Format.R32G32B32A32_Float || rt.Format == Format.R16G16B16A16_Float)
                {
                    if (_surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(rt.GetUnderlyingResource(), ms))
                    {
                        compositeImage.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                    }
                }
                else if (_surfaceToBitmap.ConvertGPUSurfaceToMemoryStream(rt.GetUnderlyingResource(), ms))
                {
                    compositeImage.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                }
            }
            sw.Stop();
            Log.Info($"GPU: Finished Composing Image {sw.Elapsed.TotalSeconds} secs");
        }

        /// <summary>
        /// Same two passes as ComposeAndExecute, except the second pass reads the composite texture
        /// again instead of an uploaded buffer, and the render target uses sourceFormat.
        /// </summary>
        public void Execute(Image compositeImage, Int2 resolution, Int2 bl, Int2 tr, ImageBufferFormat sourceFormat)
        {
            var sw = Stopwatch.StartNew();
            Log.Info($"GPU: Composing {ToDirectXFormat(compositeImage.PrimaryImageBuffer.Format)} {compositeImage.Width}x{compositeImage.Height} Image...");
            _deviceContext.ImmediateContext.ComputeShader.Set(_composeGeneratedShader.Shader);
            var sourceResolution = new Int2(compositeImage.Width, compositeImage.Height);
            // The texture lookup is keyed by the sourceFormat argument, while a new texture is
            // built from compositeImage's own data and format.
            var tex = (BaseTexture)_texture2DAdapters.FirstOrDefault(t =>
                t.Format == ToDirectXFormat(sourceFormat) && t.Resolution == sourceResolution);
            if (tex == null)
            {
                tex = (BaseTexture)_imageTranslatorTexture.Translate(compositeImage);
                _texture2DAdapters.Add((Texture2DAdapter)tex);
            }
            else
            {
                ((Texture2DAdapter)tex).WriteBufferToTexture(_deviceContext, compositeImage.PrimaryImageBuffer.PixelData,
                    compositeImage.PrimaryImageBuffer.Format, sourceResolution);
            }

            var sourceSrv = tex.GenerateShaderResourceView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, sourceSrv);
            var format = ToDirectXFormat(sourceFormat);
            var rt = _offscreenRenderTargets.FirstOrDefault(t =>
                t.Format == format && t.Resolution == resolution);
            if (rt == null)
            {
                rt = new RenderTarget("Read composite Image");
                var support = _deviceContext.Device.CheckFormatSupport(format);
                rt.InitializeRenderTarget(resolution, false, format, 0,
                    true, _deviceContext);
                rt.BuildTexture(_deviceContext);
                _offscreenRenderTargets.Add(rt);
            }

            var unorderedView = rt.GetUnorderedAccessView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedView);
            var threadGroupsForWholeImageX = (int)Math.Ceiling(rt.Resolution.X / 32.0f);
            var threadGroupsForWholeImageY = (int)Math.Ceiling(rt.Resolution.Y / 32.0f);
            _deviceContext.ImmediateContext.Dispatch(threadGroupsForWholeImageX, threadGroupsForWholeImageY, 1);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, null);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, null);
            // Dispatch The Generated Shader
            _deviceContext.ImmediateContext.ComputeShader.Set(_generatedShader.Shader);
            // Apply Context Constants
            var newDict = new Dictionary<string, object>
            {
                { "BottomLeft", bl },
                { "TopRight", new Int2(tr.X - 1, tr.Y - 1) },
            };
            _generatedShader.ConstantMap.UploadProvidedConstantsForShader(newDict, ShaderConstantMap.ShaderTypeEnum.Compute);

            // Rebinds the composite's view and the render target, which were unbound after the
            // first dispatch, so the generated shader reads the original image and writes over the
            // first pass's result.
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, sourceSrv);
            // Set Render Target
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedView);

            _deviceContext.ImmediateContext.Dispatch(threadGroupsForWholeImageX, threadGroupsForWholeImageY, 1);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, null);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, null);
            _deviceContext.ImmediateContext.ComputeShader.Set(null);
            using (var ms = new MemoryStream())
            {
                if (rt.Format == Format.R32G32B32A32_Float || rt.Format == Format.R16G16B16A16_Float)
                {
                    if (_surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(rt.GetUnderlyingResource(), ms))
                    {
                        compositeImage.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                    }
                }
                else if (_surfaceToBitmap.ConvertGPUSurfaceToMemoryStream(rt.GetUnderlyingResource(), ms))
                {
                    compositeImage.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                }
            }
            sw.Stop();
            Log.Info($"GPU: Finished Composing Image {sw.Elapsed.TotalSeconds} secs");
        }

        /// <summary>
        /// Blends source into target with the generated shader: source is bound at resource slot 1,
        /// target's current pixels at slot 0, and the result replaces target's pixel data.
        /// </summary>
        public void ExecuteBlend(Image source, Image target)
        {
            var sw = Stopwatch.StartNew();
            Log.Info($"GPU: Blending {ToDirectXFormat(source.PrimaryImageBuffer.Format)} {source.Width}x{source.Height} Image...");
            _deviceContext.ImmediateContext.ComputeShader.Set(_generatedShader.Shader);
            // Load Source Texture
            var sourceResolution = new Int2(source.Width, source.Height);
            var targetResolution = new Int2(target.Width, target.Height);
            // The source texture is found or built by the source format and size, then filled with
            // source pixels.
            var tex = (Texture2DAdapter)_texture2DAdapters.FirstOrDefault(t =>
                t.Format == ToDirectXFormat(source.PrimaryImageBuffer.Format) && t.Resolution == sourceResolution);
            if (tex == null)
            {
                tex = (Texture2DAdapter)_imageTranslatorTexture.Translate(source);
                _texture2DAdapters.Add(tex);
            }
            else
            {
                tex.WriteBufferToTexture(_deviceContext, source.PrimaryImageBuffer.PixelData,
                    source.PrimaryImageBuffer.Format, sourceResolution);
            }

            var sourceSrv = tex.GenerateShaderResourceView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(1, sourceSrv);
            // Load Destination Texture
            var format = ToDirectXFormat(target.PrimaryImageBuffer.Format);
            var sourceTex = tex;
            // The destination lookup skips the texture just filled with source pixels, so that
            // when source and target share a format and size, uploading target data does not
            // overwrite the source.
            tex = _texture2DAdapters.FirstOrDefault(t =>
                t != sourceTex && t.Format == format && t.Resolution == targetResolution);
            if (tex == null)
            {
                tex = (Texture2DAdapter)_imageTranslatorTexture.Translate(target);
                _texture2DAdapters.Add(tex);
            }
            else
            {
                tex.WriteBufferToTexture(_deviceContext, target.PrimaryImageBuffer.PixelData,
                    target.PrimaryImageBuffer.Format, targetResolution);
            }
            var destSrv = tex.GenerateShaderResourceView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, destSrv);
            // The render target is keyed by the target format and size, so the readback returns an
            // image matching target.
            var rt = _offscreenRenderTargets.FirstOrDefault(t =>
                t.Format == format && t.Resolution == targetResolution);
            if (rt == null)
            {
                rt = new RenderTarget("Read composite Image");
                var support = _deviceContext.Device.CheckFormatSupport(format);
                rt.InitializeRenderTarget(targetResolution, false, format, 0,
                    true, _deviceContext);
                rt.BuildTexture(_deviceContext);
                _offscreenRenderTargets.Add(rt);
            }

            var unorderedView = rt.GetUnorderedAccessView(_deviceContext);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedView);
            var threadGroupsForWholeImageX = (int)Math.Ceiling(rt.Resolution.X / 32.0f);
            var threadGroupsForWholeImageY = (int)Math.Ceiling(rt.Resolution.Y / 32.0f);
            _deviceContext.ImmediateContext.Dispatch(threadGroupsForWholeImageX, threadGroupsForWholeImageY, 1);
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, null);
            // Slot 1 is cleared as well as slot 0, since this method is the only one here that
            // binds it.
            _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(1, null);
            _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, null);
            _deviceContext.ImmediateContext.ComputeShader.Set(null);
            using (var ms = new MemoryStream())
            {
                if (rt.Format == Format.R32G32B32A32_Float || rt.Format == Format.R16G16B16A16_Float)
                {
                    if (_surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(rt.GetUnderlyingResource(), ms))
                    {
                        target.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                    }
                }
                else if (_surfaceToBitmap.ConvertGPUSurfaceToMemoryStream(rt.GetUnderlyingResource(), ms))
                {
                    target.PrimaryImageBuffer.PixelData = ms.GetBuffer();
                }
            }
            sw.Stop();
            Log.Info($"GPU: Finished Blending Image {sw.Elapsed.TotalSeconds} secs");
        }
    }
}
