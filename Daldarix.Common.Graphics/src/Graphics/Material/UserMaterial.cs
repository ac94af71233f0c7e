/*
 * Abstract base for all material types, with defaults that derived materials override. The
 * defaults are: no description, opaque, no draw-state change, white colored transparency, zero
 * image-based specular roughness and no map support. The XmlInclude list lets XmlSerializer write
 * and read a UserMaterial-typed value that holds any listed subclass. Static helpers convert
 * between roughness and a specular exponent, and between reflectance at normal incidence and index
 * of refraction.
 */
using System;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Color3F = Daldarix.Common.Base.Types.Color3F;
using Color4F = Daldarix.Common.Base.Types.Color4F;

namespace Daldarix.Common.Graphics.Material
{
    [Serializable]
    [XmlInclude(typeof(ColorMaterial))]
    [XmlInclude(typeof(EmissiveMaterial))]
    [XmlInclude(typeof(GenericMaterial))]
    [XmlInclude(typeof(Look2Material))]
    [XmlInclude(typeof(GlassMaterial))]
    [XmlInclude(typeof(ThinFilmMaterial))]
    [XmlInclude(typeof(GroundMaterial))]
    [XmlInclude(typeof(MatteMaterial))]
    [XmlInclude(typeof(MetallicPaintMaterial))]
    [XmlInclude(typeof(MetalMaterial))]
    [XmlInclude(typeof(PaintMaterial))]
    [XmlInclude(typeof(PlasticMaterial))]
    [XmlInclude(typeof(ToonMaterial))]
    [XmlInclude(typeof(SpecialOutputMaterial))]
    [XmlInclude(typeof(UserMaterial))]
    [XmlInclude(typeof(AnisotropicMaterial))]
    [XmlInclude(typeof(MultiLayerUserMaterial))]
    [XmlInclude(typeof(XrayMaterial))]
    [XmlInclude(typeof(BackscatterMaterial))]
    [XmlInclude(typeof(SubsurfaceMaterial))]
    [XmlInclude(typeof(GenericMdlMaterial))]
    [XmlInclude(typeof(GenericAxfMaterial))]
    [XmlInclude(typeof(PbrMaterial))]
    [XmlInclude(typeof(DsPbrMaterial))]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Reflection.Obfuscation(Exclude = true)]
    public abstract class UserMaterial : ICloneable
    {
        public virtual MaterialDescription GenerateMaterialHash()
        {
            // A null result means the base supplies no description; derived materials that render
            // build their own.
            return null;
        }

        public virtual bool IsTransparent()
        {
            return false;
        }

        public virtual void ModifyDrawState(DrawState drawState)
        {
        }

        public abstract Color4F GetPrimaryColoring();

        public virtual Color3F GetColoredTransparency()
        {
            // White is returned for materials that have no colored transparency of their own.
            return Color3F.White;
        }

        public virtual float GetIBLSpecularRoughness()
        {
            return (0.0f);
        }

        public virtual bool CanUseDiffuseSurfaceMap()
        {
            return (false);
        }

        public virtual bool CanUseSpecularSurfaceMap()
        {
            return (false);
        }
        public virtual bool CanUseMetallicMap()
        {
            return (false);
        }
        public virtual bool CanUseRoughnessMap()
        {
            return (false);
        }

        public virtual bool CanUseBumpMap()
        {
            return (false);
        }

        public virtual bool CanUseTransparencyMap()
        {
            return (false);
        }
        public virtual bool CanUseAnisotropicMap()
        {
            return (false);
        }

        public virtual bool CanUseClearCoatMap()
        {
            return (false);
        }

        public virtual object Clone()
        {
            // Shallow copy: value fields are duplicated, while reference-typed fields are shared
            // between the copy and the original.
            return (MemberwiseClone());
        }

        public virtual bool TwoSidedRendering { get; set; }

        /// <summary>
        /// e = (r² + 0.1)/(r² + 0.0001). Roughness 0 gives 1000, roughness 1 gives about 1.1, and
        /// 0.05 gives about 39.4.
        /// </summary>
        public static float ConvertFromRoughnessToSpecularExponent(float r)
        {
            r *= r;
            return ((r + 0.1f)/(r + 0.0001f));
        }

        /// <summary>
        /// Inverts the formula above by solving r² = (0.1 − 0.0001e)/(e − 1). An exponent of 1 or
        /// less returns 1, which also avoids dividing by zero. An exponent of 1000 or more returns
        /// 0, since the numerator would be zero or negative. Example: e = 39.42 gives r² ≈ 0.0025
        /// and r = 0.05. Exponents just above 1 give results above 1; for instance, 1.05 gives
        /// about 1.41.
        /// </summary>
        public static float ConvertFromSpecularExponentToRoughness(float e)
        {
            if (e <= 1.0f)
                return 1.0f;
            if (e >= 1000.0f)
                return 0.0f;
            var r2 = (0.1f - 0.0001f*e)/(e - 1);
            r2 = (float) Math.Sqrt(r2);
            // Results below 0.0001 are snapped to exactly 0.
            if (r2 < 0.0001f)
                return 0.0f;
            return r2;
        }

        public abstract string MaterialType { get; }

        /// <summary>
        /// Clamps F0 to [0, 0.995] before computing n = (1 + √F0)/(1 − √F0), so F0 = 1 cannot
        /// divide by zero. F0 = 0 gives n = 1.
        /// </summary>
        public static float ConvertFresnel0ToIOR(float fresnel0)
        {
            if (fresnel0 >= 0.995f)
                fresnel0 = 0.995f;
            if (fresnel0 < 0.0f)
                fresnel0 = 0.0f;

            var sqrt = (float) Math.Sqrt(fresnel0);
            return ((1 + sqrt)/(1 - sqrt));
        }

        /// <summary>
        /// F0 = ((n − 1)/(n + 1))²; n = 1 gives 0 and n = 1.5 gives 0.04.
        /// </summary>
        public static float ConvertIORToFresnel0(float ior)
        {
            return (float) Math.Pow((ior - 1)/(ior + 1), 2);
        }

    }

}
