/*
 * Describes a translucent subsurface material: absorption and reflection colors, scattering,
 * roughness, and an index of refraction that also backs a derived Fresnel reflectance. Several
 * read-only properties expose those same fields under other names. GenerateMaterialHash,
 * IsTransparent and ModifyDrawState together set it up as an always-transparent, alpha-blended
 * material with specular image lighting. Equality compares each stored field exactly.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Material
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class SubsurfaceMaterial : UserMaterial
    {
        /// <summary>
        /// Near-white default. The same field is also reported as Transmission, as the colored
        /// transparency and as the primary color.
        /// </summary>
        private Color3F absorptionColor = new Color3F(0.95f, 0.95f, 0.95f);
        private float roughness;
        private float scatteringCoefficient = 0.1f;
        private Color3F reflectionColor = Color3F.White;
        /// <summary>
        /// The default of 1.2 gives Fresnel0 = (0.2 / 2.2)^2, about 0.0083.
        /// </summary>
        private float indexOfRefraction = 1.2f;
        private bool twoSidedRendering = true;
        private float colorDensity = 0.25f;

        public override string MaterialType
        {
            get
            {
                return "Subsurface";
            }
        }

        [Category("Behavior")]
        public float Roughness
        {
            get
            {
                return roughness;
            }

            set
            {
                // Negative roughness clamps to zero. A value of zero also turns specular off in
                // GenerateMaterialHash.
                roughness = Math.Max(value, 0);
            }
        }

        public float SpecularExponent
        {
            get
            {
                // Derived on each read through the inherited conversion, so it always follows
                // Roughness and is never stored.
                return ConvertFromRoughnessToSpecularExponent(Roughness);
            }
        }

        public Color3F AbsorptionColor
        {
            get
            {
                return absorptionColor;
            }

            set
            {
                absorptionColor = value;
            }
        }

        public float ScatteringCoefficient
        {
            get
            {
                return scatteringCoefficient;
            }

            set
            {
                scatteringCoefficient = value;
            }
        }

        public Color3F ReflectionColor
        {
            get
            {
                return reflectionColor;
            }

            set
            {
                reflectionColor = value;
            }
        }

        [Category("Behavior")]
        public float IndexOfRefraction
        {
            get
            {
                return indexOfRefraction;
            }

            set
            {
                indexOfRefraction = value;
            }
        }

        /// <summary>
        /// Alias of Fresnel0. XmlIgnore keeps it out of XML, so only IndexOfRefraction carries the
        /// value.
        /// </summary>
        [XmlIgnore]
        [Category("Behavior Alias")]
        public float ReflectivityMin
        {
            get
            {
                return Fresnel0;
            }

            set
            {
                Fresnel0 = value;
            }
        }

        public Color3F Transmission
        {
            get
            {
                return absorptionColor;
            }
        }

        public override bool TwoSidedRendering
        {
            get
            {
                return twoSidedRendering;
            }

            set
            {
                twoSidedRendering = value;
            }
        }

        public float ColorDensity
        {
            get
            {
                return colorDensity;
            }

            set
            {
                colorDensity = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public float Fresnel0
        {
            get
            {
                // Normal-incidence reflectance from the refraction index: ((n - 1) / (n + 1))^2.
                // For example, n = 1.5 gives 0.2^2 = 0.04.
                var t = (indexOfRefraction - 1) / (indexOfRefraction + 1);
                return t * t;
            }

            // Inverts the getter: it clamps the reflectance to [0, 0.995], takes a = sqrt(F0) and
            // sets n = (1 + a) / (1 - a). For example, 0.04 gives a = 0.2 and n = 1.2 / 0.8 = 1.5.
            set
            {
                var rv = value;

                // The upper cap keeps 1 - a above zero so the division stays finite. A value of 1
                // would divide by zero.
                if (rv >= 0.995f)
                {
                    rv = 0.995f;
                }

                if (rv < 0.0f)
                {
                    rv = 0.0f;
                }

                var a = (float)Math.Sqrt(rv);
                indexOfRefraction = (1.0f + a) / (1.0f - a);
            }
        }

        public float CookTorranceFresnel0
        {
            get
            {
                return Fresnel0;
            }
        }

        public Color3F SpecularColor
        {
            get
            {
                return reflectionColor;
            }
        }

        /// <summary>
        /// Reports the single roughness value, since no separate clearcoat roughness is kept.
        /// </summary>
        public float ClearcoatRoughness
        {
            get
            {
                return roughness;
            }
        }

        public override MaterialDescription GenerateMaterialHash()
        {
            // Specular is enabled only when roughness is above 0.0001. Constant-blend transparency
            // is enabled only when the absorption color has intensity above 0.000001.
            return new MaterialDescription
                       {
                           EnableSpecular = roughness > 0.0001f,
                           EnableFresnelTransparency = true,
                           EnableConstantBlendTransparency = absorptionColor.Intensity() > 0.000001f,
                           EnableIBLSpecular = true,
                           LightingModel = MaterialDescription.LightingModelEnum.CookTorrance
                       };
        }

        public override bool IsTransparent()
        {
            // Always transparent regardless of color, which matches the blend state set in
            // ModifyDrawState.
            return true;
        }

        public override float GetIBLSpecularRoughness()
        {
            return roughness;
        }

        public override Color3F GetColoredTransparency()
        {
            // Passes the absorption color through InvGamma before returning it.
            return absorptionColor.InvGamma();
        }

        public override Color4F GetPrimaryColoring()
        {
            return absorptionColor.ToColor4F();
        }

        public override void ModifyDrawState(DrawState drawState)
        {
            // Standard alpha blending: result = source * sourceAlpha + destination * (1 -
            // sourceAlpha).
            drawState.DestinationBlend = Blend.InvSourceAlpha;
            drawState.SourceBlend = Blend.SourceAlpha;
        }

        public override string ToString()
        {
            return "Subsurface Material";
        }

        public override bool CanUseDiffuseSurfaceMap()
        {
            return false;
        }

        public override bool CanUseSpecularSurfaceMap()
        {
            return true;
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

            if (!(obj is SubsurfaceMaterial))
            {
                return false;
            }

            var mat = (SubsurfaceMaterial)obj;
            // Uses exact float comparison, unlike PbrMaterial's tolerance. Fresnel0 needs no
            // separate check because it is derived from indexOfRefraction.
            return mat.absorptionColor == absorptionColor && mat.scatteringCoefficient == scatteringCoefficient
                                                          && mat.reflectionColor == reflectionColor && mat.roughness == roughness
                                                          && mat.indexOfRefraction == indexOfRefraction
                                                          && mat.twoSidedRendering == twoSidedRendering
                                                          && mat.colorDensity == colorDensity;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
