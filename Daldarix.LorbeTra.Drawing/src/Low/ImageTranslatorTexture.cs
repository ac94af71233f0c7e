/*
 * Turns an Image's primary buffer into a Direct3D 11 texture wrapped in a Texture2DAdapter, within
 * the limits of a device context that must be set first. Translate picks a DXGI format from the
 * buffer format and asks GetConstrainedTargetResolution for a size that keeps the configured
 * maximum, memory-control and power-of-two rules. It resizes bilinearly if that size differs, then
 * chooses the mip count, optional block compression and bind flags from the device's format
 * support, creates the texture and hands the pixels to WriteBufferToTexture. NeedsResizing applies
 * the same size rule without creating anything. AllowResize, AllowMips and AllowTextureCompression
 * each switch off one step of this path.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using Device=SharpDX.Direct3D11.Device;

namespace Daldarix.LorbeTra.Drawing.Low
{
	/// <summary>
	/// Holds only its settings and the device context between calls, and Translate changes no
	/// field, so once DeviceContext is set the same instance can translate several images in turn.
	/// </summary>
	[Serializable]
    [Obfuscation(Exclude=true)]
	public class ImageTranslatorTexture : ITranslator<Image, BaseTexture>
	{
        /// <summary>
        /// Compression happens only when this switch and the global EnableTextureCompression
        /// setting are both true and both sides of the texture are multiples of 4.
        /// </summary>
        private bool allowTextureCompression = true;

        public bool AllowTextureCompression
        {
            get { return allowTextureCompression; }
            set
            { allowTextureCompression = value; }
        }


        /// <summary>
        /// Translate and NeedsResizing read the settings and device through this context. Only
        /// GetMaxImageResolution tolerates it being null.
        /// </summary>
        private IDeviceContext deviceContext = null;
        public IDeviceContext DeviceContext
        {
            get { return deviceContext; }
            set { deviceContext = value; }
        }
        /// <summary>
        /// When false, Translate keeps the source size even if it exceeds the limits that
        /// GetConstrainedTargetResolution applies.
        /// </summary>
        public bool AllowResize { get; set; } = true;

        /// <summary>
        /// When false the texture gets one mip level. When true it can still drop to one if the
        /// chosen format lacks mip or mip-autogen support.
        /// </summary>
        public bool AllowMips { get; set; } = true;

        /// <summary>
        /// Reports the device maximum from GlobalDrawingSettings, not the MaximumTextureSizeSetting
        /// that Translate resizes to. It returns 0 by 0 instead of throwing when no context is set.
        /// </summary>
        public Int2 GetMaxImageResolution()
        {
            if (deviceContext == null)
            {
                return new Int2(0, 0);
            }

            return new Int2(deviceContext.GlobalDrawingSettings.DeviceMaxTextureWidth, deviceContext.GlobalDrawingSettings.DeviceMaxTextureHeight);
        }

        /// <summary>
        /// Throws ApplicationException when DeviceContext is null and NotSupportedException when
        /// the device reports no support at all for the chosen format. A SharpDXException from
        /// texture creation is wrapped in an ApplicationException that carries the settings' error
        /// text.
        /// </summary>
        public BaseTexture Translate(Image image, IProgressState progressState = null, double dpi = 96)
        {
            // A dummy progress state replaces null, so the resizer always receives an object.
            if (progressState == null)
            {
                progressState = new DummyProgressState();
            }
            
            if (deviceContext == null)
            {
                throw new ApplicationException("DeviceContext property of ImageTranslatorTexture must be set before TranslateTo() is executed.");
            }

            // ARGB16F maps to a 16-bit float format and RGBE8 to the shared-exponent format. Every
            // other buffer format is treated as 8-bit BGRA, so this initial value never reaches
            // the texture.
            SharpDX.DXGI.Format imageFormat = Format.R8G8B8A8_UNorm;
            if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
            {
                imageFormat = Format.R16G16B16A16_Float;
            }
            else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.RGBE8)
            {
                imageFormat = Format.R9G9B9E5_Sharedexp;
            }
            else
            {
                imageFormat = Format.B8G8R8A8_UNorm;
            }
            Int2 sourceResolution = new Int2(image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height);
            // For example, a 4096x3000 source against a 2048x2048 maximum, with no memory control
            // or power-of-two rule, becomes 2048x1500 and is resized.
            Int2 targetResolution = GetConstrainedTargetResolution(sourceResolution);

            // Resizing happens when either width or height changes; otherwise the source size
            // is kept and the texture is created at full size.
            if (AllowResize && (sourceResolution.x != targetResolution.x || sourceResolution.y != targetResolution.y))
            {
                ConsoleOutput.Verbose("Resizing image for texture conversion: " + sourceResolution.ToString() + "->" + targetResolution.ToString());
                ImageBuffer resized = ImageBufferResizer.ResizeBilinearly(image.PrimaryImageBuffer, targetResolution.x, targetResolution.y, progressState);
                // The resized buffer replaces the image only in this local variable, and the
                // caller's Image object is not modified.
                image = new Image {PrimaryImageBuffer = resized};
            }
            else
            {
                targetResolution = sourceResolution;
            }

            int maxSize = Math.Max(targetResolution.x, targetResolution.y);
            int mipLevels;
            if (AllowMips)
            {
                // The chain length is one more than BasicMath.CalcLogPowerOfTwo of the larger
                // side. If that function gives the base-two log, a 1024x512 texture gets 11
                // levels.
                mipLevels = BasicMath.CalcLogPowerOfTwo(maxSize) + 1;
            }
            else
            {
                mipLevels = 1;
            }
            Format actualtextureFormat = imageFormat;
            // Block-compressed formats encode 4x4 texel blocks, so sizes that are not multiples of
            // 4 keep the uncompressed format.
            if (allowTextureCompression && (targetResolution.x % 4 == 0) && (targetResolution.y % 4 == 0))
            {
                // With global compression on, both 8-bit formats become BC3 and the 16-bit float
                // format becomes BC6H. The shared-exponent format is left unchanged.
                actualtextureFormat = DetermineTargetFormatIfCompressible(actualtextureFormat, deviceContext.GlobalDrawingSettings.EnableTextureCompression);
            }
            FormatSupport fSupport = deviceContext.Device.CheckFormatSupport(actualtextureFormat);
            // Zero flags means the device cannot use the format at all. Any partial support passes
            // this check.
            if (fSupport == 0)
            {
                throw new NotSupportedException("Texture format not supported: " + actualtextureFormat.ToString());
            }
            // Both flags are required because the texture is created with GenerateMipMaps whenever
            // more than one level remains.
            if (!fSupport.HasFlag(FormatSupport.Mip) || !fSupport.HasFlag(FormatSupport.MipAutogen))
            {
                mipLevels = 1;
            }
            Texture2DDescription textureDescription = new Texture2DDescription();
            textureDescription.CpuAccessFlags = CpuAccessFlags.None;
            textureDescription.ArraySize = 1;
                textureDescription.BindFlags = BindFlags.ShaderResource;
            // Render-target binding is added whenever the format supports it. Direct3D 11 requires
            // it, together with shader-resource binding, for GenerateMipMaps.
            if (fSupport.HasFlag(FormatSupport.RenderTarget) && mipLevels > 0)
            {
                textureDescription.BindFlags |= BindFlags.RenderTarget;
            }
            textureDescription.Format = actualtextureFormat;
            textureDescription.Height = targetResolution.y;
            textureDescription.Width = targetResolution.x;
            textureDescription.MipLevels = mipLevels;
            textureDescription.OptionFlags = mipLevels > 1 ? ResourceOptionFlags.GenerateMipMaps : ResourceOptionFlags.None;
            textureDescription.Usage = ResourceUsage.Default;
            // One sample at quality 0, so the texture is not multisampled.
            textureDescription.SampleDescription = new SampleDescription(1, 0);

            Texture2DAdapter baseTexture;
            try
            {
                // The Texture2D is created without initial data, and the pixels are written after
                // creation.
                baseTexture = new Texture2DAdapter
                                  {
                                      TextureResource = new Texture2D(deviceContext.Device, textureDescription)
                                  };
            }
            catch (SharpDXException directXDeviceException)
            {
                ConsoleOutput.Error("Direct3DX Exception when creating a texture (" + targetResolution + " : " + imageFormat + ").");
                throw new ApplicationException("Texture failed to be created (" + targetResolution + " : " + imageFormat + ")." 
                    +deviceContext.GlobalDrawingSettings.GetStringForTextureErrorExceptionMessage(), directXDeviceException);
            }

            //
            // Stuff the image buffer pixels into the texture buffer.
            //
            baseTexture.WriteBufferToTexture(deviceContext, image.PrimaryImageBuffer.PixelData, image.PrimaryImageBuffer.Format, targetResolution);
            return baseTexture;
        }

        /// <summary>
        /// Ignores AllowResize, so it can report true for an image that Translate would keep at
        /// source size. It still needs DeviceContext to be set.
        /// </summary>
        public bool NeedsResizing(Int2 sourceResolution)
        {
            Int2 targetResolution = GetConstrainedTargetResolution(sourceResolution);
            // Same either-axis rule as Translate, so this reports true when any dimension
            // would change.
            return (sourceResolution.x != targetResolution.x || sourceResolution.y != targetResolution.y);
        }

        /// <summary>
        /// Other formats, and every format when enableCompression is false, come back unchanged.
        /// </summary>
        private static Format DetermineTargetFormatIfCompressible(Format targetFormat, bool enableCompression)
        {
            if (!enableCompression) return targetFormat;

            switch (targetFormat)
            {
                case SharpDX.DXGI.Format.B8G8R8A8_UNorm:
                case SharpDX.DXGI.Format.R8G8B8A8_UNorm:
                    return SharpDX.DXGI.Format.BC3_UNorm;
                case SharpDX.DXGI.Format.R16G16B16A16_Float:
                    return SharpDX.DXGI.Format.BC6H_Uf16;
            }
  
            return targetFormat;
        }

        private bool DeviceCanHandleImage(Image image)
        {
            // Equal sizes pass; only a side strictly larger than the device maximum returns false.
            if (image.PrimaryImageBuffer.Width > deviceContext.GlobalDrawingSettings.DeviceMaxTextureWidth ||
                image.PrimaryImageBuffer.Height > deviceContext.GlobalDrawingSettings.DeviceMaxTextureHeight) return false;

            return true;
        }
        /// <summary>
        /// RGBE8 pixels are repacked into one 32-bit value each. Any other format is copied byte
        /// for byte and must already equal targetFormat, or an ApplicationException is thrown.
        /// </summary>
        private void WriteImageToDataStream(Image image, ImageBufferFormat targetFormat, DataStream dataStream, int destBytesPerLine)
        {
            //
            // Write to the data stream.
            //
            if (image.PrimaryImageBuffer.Format == ImageBufferFormat.RGBE8)
            {
                byte[] buffer = image.PrimaryImageBuffer.PixelData;
                for (int i = 0; i < (buffer.Length / 4); i++)
                {
                    // The fourth byte minus 112, clamped to 1..31, fills bits 27 to 31, while the
                    // first byte is shifted left 18, the second 9 and the third not at all. For
                    // example, a fourth byte of 100 gives -12, which is clamped to 1.
                    int texel = buffer[(i * 4) + 3];
                    texel -= 112;
                    if (texel < 1) texel = 1;
                    if (texel > 31) texel = 31;
                    int dataControl =
                        (buffer[(i * 4) + 0]) << 18 |
                        (buffer[(i * 4) + 1]) << 9 |
                        (buffer[(i * 4) + 2]) |
                        (texel & 31) << 27;
                    dataStream.Write(dataControl);
                }
            }
            else
            {
                byte[] buffer = image.PrimaryImageBuffer.PixelData;
                if (image.PrimaryImageBuffer.Format != targetFormat)
                    throw new ApplicationException("Need to support ARG8 to 16F at least");
                dataStream.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Fits the size into MaximumTextureSizeSetting.CurrentResolution in several passes: a
        /// proportional scale against the width limit, another against the height limit, then hard
        /// clamps. The clamps are needed because Math.Ceiling can leave a side just above the limit
        /// after scaling.
        /// </summary>
        private Int2 GetConstrainedTargetResolution(Int2 targetResolution)
        {
            if (targetResolution.x > deviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.X)
            {
                float change = ((float)deviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.X / (float)targetResolution.x);
                targetResolution.x = (int)Math.Ceiling(targetResolution.x * change);
                targetResolution.y = (int)Math.Ceiling(targetResolution.y * change);
            }
            if (targetResolution.y > deviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.Y)
            {
                float change = ((float)deviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.Y / (float)targetResolution.y);
                targetResolution.x = (int)Math.Ceiling(targetResolution.x * change);
                targetResolution.y = (int)Math.Ceiling(targetResolution.y * change);
            }
            if (targetResolution.x > deviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.X)
            {
                targetResolution.x = deviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.X;
            }
            if (targetResolution.y > deviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.Y)
            {
                targetResolution.y = DeviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.Y;
            }
            // DownsampleTextureUsageMore takes precedence over DownsampleTextureUsage. They divide
            // each side by 8 or by 2 with integer division, floored at 1, so 2048x1500 becomes
            // 256x187 or 1024x750.
            if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleTextureUsageMore))
            {
                targetResolution = new Int2(Math.Max(1, targetResolution.x / 8), Math.Max(1, targetResolution.y / 8));
            }
            else if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleTextureUsage))
            {
                targetResolution = new Int2(Math.Max(1, targetResolution.x / 2), Math.Max(1, targetResolution.y / 2));
            }

            //if a device doesn't like NPOT textures, round down to a power of two.  Doesn't apply to non texture resolutions.
            if (deviceContext.GlobalDrawingSettings.ForcePow2Textures)
            {
                targetResolution.x = BasicMath.CalcClosestPowerOfTwoRoundDown(targetResolution.x);
                targetResolution.y = BasicMath.CalcClosestPowerOfTwoRoundDown(targetResolution.y);
                // Small textures are pushed up one power of two when both doubled sides still
                // fit the maximum setting.
                if ((targetResolution.x <= (256) || targetResolution.y <= (256))
                    && targetResolution.x * 2 <= deviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.X
                    && targetResolution.y * 2 <= deviceContext.GlobalDrawingSettings.Resolutions.MaximumTextureSizeSetting.CurrentResolution.Y)
                {
                    //Multiply to keep texture sizing off compression boundaries.
                    targetResolution.x = (targetResolution.x * 2);
                    targetResolution.y = (targetResolution.y * 2);
                }
            }
            // Each side is at least one texel here, even when memory control divides a small side.
            return targetResolution;

        }


	}
}
