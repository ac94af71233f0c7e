/*
 * Converts images on the GPU with a compute shader chosen for a set of conversion flags, and
 * returns the result as a byte array read back from the GPU. Setup(conversion) must run before
 * either byte-returning Execute: it fixes the flags and acquires the shader. One Execute works on
 * an asset texture in a single dispatch. The other uploads a CPU Image, split into tiles, and each
 * tile goes through the private Execute. Cached textures and render targets, keyed by format and
 * resolution, persist across calls and are released by Dispose.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BCommon = Daldarix.Common;
using BImage = Daldarix.Common.Interfaces.Image;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
  /// <summary>
  /// Its textures and render targets are created on demand, reused while format and resolution
  /// match, and held until Dispose.
  /// </summary>
  public class TextureImageConversionComputeExecutor : IComputeExecutor, IDisposable
  {
    private readonly IDeviceContext _deviceContext;

    private readonly IShaderManager _shaderManager;
    private readonly ITextureAssetStorage _textureAssetStorage;
    private readonly SurfaceToBitmap _surfaceToBitmap;
    private readonly ImageTranslatorTexture _imageTranslatorTexture;
    private readonly ImagingComputeExecutorTileSplitter _imagingTileSplitter;

    /// <summary>
    /// Normalized flags from Setup; the FlipHorizontal and FlipVertical bits also decide where
    /// converted tiles are placed in the output.
    /// </summary>
    private BImage::TextureImageConversion.TextureMappingImageConversion _conversion;

    private GeneratedComputeShader _generatedShader;

    /// <summary>
    /// Upload textures for the tiled path, looked up by DirectX format and resolution.
    /// </summary>
    private readonly List<Texture2DAdapter> _texture2DAdapters = new List<Texture2DAdapter>();
    private readonly List<RenderTarget> _offscreenRenderTargets = new List<RenderTarget>();

    public TextureImageConversionComputeExecutor(
      IDeviceContext deviceContext, IShaderManager shaderManager, ITextureAssetStorage textureAssetStorage,
      BCommon::Interfaces.ITranslator<Image, BCommon::Graphics.Framework.BaseTexture> imageTranslatorTexture,
      SurfaceToBitmap surfaceToBitmap)
    {
      _deviceContext = deviceContext;
      _shaderManager = shaderManager;
      _textureAssetStorage = textureAssetStorage;
      _surfaceToBitmap = surfaceToBitmap;
      // Cast to the concrete translator, so any other ITranslator implementation throws
      // InvalidCastException here.
      _imageTranslatorTexture = (ImageTranslatorTexture) imageTranslatorTexture;
      _imagingTileSplitter = new ImagingComputeExecutorTileSplitter();

      // Uploads keep the image's own size with no mip chain, which the resolution-keyed cache
      // lookups in the private Execute compare against.
      _imageTranslatorTexture.AllowResize = false;
      _imageTranslatorTexture.AllowMips = false;
      _imageTranslatorTexture.DeviceContext = deviceContext;
    }

    ~TextureImageConversionComputeExecutor()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Cached GPU objects are released only on the disposing path; the finalizer path releases
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        _texture2DAdapters.ForEach(t => t.Dispose());
        _offscreenRenderTargets.ForEach(t => t.Dispose());
      }
    }

    /// <summary>
    /// Unlisted formats fall back to 8-bit BGRA, e.g. ARGB16F gives R16G16B16A16_Float but any
    /// other value gives B8G8R8A8_UNorm.
    /// </summary>
    private Format ToDirectXFormat(ImageBufferFormat format)
    {
      switch (format)
      {
        case ImageBufferFormat.ARGB32F: return Format.R32G32B32A32_Float;
        case ImageBufferFormat.ARGB16F: return Format.R16G16B16A16_Float;
        case ImageBufferFormat.RGBE8: return Format.R9G9B9E5_Sharedexp;
        default: return Format.B8G8R8A8_UNorm;
      }
    }

    /// <summary>
    /// When both sRGB directions are requested, both bits are cleared and every other flag is kept.
    /// </summary>
    private BImage::TextureImageConversion.TextureMappingImageConversion EliminateNoOpsConversionFlags(BImage::TextureImageConversion.TextureMappingImageConversion conversion)
    {
      if ((conversion & BImage::TextureImageConversion.TextureMappingImageConversion.SrgbToRgb) != 0 &&
          (conversion & BImage::TextureImageConversion.TextureMappingImageConversion.RgbToSrgb) != 0)
        conversion &= ~(BImage::TextureImageConversion.TextureMappingImageConversion.SrgbToRgb | BImage::TextureImageConversion.TextureMappingImageConversion.RgbToSrgb);

      return conversion;
    }

    /// <summary>
    /// Does nothing; this executor is driven through Setup(conversion) and the byte-returning
    /// Execute overloads.
    /// </summary>
    public void Setup(IDeviceContext deviceContext, IShaderManager shaderManager, IDrawTargetManager drawTargetManager)
    {
    }

    /// <summary>
    /// Required before Execute, which uses _generatedShader without a null check.
    /// </summary>
    public void Setup(BImage::TextureImageConversion.TextureMappingImageConversion conversion)
    {
      _conversion = EliminateNoOpsConversionFlags(conversion);
      _generatedShader = _shaderManager.AcquireComputeShaderForImageConversion(_conversion);
    }

    /// <summary>
    /// Does nothing; drawing passes are not handled here.
    /// </summary>
    public void Execute(IDrawingPass pass, IDeviceContext deviceContext, IDeviceAdapterContext adapterContext) { }

    /// <summary>
    /// Converts an asset texture in one dispatch with no tiling; the output format defaults to the
    /// DirectX texture's own format.
    /// </summary>
    public byte[] Execute(BCommon::Interfaces.Asset.ITextureWrapper textureWrapper, ImageBufferFormat overrideFormat, BImage::TextureImageConversion.TextureMappingImageConversionToneMappingData toneMapData, float gamma)
    {
      Image source = textureWrapper.AssetImage;

      var timer = Stopwatch.StartNew();
      Log.Info($"GPU: Converting {ToDirectXFormat(source.PrimaryImageBuffer.Format)} {source.Width}x{source.Height} Image...");

      _deviceContext.ImmediateContext.ComputeShader.Set(_generatedShader.Shader);

      var constantValues = new Dictionary<string, object>();

      constantValues.Add("BorderColor", new Float4());

      // Each readable property of the tone-map data becomes a shader constant under its property
      // name; a property named BorderColor or Gamma would make Dictionary.Add throw.
      foreach (var textureToneMappingProperty in toneMapData.GetType().GetProperties())
        if (textureToneMappingProperty.GetGetMethod() != null)
          constantValues.Add(textureToneMappingProperty.Name, textureToneMappingProperty.GetGetMethod().Invoke(toneMapData, null));

      constantValues.Add("Gamma", gamma);

      _generatedShader.ConstantMap.UploadProvidedConstantsForShader(
        constantValues, ShaderConstantMap.ShaderTypeEnum.Compute);

      var dxTextureWrapper = _textureAssetStorage.AcquireDirectXTextureWrapper(textureWrapper);

      // Binds the asset texture at compute slot 0, the slot the private Execute also uses for its
      // source.
      dxTextureWrapper.ActivateTextureForCompute(
        0, -1, _deviceContext, new SamplerStateDescription());

      var textureFormat = dxTextureWrapper.Texture.Format;

      if (overrideFormat != ImageBufferFormat.None)
        textureFormat = ToDirectXFormat(overrideFormat);

      var resolution = new Int2(source.Width, source.Height);

      // Output targets are reused when both format and resolution match; otherwise a new one is
      // built and cached.
      var offscreenTarget = _offscreenRenderTargets.FirstOrDefault(t => t.Format == textureFormat && t.Resolution == resolution);

      if (offscreenTarget == null)
      {
        offscreenTarget = new RenderTarget($"Texture Image Converted {source}");

        var formatSupport = _deviceContext.Device.CheckFormatSupport(textureFormat);

        offscreenTarget.InitializeRenderTarget(resolution, false, textureFormat, 0, true, _deviceContext);
        offscreenTarget.BuildTexture(_deviceContext);

        _offscreenRenderTargets.Add(offscreenTarget);
      }

      var unorderedAccessView = offscreenTarget.GetUnorderedAccessView(_deviceContext);

      _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedAccessView);

      // One thread group per 32x32 pixel block, rounded up, e.g. 1000x600 dispatches 32x19 groups.
      var x = (int) Math.Ceiling(offscreenTarget.Resolution.X / 32.0f);
      var y = (int) Math.Ceiling(offscreenTarget.Resolution.Y / 32.0f);
      _deviceContext.ImmediateContext.Dispatch(x, y, 1);

      timer.Stop();
      Log.Info($"GPU: Finished Converting Image {timer.Elapsed.TotalSeconds} secs");

      // Slots and shader are cleared before the target is read back.
      _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, null);
      _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, null);
      _deviceContext.ImmediateContext.ComputeShader.Set(null);

      using (var memoryStream = new MemoryStream())
      {
        // Float formats try the HDR readback first; if it fails or the format is not float, the
        // generic readback is tried, and null results only if both fail.
        if (offscreenTarget.Format == Format.R16G16B16A16_Float || offscreenTarget.Format == Format.R32G32B32A32_Float)
          if (_surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(offscreenTarget.GetUnderlyingResource(), memoryStream))
            return memoryStream.GetBuffer();

        if (_surfaceToBitmap.ConvertGPUSurfaceToMemoryStream(offscreenTarget.GetUnderlyingResource(), memoryStream))
          return memoryStream.GetBuffer();
      }

      return null;
    }

    /// <summary>
    /// Converts a CPU image, splitting it into tiles and reassembling the converted tiles into one
    /// output array.
    /// </summary>
    public byte[] Execute(Image source, ImageBufferFormat overrideFormat, BImage::TextureImageConversion.TextureMappingImageConversionToneMappingData toneMapData, float gamma)
    {
      var timer = Stopwatch.StartNew();
      Log.Info($"GPU: Converting {ToDirectXFormat(source.PrimaryImageBuffer.Format)} {source.Width}x{source.Height} Image...");

      _deviceContext.ImmediateContext.ComputeShader.Set(_generatedShader.Shader);

      var constantValues = new Dictionary<string, object>();

      constantValues.Add("BorderColor", new Float4());

      foreach (var textureToneMappingProperty in toneMapData.GetType().GetProperties())
        if (textureToneMappingProperty.GetGetMethod() != null)
          constantValues.Add(textureToneMappingProperty.Name, textureToneMappingProperty.GetGetMethod().Invoke(toneMapData, null));

      constantValues.Add("Gamma", gamma);

      _generatedShader.ConstantMap.UploadProvidedConstantsForShader(
        constantValues, ShaderConstantMap.ShaderTypeEnum.Compute);

      // The output format defaults to the mapping of the source buffer's format unless
      // overrideFormat is set.
      var targetFormat = ToDirectXFormat(source.PrimaryImageBuffer.Format);

      if (overrideFormat != ImageBufferFormat.None)
        targetFormat = ToDirectXFormat(overrideFormat);

      var tiles = _imagingTileSplitter.SplitTiles(TilingStrategy.Default, new Int2(source.Width, source.Height), 1.0f);

      // A single tile is converted directly, with no intermediate copies.
      if (tiles.Count == 1)
      {
        var bytes = Execute(source, targetFormat);
        _deviceContext.ImmediateContext.ComputeShader.Set(null);

        timer.Stop();
        Log.Info($"GPU: Finished Converting Image {timer.Elapsed.TotalSeconds} secs");

        return bytes;
      }
      else
      {
        // Byte widths come from format alone: the source counts as 1 byte per channel unless
        // ARGB16F, and the target as 4, 2 or 1 for 32-bit float, 16-bit float or other.
        var sourceBytesPerComponent = 1;
        if (source.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
          sourceBytesPerComponent = 2;

        var targetBytesPerComponent = 1;
        if (targetFormat == Format.R32G32B32A32_Float)
          targetBytesPerComponent = 4;
        else if (targetFormat == Format.R16G16B16A16_Float)
          targetBytesPerComponent = 2;

        // Computed in ulong so large images do not overflow int, e.g. 16384x16384 at 16 bytes per
        // pixel is 4,294,967,296 bytes.
        var bytesLength = (ulong) 4 * (ulong) targetBytesPerComponent * (ulong) source.Width * (ulong) source.Height;
        var bytes = new byte[bytesLength];

        foreach (var tile in tiles)
        {
          // Each tile gets its own buffer in the source format, sized to the tile.
          var tileImage = new Image
          {
            PrimaryImageBuffer = new ImageBuffer(
              source.PrimaryImageBuffer.Format, tile.Width, tile.Height)
          };

          var originalBL = tile.BL;
          var originalTR = tile.TR;
          // Copies tile rows BL.Y through TR.Y inclusive (hence +1) out of the row-major source,
          // e.g. width 1000, 4 bytes per pixel, tile at X 256 and width 256: row 512 starts at
          // source offset 2,049,024, lands at 0 in the tile, and moves 1024 bytes.
          Parallel.For(originalBL.Y, originalTR.Y + 1, i =>
            System.Buffer.BlockCopy(source.PrimaryImageBuffer.PixelData,
              sourceBytesPerComponent * 4 * (originalBL.X + source.Width * i),
              tileImage.PrimaryImageBuffer.PixelData,
              sourceBytesPerComponent * 4 * tile.Width * (i - originalBL.Y),
              sourceBytesPerComponent * 4 * tile.Width));

          // The shader stays bound from above; the private Execute binds only input and output.
          var tileBytes = Execute(tileImage, targetFormat);

          // With horizontal flip the destination is mirrored across the image width, e.g. width
          // 1000, tile X 0, width 256 gives X 744 to 999.
          if (_conversion.HasFlag(BImage::TextureImageConversion.TextureMappingImageConversion.FlipHorizontal))
          {
            originalBL = new Int2(source.Width - originalBL.X - tile.Width, originalBL.Y);
            originalTR = new Int2(originalBL.X + tile.Width - 1, originalTR.Y);
          }
          // Vertical flip mirrors the rows the same way and recomputes TR.Y from the new BL.Y.
          if (_conversion.HasFlag(BImage::TextureImageConversion.TextureMappingImageConversion.FlipVertical))
          {
            originalBL = new Int2(originalBL.X, source.Height - originalBL.Y - tile.Height);
            originalTR = new Int2(originalTR.X, originalBL.Y + tile.Height - 1);
          }

          // Writes each converted tile row into the output at its possibly mirrored position,
          // using the target byte width.
          Parallel.For(originalBL.Y, originalTR.Y + 1, i =>
            System.Buffer.BlockCopy(tileBytes,
              targetBytesPerComponent * 4 * tile.Width * (i - originalBL.Y),
              bytes, targetBytesPerComponent * 4 * (originalBL.X + source.Width * i),
              targetBytesPerComponent * 4 * tile.Width));
        }

        // The shader is unbound only after all tiles, since every tile dispatch reuses it.
        _deviceContext.ImmediateContext.ComputeShader.Set(null);

        timer.Stop();
        Log.Info($"GPU: Finished Converting Image {timer.Elapsed.TotalSeconds} secs");

        return bytes;
      }
    }

    /// <summary>
    /// Runs the already-bound shader on one image: uploads it, dispatches into a cached target of
    /// the given format and reads the result back.
    /// </summary>
    private byte[] Execute(Image source, Format format)
    {
      var sourceResolution = new Int2(source.Width, source.Height);

      // The cache key uses the mapped source format, so images with different ImageBufferFormat
      // values that map to the same DirectX format share an adapter.
      var texture2DAdapter = _texture2DAdapters.FirstOrDefault(t => t.Format == ToDirectXFormat(source.PrimaryImageBuffer.Format) && t.Resolution == sourceResolution);

      if (texture2DAdapter == null)
      {
        // First use of this format and size creates the texture from the image's pixels; later
        // uses only rewrite its contents.
        texture2DAdapter = (Texture2DAdapter) _imageTranslatorTexture.Translate(source, null, 96.0);

        _texture2DAdapters.Add(texture2DAdapter);
      }
      else
        texture2DAdapter.WriteBufferToTexture(_deviceContext,
          source.PrimaryImageBuffer.PixelData, source.PrimaryImageBuffer.Format, sourceResolution);

      // Source is bound at slot 0 for the dispatch.
      var shaderResourceView = texture2DAdapter.GenerateShaderResourceView(_deviceContext);

      _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, shaderResourceView);

      var offscreenTarget = _offscreenRenderTargets.FirstOrDefault(t => t.Format == format && t.Resolution == sourceResolution);

      if (offscreenTarget == null)
      {
        offscreenTarget = new RenderTarget($"Texture Image Converted {source}");

        var formatSupport = _deviceContext.Device.CheckFormatSupport(format);

        offscreenTarget.InitializeRenderTarget(sourceResolution, false, format, 0, true, _deviceContext);
        offscreenTarget.BuildTexture(_deviceContext);

        _offscreenRenderTargets.Add(offscreenTarget);
      }

      var unorderedAccessView = offscreenTarget.GetUnorderedAccessView(_deviceContext);

      _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedAccessView);

      var x = (int) Math.Ceiling(offscreenTarget.Resolution.X / 32.0f);
      var y = (int) Math.Ceiling(offscreenTarget.Resolution.Y / 32.0f);
      _deviceContext.ImmediateContext.Dispatch(x, y, 1);

      // Input and output are unbound before readback while the shader stays set for the caller's
      // next tile.
      _deviceContext.ImmediateContext.ComputeShader.SetShaderResource(0, null);
      _deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, null);

      using (var memoryStream = new MemoryStream())
      {
        // Same readback order as the texture path: HDR for float targets, then generic, null if
        // both fail.
        if (offscreenTarget.Format == Format.R16G16B16A16_Float || offscreenTarget.Format == Format.R32G32B32A32_Float)
          if (_surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(offscreenTarget.GetUnderlyingResource(), memoryStream))
            return memoryStream.GetBuffer();

        if (_surfaceToBitmap.ConvertGPUSurfaceToMemoryStream(offscreenTarget.GetUnderlyingResource(), memoryStream))
          return memoryStream.GetBuffer();
      }

      return null;
    }

    /// <summary>
    /// Does nothing; this executor requests no texture or mesh rebuilds.
    /// </summary>
    public void BuildLoadingLists(ICollection<ITextureUsage> texturesToBeRebuilt, ICollection<BCommon::Interfaces.Asset.IMeshWrapper> meshesToBeRebuilt)
    {
    }
  }
}
