/*
 * Converts a UserMaterial of any supported kind into one chosen target kind, with one static
 * method per target. Each method creates a default target and then runs an if/else chain of `is`
 * tests on the input's runtime type. The first test that matches either copies or remaps the
 * fields that have a counterpart, or, when the input is already the target type, replaces the
 * result with the input's Clone(). Fields without a counterpart keep the target's defaults, and a
 * null or untested input returns those defaults unchanged. Look2Material branches convert between
 * specular exponent and roughness, between Fresnel parameters and index of refraction, and between
 * radians and degrees. No state is shared between calls.
 */
using System;

using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Graphics.Material
{
    /// <summary>
    /// Holds only static methods and no fields, so calls need no instance and may run in any order.
    /// Each call returns either a result built inside the call or one obtained from Clone().
    /// </summary>
    public class MaterialConverter
    {
        /// <summary>
        /// Reduces the input to a single color. Most branches take the source's main visible color
        /// (diffuse, glass, base or specular) and build a Color4F from it with 1.0f. Only the
        /// ColorMaterial and Look2Material branches set Intensity; the others leave the value of a
        /// new ColorMaterial. The MetalMaterial branch sets nothing.
        /// </summary>
        public static ColorMaterial ConvertToColorMaterial(UserMaterial mat)
        {
            ColorMaterial result = new ColorMaterial();


            // Because `is` also matches derived types, the first test that holds picks the branch.
            // Moving a test earlier or later changes which mapping a subclass receives.
            if (mat is ColorMaterial)
            {
                // An input that is already a ColorMaterial comes back as its Clone() rather than
                // being mapped field by field. The instance built above is discarded.
                result = mat.Clone() as ColorMaterial;
            }
            else if (mat is GenericMaterial)
            {
                GenericMaterial m = mat as GenericMaterial;
                result.Color = new Color4F(m.DiffuseColor, 1.0f);
            }
            else if (mat is GlassMaterial)
            {
                GlassMaterial m = mat as GlassMaterial;
                result.Color = new Color4F(m.GlassColor, 1.0f);
            }
            else if (mat is ThinFilmMaterial)
            {
                ThinFilmMaterial m = mat as ThinFilmMaterial;
                result.Color = new Color4F(m.GlassColor, 1.0f);
            }
            else if (mat is MatteMaterial)
            {
                MatteMaterial m = mat as MatteMaterial;
                result.Color = new Color4F(m.DiffuseColor, 1.0f);
            }
            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                // Metallic paint contributes BaseColor here and in the emissive, matte, paint and
                // plastic converters. It contributes MetalColor in the glass, thin-film and metal
                // converters.
                result.Color = new Color4F(m.BaseColor, 1.0f);
            }
            else if (mat is MetalMaterial)
            {
            }
            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.Color = new Color4F(m.DiffuseColor, 1.0f);
            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                result.Color = new Color4F(m.DiffuseColor, 1.0f);
            }
            else if (mat is AnisotropicMaterial)
            {
                AnisotropicMaterial m = mat as AnisotropicMaterial;
                // AnisotropicMaterial supplies SpecularColor instead of a diffuse color here. It
                // does the same in the emissive, matte, paint and plastic converters below.
                result.Color = new Color4F(m.SpecularColor, 1.0f);
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
                // Reads the emissive color through ToColor4F(1.0f) and also reads
                // EmissionIntensity. This mirrors the ColorMaterial branch of
                // ConvertToLook2Material, which writes Color.ToColor3F() and Intensity into these
                // same two fields.
                result.Color = m.EmissiveBaseColor.ToColor4F(1.0f);
                result.Intensity = m.EmissionIntensity;
            }


            return result;
        }

        /// <summary>
        /// Uses the same dispatch as ConvertToColorMaterial, plus a ColorMaterial branch that
        /// copies Color and Intensity directly. As there, only the ColorMaterial and Look2Material
        /// branches set Intensity, and the MetalMaterial branch sets nothing. ThinFilmMaterial has
        /// no test of its own here. It therefore goes to whichever earlier test it passes through
        /// inheritance, or else gets the default EmissiveMaterial.
        /// </summary>
        public static EmissiveMaterial ConvertToEmissiveMaterial(UserMaterial mat)
        {
            EmissiveMaterial result = new EmissiveMaterial();

            // EmissiveMaterial is tested before ColorMaterial, so an EmissiveMaterial input is
            // cloned even if it would also pass the ColorMaterial test.
            if (mat is EmissiveMaterial)
            {
                result = mat.Clone() as EmissiveMaterial;
            }

            else if (mat is ColorMaterial)
            {
                // Color is assigned as a Color4F directly. The three-component targets below
                // instead go through new Color3F(m.Color) or ToColor3F().
                result.Color = (mat as ColorMaterial).Color;
                result.Intensity = (mat as ColorMaterial).Intensity;
            }

            else if (mat is GenericMaterial)
            {
                GenericMaterial m = mat as GenericMaterial;
                result.Color = new Color4F(m.DiffuseColor, 1.0f);
            }
            else if (mat is GlassMaterial)
            {
                GlassMaterial m = mat as GlassMaterial;
                result.Color = new Color4F(m.GlassColor, 1.0f);
            }
            else if (mat is MatteMaterial)
            {
                MatteMaterial m = mat as MatteMaterial;
                result.Color = new Color4F(m.DiffuseColor, 1.0f);
            }
            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                result.Color = new Color4F(m.BaseColor, 1.0f);
            }
            else if (mat is MetalMaterial)
            {
            }
            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.Color = new Color4F(m.DiffuseColor, 1.0f);
            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                result.Color = new Color4F(m.DiffuseColor, 1.0f);
            }
            else if (mat is AnisotropicMaterial)
            {
                AnisotropicMaterial m = mat as AnisotropicMaterial;
                result.Color = new Color4F(m.SpecularColor, 1.0f);
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
                result.Color = m.EmissiveBaseColor.ToColor4F(1.0f);
                result.Intensity = m.EmissionIntensity;
            }


            return result;
        }

    

        /// <summary>
        /// Maps each source onto GenericMaterial's diffuse, specular, roughness and
        /// index-of-refraction fields. Glass and thin-film sources become a black-diffuse material
        /// whose SpecularColor is the glass color, with UseFresnelTransparency on. MetalMaterial
        /// also gets a black diffuse. Fields a branch does not assign keep GenericMaterial's
        /// defaults.
        /// </summary>
        public static GenericMaterial ConvertToGenericMaterial(UserMaterial mat)
        {
            GenericMaterial result = new GenericMaterial();


            if (mat is ColorMaterial)
            {
            ColorMaterial m = mat as ColorMaterial;
                // ToColor3F reduces the Color4F to a Color3F. Intensity has no counterpart in
                // GenericMaterial and is not read.
                result.DiffuseColor = m.Color.ToColor3F();
            }
            else if (mat is GenericMaterial)
            {
                result = mat.Clone() as GenericMaterial;
            }

            else if (mat is GlassMaterial)
            {
                GlassMaterial m = mat as GlassMaterial;
                // Diffuse is forced to black, so GlassColor reaches the result only through
                // SpecularColor.
                result.DiffuseColor = Color3F.Black;
                result.SpecularColor = m.GlassColor;
                result.IndexOfRefraction = m.IndexOfRefraction;
                result.Roughness = m.Roughness;
                result.UseFresnelTransparency = true;
                result.TwoSidedRendering = m.TwoSidedRendering;
            }
            else if (mat is ThinFilmMaterial)
            {
                // Identical to the GlassMaterial branch. It is reached only when a
                // ThinFilmMaterial fails the GlassMaterial test above.
                ThinFilmMaterial m = mat as ThinFilmMaterial;
                result.DiffuseColor = Color3F.Black;
                result.SpecularColor = m.GlassColor;
                result.IndexOfRefraction = m.IndexOfRefraction;
                result.Roughness = m.Roughness;
                result.UseFresnelTransparency = true;
                result.TwoSidedRendering = m.TwoSidedRendering;
            }
            else if (mat is MatteMaterial)
            {
                MatteMaterial m = mat as MatteMaterial;
                result.DiffuseColor = m.DiffuseColor;
                result.SpecularColor = Color3F.Black;
            }
            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                result.DiffuseColor = m.BaseColor;
                result.SpecularColor = m.MetalColor;
                result.Roughness = m.MetalRoughness;
            }
            else if (mat is MetalMaterial)
            {
                MetalMaterial m = mat as MetalMaterial;
                result.DiffuseColor = Color3F.Black;
                result.SpecularColor = m.SpecularColor;
                result.Roughness = m.Roughness;
                result.IndexOfRefraction = m.IndexOfRefraction;
            }
            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.DiffuseColor = m.DiffuseColor;
                // The scalar Specularity becomes a gray color; for example, 0.25 gives (0.25,
                // 0.25, 0.25). The glass, thin-film, metallic-paint and metal converters below
                // build the same gray from it.
                result.SpecularColor = new Color3F(m.Specularity, m.Specularity, m.Specularity);
            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                result.DiffuseColor = m.DiffuseColor;
                result.SpecularColor = m.SpecularColor;
                result.TwoSidedRendering = m.TwoSidedRendering;
            }
            else if (mat is AnisotropicMaterial)
            {
                AnisotropicMaterial m = mat as AnisotropicMaterial;
                // Only SpecularColor is set, so DiffuseColor and Roughness keep GenericMaterial's
                // defaults and the anisotropic roughness is not carried over.
                result.SpecularColor = m.SpecularColor;                
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
                result.DiffuseColor = m.DiffuseColor;
                result.SpecularColor = m.SpecularBaseColor;
                // This is the read side of the SetTransparencyColorDensity call in the
                // GlassMaterial branch of ConvertToLook2Material.
                result.ColorDensity = m.CalculateTransparencyColorDensity();
                result.DiffuseTransmission = Color3F.Black;
                result.EmissiveColor = m.EmissiveColor.ToColor4F(1.0f);
                result.Fresnel0 = m.Fresnel0;
                // InsideRoughness is a fixed 0.001f and does not depend on the source's
                // SpecularExponent.
                result.InsideRoughness = 0.001f;
                // Look2Material stores glossiness as a specular exponent, so it is turned into a
                // roughness here. ConvertToLook2Material goes the other way with
                // ConvertFromRoughnessToSpecularExponent.
                result.Roughness = UserMaterial.ConvertFromSpecularExponentToRoughness(m.SpecularExponent);
                // The transparency color is scaled by the Transparency amount. For example, (1,
                // 0.5, 0.5) at 0.8 gives (0.8, 0.4, 0.4).
                result.TransparencyColor = m.TransparencyColor.ToColor3F() * m.Transparency;
                // The two flags are opposites. The GlassMaterial branch of ConvertToLook2Material
                // writes TransparencySingleSided = !TwoSidedRendering, so a round trip keeps the
                // setting.
                result.TwoSidedRendering = !m.TransparencySingleSided;
                result.UseFresnelTransparency = true;
            }            

            return result;
        }

        /// <summary>
        /// Every result that is not a clone starts with black diffuse and specular colors,
        /// reflection, transparency and Fresnel turned off, and bump-distorted reflection on. Each
        /// branch then switches on only what its source supports. A ColorMaterial becomes a purely
        /// emissive Look2Material. A null input, or one that passes none of the tests below,
        /// returns these presets as they are.
        /// </summary>
        public static Look2Material ConvertToLook2Material(UserMaterial mat)
        {
            Look2Material result = new Look2Material();

            result.DiffuseColor = Color3F.Black;
            result.SpecularBaseColor = Color3F.Black;
            result.ReflectionDistortedByBump = true;
            result.ReflectionIsActive = false;
            result.TransparencyIsActive = false;
            result.FresnelIsActive = false;


            if (mat is ColorMaterial)
            {
                ColorMaterial m = mat as ColorMaterial;
                result.EmissiveBaseColor = m.Color.ToColor3F();
                result.EmissionIntensity = m.Intensity;
            }
            else if(mat is Look2Material)
            { 
                // The clone replaces the preset instance, so none of the defaults set above apply
                // to a Look2Material input.
                result = mat.Clone() as Look2Material;
            }
 

            else if (mat is GlassMaterial)
            {
                GlassMaterial m = mat as GlassMaterial;
                result.DiffuseColor = Color3F.Black;
                result.SpecularBaseColor = Color3F.White;
                result.FresnelIsActive = true;
                // FresnelParameters packs Fresnel0, its complement and the constant 5; for
                // example, Fresnel0 = 0.04 gives (0.04, 0.96, 5). The other converters read the x
                // component back through ConvertFresnel0ToIOR, so x must stay Fresnel0.
                result.FresnelParameters = new Float3(m.Fresnel0, 1.0f - m.Fresnel0, 5.0f);
                result.TransparencyIsActive = true;
                result.TransparencySingleSided = !m.TwoSidedRendering;
                // Density is set through a method rather than a field. ConvertToGenericMaterial,
                // ConvertToGlassMaterial and ConvertToThinFilmMaterial read it back with
                // CalculateTransparencyColorDensity.
                result.SetTransparencyColorDensity(m.ColorDensity);
                result.TransparencyColor = m.GlassColor.ToColor3();
                // The other converters multiply TransparencyColor by Transparency. With
                // Transparency at 1.0f, the glass color alone sets how much light passes.
                result.Transparency = 1.0f;
                result.SpecularExponent = UserMaterial.ConvertFromRoughnessToSpecularExponent(m.Roughness);

                // Reflection stays off with zero Reflectivity even though Fresnel is switched on
                // above.
                result.ReflectionIsActive = false;
                result.Reflectivity = 0.0f;                
            }

            else if (mat is MatteMaterial)
            {
                MatteMaterial m = mat as MatteMaterial;
                result.DiffuseColor = m.DiffuseColor;
            }
            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                result.DiffuseColor = m.DiffuseColor;
                result.SpecularBaseColor = m.SpecularColor;
                result.FresnelIsActive = true;
                result.FresnelParameters = new Float3(m.Fresnel0, 1.0f - m.Fresnel0, 5.0f);
                result.ReflectionIsActive = true;
                // Unlike the metal and paint branches, metallic paint turns off bump distortion of
                // the reflection and leaves the reflection uncolored.
                result.ReflectionDistortedByBump = false;
                result.ReflectionIsColored = false;
                // The metal layer's MetalRoughness, not any base-layer value, becomes the single
                // Look2 specular exponent.
                result.SpecularExponent = UserMaterial.ConvertFromRoughnessToSpecularExponent(m.MetalRoughness);
                result.Reflectivity = 1.0f;
            }
            else if (mat is MetalMaterial)
            {
                MetalMaterial m = mat as MetalMaterial;               
                result.SpecularBaseColor = m.SpecularColor;
                result.SpecularExponent = UserMaterial.ConvertFromRoughnessToSpecularExponent(m.Roughness);
                result.FresnelIsActive = true;
                // MetalMaterial, PaintMaterial, PlasticMaterial and AnisotropicMaterial supply
                // CookTorranceFresnel0, while glass and metallic paint supply Fresnel0. Either way
                // the value lands in the x component.
                result.FresnelParameters = new Float3(m.CookTorranceFresnel0, 1.0f - m.CookTorranceFresnel0, 5.0f);
                result.Reflectivity = 1.0f;
                result.ReflectionIsActive = true;
                result.ReflectionIsColored = true;
            }

            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.DiffuseColor = m.DiffuseColor;
                result.SpecularBaseColor = m.SpecularColor;
                result.SpecularExponent = UserMaterial.ConvertFromRoughnessToSpecularExponent(m.Roughness);
                result.FresnelIsActive = true;
                result.FresnelParameters = new Float3(m.CookTorranceFresnel0, 1.0f - m.CookTorranceFresnel0, 5.0f);
                result.ReflectionIsActive = true;
                result.ReflectionIsColored = true;
                result.Reflectivity = 1.0f;
            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                result.DiffuseColor = m.DiffuseColor;
                result.SpecularBaseColor = m.SpecularColor;
                result.SpecularExponent = UserMaterial.ConvertFromRoughnessToSpecularExponent(m.Roughness);
                result.FresnelIsActive = true;
                result.FresnelParameters = new Float3(m.CookTorranceFresnel0, 1.0f - m.CookTorranceFresnel0, 5.0f);
                // Transmission becomes the transparency color at full Transparency, single-sided.
                // ConvertToPlasticMaterial reverses this by multiplying TransparencyColor by
                // Transparency and by 1 or 0 depending on TransparencyIsActive.
                result.Transparency = 1.0f;
                result.TransparencyColor = m.Transmission.ToColor3();
                result.TransparencyIsActive = true;
                result.TransparencySingleSided = true;
            }
            else if (mat is AnisotropicMaterial)
            {
                AnisotropicMaterial m = mat as AnisotropicMaterial;
                result.DiffuseColor = m.DiffuseColor;
                result.SpecularBaseColor = m.SpecularColor;
                result.SpecularExponent = UserMaterial.ConvertFromRoughnessToSpecularExponent(m.CenterRoughness);
                result.AnisotropyIsActive = true;
                // Eccentricity is stored as Look2's Anisotropy. ConvertToAnisotropicMaterial later
                // splits the specular exponent by the square root of this value.
                result.Anisotropy = m.Eccentricity;
                // Converts radians to degrees; for example, a rotation of Pi/2 becomes 90.
                // ConvertToAnisotropicMaterial multiplies by Pi/180 to go back.
                result.AnisotropyRotationDegrees = m.AnisotropyRotation * 180.0f / MathConstants.Pi;
                result.FresnelIsActive = true;
                result.FresnelParameters = new Float3(m.CookTorranceFresnel0, 1.0f - m.CookTorranceFresnel0, 5.0f);
            }

            return result;
        }

        /// <summary>
        /// Reduces each source to a glass tint, plus a roughness where the source has one. Only the
        /// Look2Material branch fills IndexOfRefraction, IndexOfRefractionOut, ColorDensity and
        /// TwoSidedRendering. The other branches leave these at GlassMaterial's defaults, and the
        /// AnisotropicMaterial branch sets nothing.
        /// </summary>
        public static GlassMaterial ConvertToGlassMaterial(UserMaterial mat)
        {
            GlassMaterial result = new GlassMaterial();

            if (mat is ColorMaterial)
            {
                ColorMaterial m = mat as ColorMaterial;
                // Builds the tint from the Color4F. Intensity has no counterpart here and is not
                // read.
                result.GlassColor = new Color3F(m.Color);
            }
            else if (mat is GenericMaterial)
            {
                GenericMaterial m = mat as GenericMaterial;
                result.GlassColor = m.DiffuseColor;
                result.Roughness = m.Roughness;
            }
            else if (mat is GlassMaterial)
            {
                result = mat.Clone() as GlassMaterial;
            }
            else if (mat is MatteMaterial)
            {
                MatteMaterial m = mat as MatteMaterial;
                result.GlassColor = m.DiffuseColor;
            }
            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                result.GlassColor = m.MetalColor;
            }
            else if (mat is MetalMaterial)
            {
                MetalMaterial m = mat as MetalMaterial;
                result.GlassColor = m.SpecularColor;
            }
            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.GlassColor = new Color3F(m.Specularity, m.Specularity, m.Specularity);
            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                // Plastic's Transmission, not its diffuse color, becomes the tint, matching the
                // reverse mapping in ConvertToPlasticMaterial.
                result.GlassColor = m.Transmission;
            }
            else if (mat is AnisotropicMaterial)
            {
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
                result.ColorDensity = m.CalculateTransparencyColorDensity();
                // The tint carries the transparency amount. For example, TransparencyColor (1, 1,
                // 0.5) with Transparency 0.5 gives (0.5, 0.5, 0.25), so a less transparent Look2
                // source yields darker glass.
                result.GlassColor = m.TransparencyColor.ToColor3F() * m.Transparency;
                result.IndexOfRefraction = m.IndexOfRefraction;
                // Look2Material supplies one IndexOfRefraction, which becomes the inside index;
                // the outside index is fixed at 1.0f.
                result.IndexOfRefractionOut = 1.0f;
                result.Roughness = UserMaterial.ConvertFromSpecularExponentToRoughness(m.SpecularExponent);
                result.TwoSidedRendering = !m.TransparencySingleSided;
            }

            return result;
        }

        /// <summary>
        /// Returns a default BackscatterMaterial without reading mat, so every input, including
        /// null, gives the same result.
        /// </summary>
        public static BackscatterMaterial ConvertToBackscatterMaterial(UserMaterial mat)
        {
            return new BackscatterMaterial();
        }

        /// <summary>
        /// Returns a default SubsurfaceMaterial. mat is not read.
        /// </summary>
        public static SubsurfaceMaterial ConvertToSubsurfaceMaterial(UserMaterial mat)
        {
            return new SubsurfaceMaterial();
        }

        /// <summary>
        /// Returns a default PbrMaterial. mat is not read.
        /// </summary>
        public static PbrMaterial ConvertToPbrMaterial(UserMaterial mat)
        {
            return new PbrMaterial();
        }

        /// <summary>
        /// Returns a default GenericMdlMaterial. mat is not read.
        /// </summary>
        public static GenericMdlMaterial ConvertToGenericMdlMaterial(UserMaterial mat)
        {
            return new GenericMdlMaterial();
        }

        /// <summary>
        /// Follows ConvertToGlassMaterial for the same source types, with two differences. A
        /// GlassMaterial is mapped field by field, including Fresnel0 and IndexOfRefractionOut, and
        /// a ThinFilmMaterial input is cloned.
        /// </summary>
        public static ThinFilmMaterial ConvertToThinFilmMaterial(UserMaterial mat)
        {
            ThinFilmMaterial result = new ThinFilmMaterial();

            if (mat is ColorMaterial)
            {
                ColorMaterial m = mat as ColorMaterial;              
                result.GlassColor = new Color3F(m.Color);
            }
            else if (mat is GenericMaterial)
            {
                GenericMaterial m = mat as GenericMaterial;
                result.GlassColor = m.DiffuseColor;
                result.Roughness = m.Roughness;
            }
            
            else if (mat is GlassMaterial)
            {
                // GlassMaterial is tested first, so a ThinFilmMaterial that also passes this test
                // is copied field by field rather than cloned.
                GlassMaterial m = mat as GlassMaterial;

                result.ColorDensity = m.ColorDensity;
                result.Fresnel0 = m.Fresnel0;
                result.GlassColor =  m.GlassColor;
                result.IndexOfRefraction = m.IndexOfRefraction;
                result.IndexOfRefractionOut = m.IndexOfRefractionOut;
                result.Roughness = m.Roughness;                
                result.TwoSidedRendering = m.TwoSidedRendering;
            }
            else if (mat is ThinFilmMaterial)
            {
                result = mat.Clone() as ThinFilmMaterial;                
            }
            else if (mat is MatteMaterial)
            {
                MatteMaterial m = mat as MatteMaterial;
                result.GlassColor = m.DiffuseColor;
            }
            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                result.GlassColor = m.MetalColor;

            }
            else if (mat is MetalMaterial)
            {
                MetalMaterial m = mat as MetalMaterial;
                result.GlassColor = m.SpecularColor;

            }
            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.GlassColor = new Color3F(m.Specularity, m.Specularity, m.Specularity);

            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                result.GlassColor = m.Transmission;

            }
            else if (mat is AnisotropicMaterial)
            {               
                
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
                // Uses the same Look2 mapping as ConvertToGlassMaterial: density is recomputed,
                // the tint is scaled by Transparency, the outside index is 1.0f, and sidedness is
                // the inverse of TransparencySingleSided.
                result.ColorDensity = m.CalculateTransparencyColorDensity();
                result.GlassColor = m.TransparencyColor.ToColor3F() * m.Transparency;
                result.IndexOfRefraction = m.IndexOfRefraction;
                result.IndexOfRefractionOut = 1.0f;
                result.Roughness = UserMaterial.ConvertFromSpecularExponentToRoughness(m.SpecularExponent);
                result.TwoSidedRendering = !m.TransparencySingleSided;
            
            }
           
            return result;
        }

        /// <summary>
        /// Keeps one diffuse color from each source, taking the glass, base or specular color when
        /// the source has no diffuse color. A MatteMaterial input is cloned. Every other branch
        /// sets only DiffuseColor, so the remaining fields stay at their defaults.
        /// </summary>
        public static MatteMaterial ConvertToMatteMaterial(UserMaterial mat)
        {
            MatteMaterial result = new MatteMaterial();

            if (mat is ColorMaterial)
            {
                ColorMaterial m = mat as ColorMaterial;
                result.DiffuseColor = new Color3F(m.Color);
            }
            else if (mat is GenericMaterial)
            {
                GenericMaterial m = mat as GenericMaterial;
                result.DiffuseColor = m.DiffuseColor;
            }

            else if (mat is GlassMaterial)
            {
                GlassMaterial m = mat as GlassMaterial;
                result.DiffuseColor = m.GlassColor;
            }

            else if (mat is MatteMaterial)
            {
                result = mat.Clone() as MatteMaterial;
            }

            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                result.DiffuseColor = m.BaseColor;
            }
            else if (mat is MetalMaterial)
            {
                MetalMaterial m = mat as MetalMaterial;
                result.DiffuseColor = m.SpecularColor;
            }
            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.DiffuseColor = m.DiffuseColor;
            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                result.DiffuseColor = m.DiffuseColor;
            }
            else if (mat is AnisotropicMaterial)
            {
                AnisotropicMaterial m = mat as AnisotropicMaterial;
                result.DiffuseColor = m.SpecularColor;
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
                result.DiffuseColor = m.DiffuseColor;
            }


            return result;
        }

        /// <summary>
        /// Splits each source into a BaseColor and a MetalColor. A one-color source fills one or
        /// both of these. Only the Look2Material branch sets coverage, roughness, clearcoat and
        /// index of refraction.
        /// </summary>
        public static MetallicPaintMaterial ConvertToMetallicPaint(UserMaterial mat)
        {
            MetallicPaintMaterial result = new MetallicPaintMaterial();

            if (mat is ColorMaterial)
            {
                ColorMaterial m = mat as ColorMaterial;
                result.BaseColor = new Color3F(m.Color);
            }
            else if (mat is GenericMaterial)
            {
                GenericMaterial m = mat as GenericMaterial;
                result.BaseColor = m.DiffuseColor;
                result.MetalColor = m.SpecularColor;
            }

            else if (mat is GlassMaterial)
            {
                GlassMaterial m = mat as GlassMaterial;
                result.MetalColor = m.GlassColor;
            }

            else if (mat is MatteMaterial)
            {
                MatteMaterial m = mat as MatteMaterial;
                result.BaseColor = m.DiffuseColor;
                // A matte source has a single color, so it fills both layers.
                result.MetalColor = m.DiffuseColor;
            }
            else if (mat is MetallicPaintMaterial)
            {
                result = mat.Clone() as MetallicPaintMaterial;
            }
            else if (mat is MetalMaterial)
            {
                MetalMaterial m = mat as MetalMaterial;
                result.MetalColor = m.SpecularColor;
            }
            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.BaseColor = m.DiffuseColor;
                result.MetalColor = new Color3F(m.Specularity, m.Specularity, m.Specularity);
            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                result.BaseColor = m.DiffuseColor;
                result.MetalColor = m.SpecularColor;
            }
            else if (mat is AnisotropicMaterial)
            {
                AnisotropicMaterial m = mat as AnisotropicMaterial;
                result.MetalColor = m.SpecularColor;
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
                // Both Look2 colors are doubled alongside a MetalCoverage of 0.5. For example, a
                // diffuse of 0.3 becomes a BaseColor of 0.6, and channels above 0.5 come out above
                // 1.0.
                result.BaseColor = m.DiffuseColor * 2.0f;
                result.MetalColor = m.SpecularBaseColor * 2.0f;
                result.MetalCoverage = 0.5f;
                // The single Look2 specular exponent becomes the metal layer's roughness. The
                // clearcoat is fixed at 0.001f with its highlight shown.
                result.MetalRoughness = UserMaterial.ConvertFromSpecularExponentToRoughness(m.SpecularExponent);
                result.ShowClearcoatHighlight = true;
                result.ClearcoatRoughness = 0.001f;
                // FresnelParameters.x holds Fresnel0 as packed by ConvertToLook2Material, so it is
                // converted to an index of refraction. The metal, paint and anisotropic converters
                // read it the same way.
                result.IndexOfRefraction = UserMaterial.ConvertFresnel0ToIOR(m.FresnelParameters.x);                
            }


            return result;
        }

        /// <summary>
        /// Reduces each source to a specular color and, where one is available, a roughness. The
        /// ColorMaterial and MatteMaterial branches set nothing, so those inputs get a default
        /// MetalMaterial.
        /// </summary>
        public static MetalMaterial ConvertToMetalMaterial(UserMaterial mat)
        {
            MetalMaterial result = new MetalMaterial();

            if (mat is ColorMaterial)
            {
            }
            else if (mat is GenericMaterial)
            {
                GenericMaterial m = mat as GenericMaterial;
                // A GenericMaterial's DiffuseColor, not its SpecularColor, becomes the metal
                // color.
                result.SpecularColor = m.DiffuseColor;
                result.Roughness = m.Roughness;
            }

            else if (mat is GlassMaterial)
            {
                GlassMaterial m = mat as GlassMaterial;
                result.SpecularColor = m.GlassColor;
            }

            else if (mat is MatteMaterial)
            {
            }
            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                result.SpecularColor = m.MetalColor;
            }
            else if (mat is MetalMaterial)
            {
                result = mat.Clone() as MetalMaterial;
            }
            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.SpecularColor = new Color3F(m.Specularity, m.Specularity, m.Specularity);
            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                result.SpecularColor = m.SpecularColor;
            }
            else if (mat is AnisotropicMaterial)
            {
                AnisotropicMaterial m = mat as AnisotropicMaterial;
                result.SpecularColor = m.SpecularColor;
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
              
                result.SpecularColor = m.SpecularBaseColor;
                result.Roughness = UserMaterial.ConvertFromSpecularExponentToRoughness(m.SpecularExponent);
                result.IndexOfRefraction = UserMaterial.ConvertFresnel0ToIOR(m.FresnelParameters.x);
            }


            return result;
        }

        /// <summary>
        /// Keeps each source's diffuse color, using BaseColor for metallic paint and SpecularColor
        /// for anisotropic sources. The glass and metal branches set nothing.
        /// </summary>
        public static PaintMaterial ConvertToPaintMaterial(UserMaterial mat)
        {
            PaintMaterial result = new PaintMaterial();

            if (mat is ColorMaterial)
            {
                ColorMaterial m = mat as ColorMaterial;
                result.DiffuseColor = new Color3F(m.Color);
            }
            else if (mat is GenericMaterial)
            {
                GenericMaterial m = mat as GenericMaterial;
                result.DiffuseColor = m.DiffuseColor;
            }

            else if (mat is GlassMaterial)
            {
            }

            else if (mat is MatteMaterial)
            {
                MatteMaterial m = mat as MatteMaterial;
                result.DiffuseColor = m.DiffuseColor;
            }
            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                result.DiffuseColor = m.BaseColor;
            }
            else if (mat is MetalMaterial)
            {
            }
            else if (mat is PaintMaterial)
            {
                result = mat.Clone() as PaintMaterial;
            }
            else if (mat is PlasticMaterial)
            {
                PlasticMaterial m = mat as PlasticMaterial;
                result.DiffuseColor = m.DiffuseColor;
            }
            else if (mat is AnisotropicMaterial)
            {
                AnisotropicMaterial m = mat as AnisotropicMaterial;
                result.DiffuseColor = m.SpecularColor;
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
              
                // Only this branch sets ClearcoatRoughness, fixed at 0.001f as in
                // ConvertToMetallicPaint, and IndexOfRefraction, taken from FresnelParameters.x.
                result.ClearcoatRoughness = 0.001f;
                result.IndexOfRefraction = UserMaterial.ConvertFresnel0ToIOR(m.FresnelParameters.x);
                result.DiffuseColor = m.DiffuseColor;
            }


            return result;
        }
      


        /// <summary>
        /// Only a Look2Material input is mapped and an AnisotropicMaterial input is cloned. The
        /// other tested types have empty branches and yield a default AnisotropicMaterial.
        /// </summary>
        public static AnisotropicMaterial ConvertToAnisotropicMaterial(UserMaterial mat)
        {
            AnisotropicMaterial result = new AnisotropicMaterial();

            if (mat is ColorMaterial)
            {
            }
            else if (mat is GenericMaterial)
            {
            }

            else if (mat is GlassMaterial)
            {
            }

            else if (mat is MatteMaterial)
            {
            }
            else if (mat is MetallicPaintMaterial)
            {
            }
            else if (mat is MetalMaterial)
            {
              
            
            }
            else if (mat is PaintMaterial)
            {
            }
            else if (mat is PlasticMaterial)
            {
            }
            else if (mat is AnisotropicMaterial)
            {
                result = mat.Clone() as AnisotropicMaterial;                
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
                // Converts degrees back to radians; for example, 90 becomes Pi/2. This reverses
                // the conversion in ConvertToLook2Material.
                result.AnisotropyRotation = m.AnisotropyRotationDegrees * MathConstants.Pi / 180.0f;
                

                // The exponent is split by the square root of Anisotropy before each part becomes
                // a roughness. Exponent 100 with Anisotropy 4 gives 200 for X and 50 for Y, whose
                // product is still 100 squared. Anisotropy 1 gives equal roughnesses. For a
                // positive exponent, Anisotropy 0 makes the X exponent 0 and the Y exponent
                // infinite in float arithmetic.
                result.RoughnessX = UserMaterial.ConvertFromSpecularExponentToRoughness(m.SpecularExponent * (float)Math.Sqrt(m.Anisotropy));
                result.RoughnessY = UserMaterial.ConvertFromSpecularExponentToRoughness(m.SpecularExponent / (float)Math.Sqrt(m.Anisotropy));

                result.DiffuseColor = m.DiffuseColor;


                // Reads Fresnel0 from FresnelParameters.x, as ConvertToLook2Material packs it, and
                // converts it to an index of refraction.
                result.IndexOfRefraction = UserMaterial.ConvertFresnel0ToIOR(m.FresnelParameters.x);
                result.SpecularColor = m.SpecularBaseColor;
            }


            return result;
        }

        /// <summary>
        /// Maps sources onto PlasticMaterial's diffuse, specular, roughness, index of refraction
        /// and Transmission fields. GenericMaterial and GlassMaterial carry the most fields, and
        /// the MetalMaterial branch sets nothing.
        /// </summary>
        public static PlasticMaterial ConvertToPlasticMaterial(UserMaterial mat)
        {
            PlasticMaterial result = new PlasticMaterial();

            if (mat is ColorMaterial)
            {
                ColorMaterial m = mat as ColorMaterial;
                result.DiffuseColor = new Color3F(m.Color);
            }
            else if (mat is GenericMaterial)
            {
                GenericMaterial m = mat as GenericMaterial;
                result.DiffuseColor = m.DiffuseColor;
                result.SpecularColor = m.SpecularColor;
                result.Roughness = m.Roughness;
                result.IndexOfRefraction = m.IndexOfRefraction;
                // Generic's TransparencyColor becomes Transmission directly, with no scaling.
                result.Transmission = m.TransparencyColor;
            }

            else if (mat is GlassMaterial)
            {
                GlassMaterial m = mat as GlassMaterial;
                // Glass becomes a black-diffuse plastic whose GlassColor passes through as
                // Transmission.
                result.DiffuseColor = Color3F.Black;
                result.Transmission = m.GlassColor;
                result.IndexOfRefraction = m.IndexOfRefraction;
                result.Roughness = m.Roughness;
            }

            else if (mat is MatteMaterial)
            {
                MatteMaterial m = mat as MatteMaterial;
                result.DiffuseColor = m.DiffuseColor;
            }
            else if (mat is MetallicPaintMaterial)
            {
                MetallicPaintMaterial m = mat as MetallicPaintMaterial;
                result.DiffuseColor = m.BaseColor;
            }
            else if (mat is MetalMaterial)
            {
            }
            else if (mat is PaintMaterial)
            {
                PaintMaterial m = mat as PaintMaterial;
                result.DiffuseColor = m.DiffuseColor;
            }
            else if (mat is PlasticMaterial)
            {
                result = (mat as PlasticMaterial).Clone() as PlasticMaterial;
            }
            else if (mat is AnisotropicMaterial)
            {
                AnisotropicMaterial m = mat as AnisotropicMaterial;
                result.DiffuseColor = m.SpecularColor;
            }
            else if (mat is Look2Material)
            {
                Look2Material m = (Look2Material)mat;
               
                result.DiffuseColor = m.DiffuseColor;
                // Plastic takes Look2's Fresnel0 property directly. The metallic-paint, metal,
                // paint and anisotropic converters instead derive an index of refraction from
                // FresnelParameters.x.
                result.Fresnel0 = m.Fresnel0;
                result.Roughness = UserMaterial.ConvertFromSpecularExponentToRoughness(m.SpecularExponent);
                result.SpecularColor = m.SpecularBaseColor;
                // Transmission is the transparency color scaled by Transparency and zeroed when
                // TransparencyIsActive is false. For example, (1, 1, 1) at 0.5 gives (0.5, 0.5,
                // 0.5) when transparency is active and black when it is not.
                result.Transmission = m.TransparencyColor.ToColor3F() * m.Transparency * (m.TransparencyIsActive ? 1.0f : 0.0f);
            }


            return result;
        }
    }
}
