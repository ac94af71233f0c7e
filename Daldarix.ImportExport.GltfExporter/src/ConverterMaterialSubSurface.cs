using System;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.ImportExport.GltfExporter
{
    // Since there is no notion of a subsurface material in glTF, visually gest approximated by a diffuse material
    public class ConverterMaterialSubSurface
    {
        /// <summary>
        /// Returns false for non-subsurface sources; otherwise it always adds a specular-glossiness
        /// extension, even with no specular texture.
        /// </summary>
        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool converted = false;

            SubsurfaceMaterialData source = material.mSource as SubsurfaceMaterialData;

            if (source != null)
            {
                material.mBaseColor = source.DiffuseColor.DefaultValue;
                material.mRoughnessFactor = MappingCurves.GenericRoughness(source.Roughness.DefaultValue * 2);
                Float4 specular = source.SpecularColor.DefaultValue;

                // diffuse color must be tinted by the scattering coeeficient in a 'linear way'
                // to imitate Luxology's realtime preview channel also reclaim the top 96% of the 'V' lightness channel in Hsv space to
                // bring the value much closer to Luxology's that has an emphasis on "Realism" (tm) over Disney's more gamma lifted visual
                // approach for character and environment artists to have more control, and something that was more spec friendly to be used
                // on other external 3D applications
                Float3 diffuseToneUpSat = material.mBaseColor.XYZ;
                Hsv hsv = Hsv.FromRGB(diffuseToneUpSat);
                float subSurfaceCoefficient = source.ScatteringCoefficient.DefaultValue;
                // The coefficient is capped at 100 and then scaled to 0..1; 50 gives V = 1 - 0.5 *
                // 0.96 = 0.52 and S = 0.5.
                if (subSurfaceCoefficient > 100.0f)
                {
                    subSurfaceCoefficient = 100.0f;
                }
                subSurfaceCoefficient *= 0.01f;
                // V and S are both replaced, so only the hue of the diffuse colour survives the
                // tint.
                hsv.V = 1.0f - (subSurfaceCoefficient * 0.96f);
                hsv.S = subSurfaceCoefficient;
                hsv.ToRGB(ref diffuseToneUpSat);

                material.mBaseColor = new Float4(diffuseToneUpSat.X, diffuseToneUpSat.Y, diffuseToneUpSat.Z, 1.0f);

                // No diffuse texture is passed, so the tinted colour is baked only alongside a
                // transparency map when one exists.
                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, null, source.TransparencyTextureData, material.mBaseColor.XYZ, 1.0f, scene, ref material.mBaseColor);

                if (source.TransparencyTextureData != null)
                {
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }

                material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, source.BumpTextureData, true, scene);

                // because the diffuse color is tinted by scattering to create the sense of internal subsurface presence
                // the specular needs to be substantially dampened as well
                Hsv specularMutedSat = Hsv.FromRGB(specular.XYZ);
                // Keeps hue and saturation but cuts brightness to 20%, so a white specular becomes
                // 0.2 grey.
                specularMutedSat.V = specularMutedSat.V * 0.2f;
                specularMutedSat.ToRGB(ref specular.X, ref specular.Y, ref specular.Z);

                GltfSpecularGlossinessMaterialExtension ex = new GltfSpecularGlossinessMaterialExtension();

                ex.mDiffuseFactor = material.mBaseColor;
                ex.mDiffuseFactorTextureID = material.mBaseColorTextureID;
                ex.mSpecularFactor = specular.XYZ;
                ex.mGlossinessFactor = 1.0f - material.mRoughnessFactor;
                ex.mSpecularGlossinessTextureID = ConvertSpecularGlossinessTexture.Convert(material, source.SpecularTextureData, null, ex.mSpecularFactor, ex.mGlossinessFactor, 1.0f, scene);
                material.mExtensions.Add(ex);

                converted = true;
            }

            return (converted);
        }
    }
}
