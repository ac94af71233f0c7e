/*
 * Holds the parameters of a plastic-like surface (diffuse and specular colors, roughness, index of
 * refraction, transmission and a few flags) and turns them into a rendering description.
 * GenerateMaterialHash decides which lighting features are on from the current values.
 * ModifyDrawState switches to additive blending when transmission is nonzero. Fresnel0 and
 * SpecularExponent are derived from IndexOfRefraction and Roughness rather than stored.
 */
using System;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Color3F = Daldarix.Common.Base.Types.Color3F;
using Color4F = Daldarix.Common.Base.Types.Color4F;

namespace Daldarix.Common.Graphics.Material
{
    // Plastic material, i.e. like a billiard ball or Rubbermaid,
    // parameterized by the specular and diffuse colors, roughness, and index of refraction.
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class PlasticMaterial : UserMaterial
    {
        public override string MaterialType { get { return ("Plastic"); } }

        // Plastic material parameterized by the specular and diffuse colors, roughness,
        // and index of refraction.

        // Default values are radiance energy conserving
        private Daldarix.Common.Base.Types.Color3F diffuseColor              = new Daldarix.Common.Base.Types.Color3F(0.5f, 0.5f, 0.5f);
        private Daldarix.Common.Base.Types.Color3F specularColor             = new Daldarix.Common.Base.Types.Color3F(0.9f, 0.9f, 0.9f);
        private float roughness               = 0.05f;          // between 1 (NO specular highlight) and 0.0,(perfect mirror)
        private float indexOfRefraction       = 1.5f;
        private Daldarix.Common.Base.Types.Color3F transmission = Daldarix.Common.Base.Types.Color3F.Black;
        private Daldarix.Common.Base.Types.Color3F diffuseTransmission = Daldarix.Common.Base.Types.Color3F.Black;
        private bool twoSidedRendering        = false;
        /// <summary>
        /// This default is replaced by 0.25 in the constructor, because field initializers run
        /// before the constructor body.
        /// </summary>
        private float colorDensity = 1e-2f;

        public Daldarix.Common.Base.Types.Color3F DiffuseColor
        {
            get{return diffuseColor; }
            set{diffuseColor = value;}
        }

        public Daldarix.Common.Base.Types.Color3F Transmission
        {
            get{return transmission;}
            set{transmission = value;}
        }
        public Daldarix.Common.Base.Types.Color3F DiffuseTransmission
        {
            get { return diffuseTransmission; }
            set { diffuseTransmission = value; }
        }

        public float Roughness               // Surface roughness of the material
        {
            get {return roughness;}
            set {
                // Negative values are raised to 0; there is no upper bound here.
                roughness = (float) Math.Max(value, 0.0);
            }
        }

        // This returns the specular exponent that often defined a material
        // Internally, Roughness is used.

        public float SpecularExponent
        {
            // With the default roughness 0.05, this gives (0.0025 + 0.1)/(0.0025 + 0.0001) ≈ 39.4.
            get { return UserMaterial.ConvertFromRoughnessToSpecularExponent(Roughness); }
        }
        /// <summary>
        /// Serialized under the element name Specularity as a single intensity. Reading it back
        /// replaces the whole specular color with a gray of that value, dropping any tint.
        /// </summary>
        [XmlElement("Specularity")]
        public float _SpecularitySerializer
        {
            get { return specularColor.Intensity(); }
            set { specularColor = new Color3F(value, value, value); }
        }

        public Daldarix.Common.Base.Types.Color3F SpecularColor                  // Specular color and intensity of specular reflection
        {
            get {return specularColor;}
            set {specularColor = value;}
        }

        public float IndexOfRefraction         // Index of Refraction of Material
        {
            get {return indexOfRefraction;}
            set {indexOfRefraction = value;}
        }

        public override bool TwoSidedRendering
        {
            get {return twoSidedRendering;}
            set {twoSidedRendering = value;}
        }
        public float ColorDensity
        {
            get { return colorDensity; }
            set { colorDensity = value; }
        }
        /// <summary>
        /// Excluded from XML and hidden from property browsers because it is derived from
        /// IndexOfRefraction, which is the stored value.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public float Fresnel0
        {
            // F0 = ((n − 1)/(n + 1))²; the default n = 1.5 gives (0.5/2.5)² = 0.04.
            get { return (float) Math.Pow((IndexOfRefraction - 1)/(IndexOfRefraction + 1), 2); }
            set
            {
                var fresnel0 = value;

                // Capped at 0.995 so that 1 − √F0 cannot reach zero in the division below.
                if (fresnel0 >= 0.995f)
                    fresnel0 = 0.995f;
                if (fresnel0 < 0.0f)
                    fresnel0 = 0.0f;

                var sqrt = (float) Math.Sqrt(fresnel0);
                // Inverse of the getter: F0 = 0.04 gives √F0 = 0.2 and n = 1.2/0.8 = 1.5.
                indexOfRefraction = (1 + sqrt)/(1 - sqrt);
            }
        }
        public float CookTorranceFresnel0
        {
            get { return Fresnel0; }
        }
        public Daldarix.Common.Base.Types.Color3F ReflectionColor
        {
            get { return specularColor;}
        }
        public override MaterialDescription GenerateMaterialHash()
        {
            // Diffuse terms are on for any non-black diffuse color. Direct specular needs both a
            // positive intensity and roughness above 0.001, while image-based specular needs only
            // intensity. A near-mirror surface therefore keeps only image-based reflections.
            var materialDescription = new MaterialDescription()
            {
                EnableDiffuse = (diffuseColor != Daldarix.Common.Base.Types.Color3F.Black),
                EnableIBLDiffuse = (diffuseColor != Daldarix.Common.Base.Types.Color3F.Black),
                EnableSpecular =
                    ((specularColor.Intensity() > 0.0f) && (roughness > 0.001f)),
                EnableIBLSpecular = specularColor.Intensity() > 0.0f,
                LightingModel = MaterialDescription.LightingModelEnum.CookTorrance,
                EnableConstantBlendTransparency = (transmission.Intensity() > 0.0f)
            };

            return materialDescription;
        }

        public PlasticMaterial()
        {
            ColorDensity = 0.25f;
        }

        /// <summary>
        /// Transparent when any channel of the transmission color is positive.
        /// </summary>
        public override bool IsTransparent()
        {
            return ((transmission.R > 0.0f) ||
                    (transmission.G > 0.0f) ||
                    (transmission.B > 0.0f));
        }

        public override Daldarix.Common.Base.Types.Color4F GetPrimaryColoring()
        {
            return (diffuseColor.ToColor4F());
        }

        public override float GetIBLSpecularRoughness()
        {
            return (roughness);
        }

        public override Daldarix.Common.Base.Types.Color3F GetColoredTransparency()
        {
            return (transmission.InvGamma());
        }

        public override void ModifyDrawState(DrawState drawState)
        {
            // A source blend of SourceAlpha with a destination blend of One adds the material's
            // color on top of what is already drawn. Opaque materials leave the draw state
            // untouched.
            if (IsTransparent())
            {
                drawState.DestinationBlend = Daldarix.Common.Interfaces.Draw.Blend.One;
                drawState.SourceBlend = Daldarix.Common.Interfaces.Draw.Blend.SourceAlpha;
            }
        }
        public override string ToString()
        {
            return ("Plastic Material");
        }

        /// <summary>
        /// Diffuse, specular, bump and transparency maps are allowed; the metallic, roughness,
        /// anisotropic and clear-coat checks keep the base class's false.
        /// </summary>
        public override bool CanUseDiffuseSurfaceMap()
        {
            return (true);
        }
        public override bool CanUseSpecularSurfaceMap()
        {
            return (true);
        }
        public override bool CanUseBumpMap()
        {
            return (true);
        }
        public override bool CanUseTransparencyMap()
        {
            return (true);
        }

        /// <summary>
        /// Compares all eight stored fields by value. Any object that is a PlasticMaterial,
        /// including a subclass instance, can compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is PlasticMaterial))
                return false;
            var mat = (PlasticMaterial) obj;
            return ((mat.specularColor == specularColor) &&
                    (mat.diffuseColor == diffuseColor) &&
                    (mat.roughness == roughness) &&
                    (mat.indexOfRefraction == indexOfRefraction) &&
                    (mat.transmission == transmission) &&
                    (mat.diffuseTransmission == diffuseTransmission) &&
                    (mat.twoSidedRendering == twoSidedRendering)
                    && (mat.colorDensity == colorDensity));
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode());
        }
    }
}
