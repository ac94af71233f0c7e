using System;
using System.Linq;
using DirectX11 = SharpDX.Direct3D11;
using DirectX9 = SharpDX.Direct3D9;
using DXGI = SharpDX.DXGI;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Conversion methods for Direct X enums.
    /// </summary>
    public static partial class DirectXConversionHelpers
    {
        /// <summary>
        /// Converts the specified value into a Direct x SDK enum.
        /// </summary>
        /// <param name="visibility">The visibility.</param>
        /// <returns>Direct X SDK enum.</returns>
        public static DirectX11.CullMode ToSharpDX(this Visibility visibility)
        {
            // Every conversion here is a plain numeric cast, so it is only correct while the
            // engine enum keeps the same underlying values as the DirectX enum. An unmatched value
            // passes through unchecked instead of throwing.
            return (DirectX11.CullMode)visibility;
        }

        /// <summary>
        /// Converts the specified value into a Direct x SDK enum.
        /// </summary>
        /// <param name="textureAddress"></param>
        /// 
        /// <returns>Direct X SDK enum.</returns>
        public static DirectX11.TextureAddressMode ToSharpDX(TextureAddress textureAddress)
        {
            return (DirectX11.TextureAddressMode)textureAddress;
        }

        /// <summary>
        /// Converts the specified value into a Direct x SDK enum.
        /// </summary>
        /// <param name="textureFilter"></param>
        /// 
        /// <returns>Direct X SDK enum.</returns>
        public static DirectX11.Filter ToSharpDX(TextureFilter textureFilter)
        {
            // Filter is a combined-bit enum in Direct3D 11, so the engine values must carry the
            // same bit layout, not just the same ordering.
            return (DirectX11.Filter)textureFilter;
        }

        /// <summary>
        /// Converts the specified value into a Direct x SDK enum.
        /// </summary>
        /// <param name="compare"></param>
        /// 
        /// <returns>Direct X SDK enum.</returns>
        public static DirectX11.Comparison ToSharpDX(this Compare compare)
        {
            return (DirectX11.Comparison)compare;
        }

        /// <summary>
        /// Converts the specified value into a Direct x SDK enum.
        /// </summary>
        /// <param name="format"></param>
        /// 
        /// <returns>Direct X SDK enum.</returns>
        public static DXGI.Format ToSharpDX(this Format format)
        {
            // Format is cast directly to DXGI.Format.
            return (DXGI.Format)format;
        }

        /// <summary>
        /// Converts the specified value into a Direct x SDK enum.
        /// </summary>
        /// <param name="channel"></param>
        /// 
        /// <returns>Direct X SDK enum.</returns>
        public static DirectX9.Channel ToSharpDX(Channel channel)
        {
            // Channel and ImageFileFormat map to Direct3D 9 enums, not Direct3D 11 ones.
            return (DirectX9.Channel)channel;
        }

        /// <summary>
        /// Converts the specified value into a Direct x SDK enum.
        /// </summary>
        /// <param name="imageFileFormat"></param>
        /// <returns>Direct X SDK enum.</returns>
        public static DirectX9.ImageFileFormat ToSharpDX(ImageFileFormat imageFileFormat)
        {
            return (DirectX9.ImageFileFormat)imageFileFormat;
        }

        /// <summary>
        /// Converts the specified value into a Direct x SDK enum.
        /// </summary>
        /// <param name="blendOperation"></param>
        /// <returns>Direct X SDK enum.</returns>
        public static DirectX11.BlendOperation ToSharpDX(this BlendOperation blendOperation)
        {
            return (DirectX11.BlendOperation)blendOperation;
        }

        /// <summary>
        /// Converts the specified value into a Direct x SDK enum.
        /// </summary>
        /// <param name="blend"></param>
        /// <returns>Direct X SDK enum.</returns>
        public static DirectX11.BlendOption ToSharpDX(this Blend blend)
        {
            return (DirectX11.BlendOption)blend;
        }

        /// <summary>
        /// Converts the specified Direct X cull mode.
        /// </summary>
        /// <param name="cull">The cull.</param>
        /// <returns>The visibility.</returns>
        public static Visibility FromSharpDX(DirectX11.CullMode cull)
        {
            // These reverse casts have the same value-matching requirement as the forward
            // conversions, so a round trip keeps the value unchanged.
            return (Visibility)cull;
        }

        /// <summary>
        /// Converts the specified texture address.
        /// </summary>
        /// <param name="textureAddress">The texture address.</param>
        /// <returns></returns>
        public static TextureAddress FromSharpDX(DirectX11.TextureAddressMode textureAddress)
        {
            return (TextureAddress)textureAddress;
        }

        /// <summary>
        /// Converts the specified texture filter.
        /// </summary>
        /// <param name="textureFilter">The texture filter.</param>
        /// <returns></returns>
        public static TextureFilter FromSharpDX(DirectX11.Filter textureFilter)
        {
            return (TextureFilter)textureFilter;
        }

        /// <summary>
        /// Converts a value from the Direct X projection to the BluePrintXna equivalent.
        /// </summary>
        /// <param name="compare">The compare.</param>
        /// <returns></returns>
        public static Compare FromSharpDX(DirectX11.Comparison compare)
        {
            return (Compare)compare;
        }

        /// <summary>
        /// Converts a value from the DirectX projection to the BluePrintXna equivalent.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public static Format FromSharpDX(this DXGI.Format format)
        {
            // Any DXGI format without a named engine counterpart still yields an engine Format
            // holding that raw number.
            return (Format)format;
        }

        /// <summary>
        /// Converts a value from the DirectX projection to the BluePrintXna equivalent.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        public static Channel FromSharpDX(DirectX9.Channel channel)
        {
            return (Channel)channel;
        }

        /// <summary>
        /// Converts a value from the DirectX projection to the BluePrintXna equivalent.
        /// </summary>
        /// <param name="imageFileFormat">The image file format.</param>
        /// <returns></returns>
        public static ImageFileFormat FromSharpDX(DirectX9.ImageFileFormat imageFileFormat)
        {
            return (ImageFileFormat)imageFileFormat;
        }

        /// <summary>
        /// Converts a value from the DirectX projection to the BluePrintXna equivalent.
        /// </summary>
        /// <param name="blendOperation">The blend operation.</param>
        /// <returns></returns>
        public static BlendOperation FromSharpDX(DirectX11.BlendOperation blendOperation)
        {
            return (BlendOperation)blendOperation;
        }

        /// <summary>
        /// Converts a value from the DirectX projection to the BluePrintXna equivalent.
        /// </summary>
        /// <param name="blend">The blend.</param>
        /// <returns></returns>
        public static Blend FromSharpDX(DirectX11.BlendOption blend)
        {
            return (Blend)blend;
        }
    }
}
