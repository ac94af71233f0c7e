/*
 * Holds a toon material's diffuse color, an integer ramp and a shading style. It reports itself to
 * the renderer as diffuse-only Phong lighting with diffuse image lighting. It accepts diffuse,
 * bump and transparency maps but not specular maps. Equality and hashing both use only the diffuse
 * color and ramp, so two materials that differ only in shading style are equal.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Material
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ToonMaterial : UserMaterial
    {
        private Color3F diffuseColor = new Color3F(0.5f, 0.5f, 0.5f);
        /// <summary>
        /// Stored as given with no range check. It enters both Equals and the hash directly.
        /// </summary>
        private int ramp;
        private ToonShadingStyles toonShadingStyle;

        public override string MaterialType
        {
            get
            {
                return "Toon";
            }
        }

        public Color3F DiffuseColor
        {
            get
            {
                return diffuseColor;
            }

            set
            {
                diffuseColor = value;
            }
        }

        public int Ramp
        {
            get
            {
                return ramp;
            }

            set
            {
                ramp = value;
            }
        }

        public ToonShadingStyles ToonShadingStyle
        {
            get
            {
                return toonShadingStyle;
            }

            set
            {
                toonShadingStyle = value;
            }
        }

        public override MaterialDescription GenerateMaterialHash()
        {
            // No specular flags are set, which is consistent with CanUseSpecularSurfaceMap
            // returning false.
            return new MaterialDescription
                       {
                           EnableDiffuse = true,
                           EnableIBLDiffuse = true,
                           LightingModel = MaterialDescription.LightingModelEnum.Phong
                       };
        }

        public override Color4F GetPrimaryColoring()
        {
            return diffuseColor.ToColor4F();
        }

        public override string ToString()
        {
            return "Toon Material";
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
            return true;
        }

        public override bool CanUseTransparencyMap()
        {
            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (!(obj is ToonMaterial))
            {
                return false;
            }

            var mat = (ToonMaterial)obj;
            return mat.diffuseColor == diffuseColor && mat.ramp == ramp;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same two fields that Equals compares, so equal materials get equal
                // hashes. Multiplying by 397 spreads the color hash before the XOR with ramp.
                return (diffuseColor.GetHashCode() * 397) ^ ramp;
            }
        }
    }
}
