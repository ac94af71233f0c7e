using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using System;
using System.Linq;
using Daldarix.Exchange.Imaging.Types;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using System.IO;
using SharpDX.Mathematics;
using Format = SharpDX.DXGI.Format;

namespace Daldarix.Common.Graphics.Framework
{
    public class Texture2DAdapter : BaseTexture
    {
        private bool _disposedValue;

        /// <summary>
        /// SharpDX 2D texture
        /// </summary>
        public SharpDX.Direct3D11.Texture2D TextureResource { get; set; }

        private SharpDX.Direct3D11.ShaderResourceView shaderView = null;

        /// <summary>
        /// Resolution of this texture
        /// </summary>
        public override Int2 Resolution
            => new Int2(TextureResource.Description.Width, TextureResource.Description.Height);

        /// <summary>
        /// Format of this texture
        /// </summary>
        public override SharpDX.DXGI.Format Format
            => TextureResource.Description.Format;

        /// <summary>
        /// Generate a shader resource view for passing this texture to a shader stage
        /// </summary>
        public override SharpDX.Direct3D11.ShaderResourceView GenerateShaderResourceView(IDeviceContext deviceContext)
        {
            if (shaderView == null)
                shaderView = new SharpDX.Direct3D11.ShaderResourceView(deviceContext.Device, TextureResource);
            return shaderView;
        }

        /// <summary>
        /// Generate mip maps for this texture
        /// </summary>
        public override void GenerateMipMaps(IDeviceContext deviceContext)
        {
            if (TextureResource == null)
                return;

            var shaderView = this.GenerateShaderResourceView(deviceContext);
            deviceContext.ImmediateContext.GenerateMips(shaderView);
        }

        /// <summary>
        /// Take the current bitmap data and compute a normal map from it and set that to
        /// this texture
        /// </summary>
        public void ComputeNormalMap(IDeviceContext deviceContext)
        {
            // The previous TextureResource is disposed once replaced, and the cached shaderView
            // is released so it is regenerated for the new resource.
            var oldTexture = TextureResource;
            TextureResource = Texture2DUtils.ComputeNormalMap(deviceContext.Device, deviceContext.ImmediateContext, TextureResource, 0, SharpDX.Direct3D9.Channel.Red, 1.0f);
            if (shaderView != null)
            {
                shaderView.Dispose();
                shaderView = null;
            }
            if (oldTexture != null)
                oldTexture.Dispose();
        }

        /// <summary>
        /// Write a byte buffer to this texture. Assumes the buffer is correct for the supported format.
        /// </summary>
        public void WriteBufferToTexture(IDeviceContext deviceContext, byte[] buffer, Daldarix.Exchange.Imaging.Types.ImageBufferFormat format, Int2 targetResolution)
        {
            // This default is always overwritten by one of the branches below.
            Format targetFormat = Format.R8G8B8A8_UNorm;
            int bitcountmod = 4;

            if (format == ImageBufferFormat.ARGB16F)
            {
                targetFormat = Format.R16G16B16A16_Float;
                bitcountmod = 8;
            }
            else if (format == ImageBufferFormat.RGBE8)
            {
                targetFormat = Format.R9G9B9E5_Sharedexp;
                bitcountmod = 4;
            }
            else
            {
                // Any other buffer format is uploaded as 8-bit BGRA, 4 bytes per pixel.
                targetFormat = Format.B8G8R8A8_UNorm;
                bitcountmod = 4;
            }
            // Sized as bytes per pixel times width times height; for example, 4 × 256 × 256 =
            // 262144 bytes. Writing a larger buffer overruns it.
            var dataStream = new DataStream(bitcountmod * targetResolution.x * targetResolution.y, false, true);
            WriteImageToDataStream(buffer, format, dataStream);    //sets the data stream pointer to the end of the buffer?
            dataStream.Seek(0, SeekOrigin.Begin);  //reset back to start
            // The row pitch assumes tightly packed rows with no padding.
            var dataBox = new DataBox(dataStream.DataPointer, bitcountmod * targetResolution.x, 0);

            try
            {
                deviceContext.ImmediateContext.UpdateSubresource(dataBox, TextureResource, 0);

                // generate mips if we have been asked to do so
                if (TextureResource.Description.MipLevels > 1)
                {
                    using (var dstv = new SharpDX.Direct3D11.ShaderResourceView(deviceContext.Device, TextureResource))
                    {
                        deviceContext.ImmediateContext.GenerateMips(dstv);
                    }
                }

            }
            catch (SharpDXException e)
            {
                ConsoleOutput.Error("Direct3DX Exception when writing to texture (" + targetResolution + " : " + targetFormat + ").");

                // Rethrown wrapped so the caller sees the resolution and format; the stream is
                // still disposed in finally.
                throw new ApplicationException("Texture failed to be written (" + targetResolution + " : " + targetFormat + ")." + deviceContext.GlobalDrawingSettings.GetStringForTextureErrorExceptionMessage(), e);
            }
            finally
            {
                dataStream.Dispose();
            }
        }

        /// <summary>
        /// Helper method to write a image (from buffer) to a datastream.
        /// CAVEAT: As the function writes to the end of the stream, it moves the stream pointer. If you want to write further data you must move back the stream pointer.
        /// </summary>
        void WriteImageToDataStream(byte[] buffer, ImageBufferFormat targetFormat, DataStream dataStream)
        {
            // rgbe buffers get repacked into dx's shared exponent layout, one int per pixel.
            // the shared exponent part begins at the 27th bit and has to be at least 1.
            if (targetFormat == ImageBufferFormat.RGBE8)
            {
                for (int x = 0; x < buffer.Length / 4; ++x)
                {
                    // mod to push almost black points up to a value large enough to write to the
                    // exponent
                    int empBytes = buffer[x * 4 + 3];
                    // Shifts the 128-biased exponent by 112, then clamps it to 1..31 to fit five
                    // bits; for example, a byte of 130 gives 18.
                    empBytes -= 128 - 16;
                    if (empBytes < 1) empBytes = 1;
                    if (empBytes > 31) empBytes = 31;

                    // shift and write to the stream
                    int abgr = (buffer[x * 4 + 0] << 18) |
                                (buffer[x * 4 + 1] << 9) |
                                (buffer[x * 4 + 2] << 0) |
                                ((empBytes & 0x1F) << 27);
                    dataStream.Write(abgr);
                }
                return;
            }

            dataStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Dispose method. Sets references to null and calls base as well
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (TextureResource != null)
                    {
                        TextureResource.Dispose();
                        TextureResource = null;
                    }
                    if (shaderView != null)
                    {
                        shaderView.Dispose();
                        shaderView = null;
                    }
                }

                _disposedValue = true;
            }

            base.Dispose(disposing);
        }
    }
}
