/*
 * Declares plain data holders for distilled material values: scalar and color surface parameters,
 * plus per-channel texture records that each carry a pixel buffer address, its pixel size, and its
 * width and height.
 */
using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Sequential layout keeps the auto-property backing fields in declaration order, so
    /// reordering, adding or removing a property changes the marshaled layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DistillerTextureData
    {
        public int PixelSize { get; set; }
        /// <summary>
        /// Only the address is stored; nothing here allocates, copies or frees the pixel memory it
        /// points to.
        /// </summary>
        public IntPtr PixelData { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    [StructLayout(LayoutKind.Sequential)]
    public class MDLDistillerData
    {
        public Float3 DiffuseColor { get; set; }
        public Float3 GlossyColor { get; set; }
        public float GlossyWeight { get; set; }
        public float GlossyRoughness { get; set; }
        public float IndexOfRefraction { get; set; }
        public float Metallic { get; set; }
        public float Opacity { get; set; }
        public float ClearCoatAmount { get; set; }
        public float ClearCoatRoughness { get; set; }
        public float Transparency { get; set; }
        public Float3 TransparencyColor { get; set; }
        public float ColorDensity { get; set; }
        public Float3 AttenuationColor { get; set; }
        public Float3 SubSurfaceColor { get; set; }
        public bool ThinWalled { get; set; }
        public float Anisotropy { get; set; }
        public float AnisotropyRotation { get; set; }

        /// <summary>
        /// Each channel's texture is its own reference and stays null unless set, since no
        /// constructor assigns these.
        /// </summary>
        public DistillerTextureData DiffuseTextureData { get; set; }
        public DistillerTextureData GlossyTextureData { get; set; }
        public DistillerTextureData BumpMapTextureData { get; set; }
        public DistillerTextureData RoughnessTextureData { get; set; }
        public DistillerTextureData AlphaTextureData { get; set; }

        public DistillerTextureData MetallicTextureData { get; set; }
        public DistillerTextureData AnisotropyTextureData { get; set; }
        public DistillerTextureData AnisotropyRotationTextureData { get; set; }
    }
}
