/*
 * A material for manipulator handles that stores a bright and a dark tint, either derived together
 * from one base color or set separately. Its material description turns on vertex colors and eye
 * shading and turns transparency off, while IsTransparent checks the alpha of both tints. Equality
 * compares the two tints.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Types;


namespace Daldarix.Common.Graphics.Material
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ManipulatorMaterial : UserMaterial
    {
        private Color4F darkcolor = new Color4F(0.0f, 0.0f, 0.0f, 1.0f);
        private Color4F brightcolor = new Color4F(1.0f, 1.0f, 1.0f, 1.0f);

        public ManipulatorMaterial()
        {
        }

        [System.ComponentModel.Browsable(true)]
        public Color4F Color
        {
            // The property is write-only, because only the two derived tints are stored and the
            // base color cannot be read back.
            set
            {
                // The setter scales red, green and blue but keeps alpha as given. For example, a
                // base of (0.4, 0.4, 0.4, 1) gives bright (0.7, 0.7, 0.7, 1) and dark (0.1, 0.1,
                // 0.1, 1).
                brightcolor = new Color4F(value.r * 1.75f, value.g * 1.75f, value.b * 1.75f, value.a);
                darkcolor = new Color4F(value.r * 0.25f, value.g * 0.25f, value.b * 0.25f, value.a);
            }
        }

        public Color4F DarkColor
        {
            get { return darkcolor; }
            set { darkcolor = value; }
        }

        public Color4F BrightColor
        {
            get { return brightcolor; }
            set { brightcolor = value; }
        }

        public Color3 DiffuseColor
        {
            get { return Color3.White; }
        }

        public float Alpha
        {
            // Alpha reads only the bright tint's alpha.
            get { return brightcolor.a; }
        }

        public override MaterialDescription GenerateMaterialHash()
        {
            MaterialDescription hashCode = new MaterialDescription();

            // Transparency is off in the description whatever alpha the tints hold.
            hashCode.EnableTransparency = false;
            hashCode.EnableVertexColor = true;
            hashCode.SpecialOutput = MaterialDescription.SpecialOutputEnum.EyeShading;

            return hashCode;
        }

        public override string MaterialType
        {
            get { return "Manipulator"; }
        }

        public override bool IsTransparent()
        {
            // Either tint below full alpha counts as transparent. The Color setter gives both
            // tints the same alpha.
            return brightcolor.a < 1.0f || darkcolor.a < 1.0f;
        }

        /// <summary>
        /// Get's the primary color of this object.
        /// </summary>
        /// <returns>Primary color of this object.</returns>
        public override Color4F GetPrimaryColoring()
        {
            return brightcolor;
        }

        public override string ToString()
        {
            return "Manipulator Color";
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is ManipulatorMaterial))
            {
                return false;
            }

            ManipulatorMaterial m = (ManipulatorMaterial)obj;

            // The type check above lets subclasses pass, and the tints are compared with the
            // Color4F equality operator.
            return (m.darkcolor == darkcolor && m.brightcolor == brightcolor);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
