/*
 * Holds the settings of a transparent, film-coated glass material and turns them into render
 * requests. Most properties read and write private fields directly. Fresnel0 derives
 * normal-incidence reflectance from the inner IOR, and its setter inverts that formula;
 * ReflectivityMin and CookTorranceFresnel0 both go through it. GenerateMaterialHash maps roughness
 * and glass color to feature flags for a Cook-Torrance description, and ModifyDrawState sets alpha
 * blending. Equals compares the fields declared here with exact float equality.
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
    /// <summary>
    /// Glass coated with a thin interference film. Film thickness, film IOR and thickness noise
    /// control the iridescence, and inner and outer IORs bound the glass.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ThinFilmMaterial : UserMaterial
    {
        /// <summary>
        /// The glass color feeds Transmission, GetColoredTransparency, GetPrimaryColoring and both
        /// transparency flags in GenerateMaterialHash.
        /// </summary>
        private Color3F glassColor = Color3F.White;
        /// <summary>
        /// The inner IOR is written both by IndexOfRefraction and by the Fresnel0 setter, so either
        /// route changes the other's reading.
        /// </summary>
        private float indexOfRefraction = 1.5f;
        private float indexOfRefractionOut = 1f;
        /// <summary>
        /// The default of 0 leaves EnableSpecular off, because 0 is not above the 0.0001 threshold
        /// in GenerateMaterialHash.
        /// </summary>
        private float roughness;
        /// <summary>
        /// The default thickness is 400 * 3.75 = 1500. The unit is whatever the renderer expects.
        /// </summary>
        private float filmthickness = 400 * 3.75f;
        /// <summary>
        /// Together with the next two fields, this is only stored and compared in Equals within
        /// this class.
        /// </summary>
        private float filmthicknessminmultiplier = 0.1f;
        private float filmThicknessNoiseScale = 0.1f;
        private float filmIOR = 3f;
        /// <summary>
        /// Defaults to true, so a new instance reports two-sided rendering until it is set
        /// otherwise.
        /// </summary>
        private bool twoSidedRendering = true;
        private float colorDensity = 0.01f;

        public override string MaterialType
        {
            get
            {
                return "Thin Film";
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
                roughness = Math.Max(value, 0);
            }
        }

        public float SpecularExponent
        {
            get
            {
                // Derived from the clamped roughness, so a negative input gives the same exponent
                // as 0.
                return ConvertFromRoughnessToSpecularExponent(Roughness);
            }
        }

        [Category("Behavior")]
        public Color3F GlassColor
        {
            get
            {
                return glassColor;
            }

            set
            {
                glassColor = value;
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

        [Category("Behavior")]
        public float IndexOfRefractionOut
        {
            get
            {
                return indexOfRefractionOut;
            }

            set
            {
                indexOfRefractionOut = value;
            }
        }

        /// <summary>
        /// Alternative way to edit IndexOfRefraction through normal-incidence reflectance. Only the
        /// inner IOR is affected, and the value is not serialized.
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
                // Values outside [0, 0.995] are clamped by the Fresnel0 setter, so reading this
                // property back can return a different value from the one that was set.
                Fresnel0 = value;
            }
        }

        [Category("Behavior")]
        public float FilmThickness
        {
            get
            {
                return filmthickness;
            }

            set
            {
                filmthickness = value;
            }
        }

        [Category("Behavior")]
        public float FilmIndexOfRefraction
        {
            get
            {
                return filmIOR;
            }

            set
            {
                filmIOR = value;
            }
        }

        public float FilmThicknessMinMultiplier
        {
            get
            {
                return filmthicknessminmultiplier;
            }

            set
            {
                filmthicknessminmultiplier = value;
            }
        }

        public float FilmThicknessNoiseScale
        {
            get
            {
                return filmThicknessNoiseScale;
            }

            set
            {
                filmThicknessNoiseScale = value;
            }
        }

        /// <summary>
        /// A read-only alias of the glass color; GlassColor and Transmission always return the same
        /// value.
        /// </summary>
        public Color3F Transmission
        {
            get
            {
                return glassColor;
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

        /// <summary>
        /// Hidden from property grids and from XML output; ReflectivityMin is the visible, editable
        /// alias.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public float Fresnel0
        {
            get
            {
                // Uses only the inner IOR; indexOfRefractionOut is ignored here. For example, the
                // default n = 1.5 gives 0.04.
                var t = (indexOfRefraction - 1) / (indexOfRefraction + 1);
                // An IOR below 1 gives a negative t, but squaring hides the sign. For example, IOR
                // 0.5 gives (-0.5 / 1.5)^2 ≈ 0.111, which the setter maps back to IOR 2, so the
                // round trip does not hold there.
                return t * t;
            }

            set
            {
                // A local copy is used so that the clamping below does not depend on the incoming
                // value.
                var rv = value;

                // Clamped to [0, 0.995] so the denominator 1 - sqrt(rv) stays positive. The
                // largest reachable IOR is therefore about 798.
                if (rv >= 0.995f)
                {
                    rv = 0.995f;
                }

                if (rv < 0.0f)
                {
                    rv = 0.0f;
                }

                var a = (float)Math.Sqrt(rv);
                // Worked example: rv = 0.04 gives a = 0.2 and IOR 1.2 / 0.8 = 1.5. rv = 0 gives
                // IOR 1, so every value set through here yields an IOR of at least 1.
                indexOfRefraction = (1.0f + a) / (1.0f - a);
            }
        }

        public float CookTorranceFresnel0
        {
            get
            {
                // Returns the same value as Fresnel0, which fits the CookTorrance lighting model
                // chosen in GenerateMaterialHash.
                return Fresnel0;
            }
        }

        /// <summary>
        /// Reflection and specular are always white; the glass color affects only transmission.
        /// </summary>
        public Color3F ReflectionColor
        {
            get
            {
                return Color3F.White;
            }
        }

        public Color3F SpecularColor
        {
            get
            {
                return Color3F.White;
            }
        }

        public float ClearcoatRoughness
        {
            get
            {
                // ClearcoatRoughness and GetIBLSpecularRoughness both read the same roughness
                // field, so one setting drives all three uses.
                return roughness;
            }
        }

        /// <summary>
        /// With a black glass color, both transparency paths are disabled even though IsTransparent
        /// still returns true. Specular requires roughness above 0.0001.
        /// </summary>
        public override MaterialDescription GenerateMaterialHash()
        {
            // Intensity is evaluated twice with the same threshold, so the two transparency flags
            // always agree. No diffuse flag is set, which matches CanUseDiffuseSurfaceMap
            // returning false.
            return new MaterialDescription
                       {
                           EnableSpecular = roughness > 0.0001f,
                           EnableFresnelTransparency = glassColor.Intensity() > 0.000001f,
                           EnableConstantBlendTransparency = glassColor.Intensity() > 0.000001f,
                           EnableIBLSpecular = true,
                           LightingModel = MaterialDescription.LightingModelEnum.CookTorrance
                       };
        }

        public override bool IsTransparent()
        {
            // Returns true unconditionally, whatever the glass color or its intensity.
            return true;
        }

        public override float GetIBLSpecularRoughness()
        {
            return roughness;
        }

        public override Color3F GetColoredTransparency()
        {
            // The transparency color passes through InvGamma, while GetPrimaryColoring uses the
            // stored color as it is.
            return glassColor.InvGamma();
        }

        public override Color4F GetPrimaryColoring()
        {
            return glassColor.ToColor4F();
        }

        /// <summary>
        /// Alpha blending as in the subsurface material: src * srcAlpha + dst * (1 - srcAlpha).
        /// </summary>
        public override void ModifyDrawState(DrawState drawState)
        {
            drawState.DestinationBlend = Blend.InvSourceAlpha;
            drawState.SourceBlend = Blend.SourceAlpha;
        }

        public override string ToString()
        {
            return "Thin Film Material";
        }

        /// <summary>
        /// Diffuse maps are rejected; the material description enables no diffuse term.
        /// </summary>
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

            // Instances of subclasses also pass this check and are compared field by field.
            if (!(obj is ThinFilmMaterial))
            {
                return false;
            }

            // Film thickness and film IOR are compared along with the other behavior fields.
            var mat = (ThinFilmMaterial)obj;
            // Floats are compared with ==, with no tolerance, so 1.5 and 1.5000001 count as
            // different.
            return mat.glassColor == glassColor && mat.roughness == roughness && mat.indexOfRefraction == indexOfRefraction
                                                && mat.indexOfRefractionOut == indexOfRefractionOut && mat.twoSidedRendering == twoSidedRendering
                                                && mat.colorDensity == colorDensity && mat.filmThicknessNoiseScale == filmThicknessNoiseScale
                                                && mat.filmthicknessminmultiplier == filmthicknessminmultiplier
                                                && mat.filmthickness == filmthickness && mat.filmIOR == filmIOR;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
