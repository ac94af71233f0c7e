/*
 * Flat-colored material built from one RGBA color, an intensity, a vertex-color flag and a facing
 * setting for emission. Transparency comes only from the color's alpha. GenerateMaterialHash turns
 * these fields into emission, vertex-color and transparency flags. Equals compares every field, so
 * two instances with the same settings compare equal.
 */
using System;
using SharpDX;
using System.Reflection;
using Daldarix.Common.Base.Types;
using System.ComponentModel;

namespace Daldarix.Common.Graphics.Material
{
    [Serializable()]
    [Obfuscation(Exclude = true)]
    public class ColorMaterial : UserMaterial
    {
        /// <summary>
        /// Defaults to opaque mid-gray, so IsTransparent starts out false.
        /// </summary>
        private Color4F color = new Color4F(0.5f, 0.5f, 0.5f, 1.0f);
        private float intensity = 1.0f;
        private bool useVertexColor;
        private EmissiveFacingEnum emissiveFacing = EmissiveFacingEnum.Both;

        public EmissiveFacingEnum EmissiveFacing { get => emissiveFacing; set => emissiveFacing = value; }
        public override string MaterialType => "Flat";

        [Browsable(true)]
        public new Color4F Color { get => color; set => color = value; }

        [Browsable(false)]
        public bool UseVertexColor { get => useVertexColor; set => useVertexColor = value; }

        public float Intensity { get => intensity; set => intensity = value; }

        /// <summary>
        /// Same linear-space scaling as PBR emission: InvGamma, multiply by Intensity, then Gamma.
        /// </summary>
        public Color4F EmissiveColor { get => (this.color.InvGamma() * intensity).Gamma(); }

        public float Alpha { get => color.a; }


        public override MaterialDescription GenerateMaterialHash()
        {
            // Emission is turned off when the color equals black or when Intensity is zero or
            // negative.
            MaterialDescription hash = new MaterialDescription {
                EnableEmissive = this.color != Color4F.Black && intensity > 0,
                EnableVertexColor = this.useVertexColor,
                EnableTransparency = this.IsTransparent()
            };            

            return hash;
        }

        public override Color4F GetPrimaryColoring()
        {
            return color;
        }

        public override bool IsTransparent()
        {
            // Strictly below 1: an alpha of exactly 1 is opaque.
            return this.color.a < 1.0f;
        }

        public override String ToString()
        {
            return "Color Material";
        }

        public override bool CanUseDiffuseSurfaceMap()
        {
            return true;
        }

        public override bool CanUseSpecularSurfaceMap()
        {
            return false;
        }

        public override bool CanUseBumpMap()
        {
            return false;
        }

        public override bool CanUseTransparencyMap()
        {
            return true;
        }

        /// <summary>
        /// Returns false for null or for objects that are not ColorMaterial. Subclass instances
        /// pass the type check and are compared on these fields only.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is ColorMaterial))
            {
                return false;
            }

            ColorMaterial compare = (ColorMaterial)obj;

            return compare.Alpha == this.Alpha
                && compare.Color == this.Color
                && compare.UseVertexColor == this.UseVertexColor
                && compare.EmissiveFacing == this.EmissiveFacing
                && compare.intensity == this.intensity;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
