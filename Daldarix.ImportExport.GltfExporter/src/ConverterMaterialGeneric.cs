/*
 * Converts a generic source material into glTF metallic-roughness form. Roughness goes through a
 * mapping curve, and emission is clamped to 0..1. Without a specular texture, the specular colour
 * is scaled by a Schlick reflectance from the IOR and folded into a metallic factor. With a
 * specular texture, a specular-glossiness extension is added instead. A nonzero transparent colour
 * drives a blend of diffuse, translucence and transparency colours that also sets alpha.
 */
using System;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
	public class ConverterMaterialGeneric
	{
		static public bool Convert(GltfScene scene, GltfMaterial material)
		{
			var success = false;
			Exchange.Scene.Types.Materials.GenericMaterialData src = (material.mSource as Exchange.Scene.Types.Materials.GenericMaterialData);
			if (src != null)
			{
				// The source roughness is doubled before mapping, so 0.25 enters the curve as 0.5.
				material.mRoughnessFactor = MappingCurves.GenericRoughness(src.Roughness.DefaultValue * 2.0f);
				// Each emissive channel is clamped to the 0..1 range.
				material.mEmission = Float3.Clamp(src.EmissiveColor.DefaultValue.XYZ, Float3.Origin, new Float3(1, 1, 1));
				{
					Float3 vDiffuse = src.DiffuseColor.DefaultValue.XYZ;
					Float3 vTransparent = src.TransparencyColor.DefaultValue.XYZ;
					Float3 vSpecular = src.SpecularColor.DefaultValue.XYZ;
					Float3 vTranslucence = src.DiffusionColor.DefaultValue.XYZ;

					float fAlpha = 1.0f;
					// This scaling and the metallic conversion below run only without a specular
					// texture, so with one, vSpecular stays raw and mMetallicFactor keeps its
					// prior value.
					if (src.SpecularTextureData == null)
					{
						Hsv specular = Hsv.FromRGB(vSpecular);
						specular.V = specular.V * GltfUtility.Schlick(src.IndexOfRefraction.DefaultValue);
						specular.ToRGB(ref vSpecular);
					}
					if (src.SpecularTextureData == null)
					{
						// Convert specular to metallic.
						ConvertSpecularToMetallic.ConvertToMetallicRoughness(vDiffuse, vSpecular, out vDiffuse, out material.mMetallicFactor);
					}

					// There is a legacy hack relating to transparent and translucence material lobes.
					if (!GltfUtility.IsSameValue(vTransparent, Float3.Origin))
					{
						Hsv diffuse = Hsv.FromRGB(vDiffuse);
						Hsv translucence = Hsv.FromRGB(vTranslucence);
						// For example, a maximum V of 0.6 gives 0.3 + 0.24 = 0.54 when two-sided
						// and 0.2 + 0.3 = 0.5 otherwise, so alpha stays below 1 for V in 0..1.
						fAlpha = System.Math.Max(diffuse.V, translucence.V);
						if (src.TwoSidedRendering)
						{
							fAlpha = 0.3f + (fAlpha * 0.4f);
						}
						else
						{
							fAlpha = 0.2f + (fAlpha * 0.5f);
						}

						//mix diffuse and translucency
						vDiffuse = vDiffuse * (1.0f - fAlpha) + vTranslucence * fAlpha;

						//then mix diffuse and transparency
						vDiffuse = vDiffuse * (1.0f - fAlpha) + vTransparent * fAlpha;
					}

					material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, src.DiffuseTextureData, src.TransparencyTextureData, vDiffuse, fAlpha, scene, ref material.mBaseColor);
					// The normal map scale is taken from the bump amplification only when a bump
					// texture exists.
					if (src.BumpTextureData != null)
					{
						material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, src.BumpTextureData, true, scene);
						material.mNormalMapScale = src.BumpTextureData.Amplification;
					}
					// Alpha drops below 1 only in the transparent-colour branch above, so
					// otherwise only a transparency texture enables blending.
					if (fAlpha < 1.0f
						|| src.TransparencyTextureData != null)
					{
						material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
					}
					if (src.SpecularTextureData != null)
					{
						//If we have a specular texture then we want to try and export the specular gloss workflow instead.
						GltfSpecularGlossinessMaterialExtension extension = new GltfSpecularGlossinessMaterialExtension();
						// These values are read after the base-colour conversion, so the diffuse
						// factor and texture match what it produced.
						extension.mGlossinessFactor = (1 - material.mRoughnessFactor);
						extension.mDiffuseFactor = material.mBaseColor;
						extension.mDiffuseFactorTextureID = material.mBaseColorTextureID;
						extension.mSpecularFactor = new Float3(1, 1, 1);
						// The specular colour passed here is the unscaled source value, because
						// the Schlick step was skipped.
						extension.mSpecularGlossinessTextureID = ConvertSpecularGlossinessTexture.Convert(material, src.SpecularTextureData, null, vSpecular, extension.mGlossinessFactor, src.IndexOfRefraction.DefaultValue, scene);
						material.mExtensions.Add(extension);
					}
					success = true;
				}
			}
			return success;
		}

		public static bool ConvertVertexColors(Exchange.Scene.Types.MeshData data, GltfMaterial material, Exchange.Common.Types.Matrix34 objectToWorld)
		{
			var success = false;
			Exchange.Scene.Types.Materials.GenericMaterialData srcGeneric = (material.mSource as Exchange.Scene.Types.Materials.GenericMaterialData);
			if (srcGeneric != null)
			{
				// Flattening is skipped for a black emissive colour, but success is reported
				// either way.
				if (!GltfUtility.IsSameValue(srcGeneric.EmissiveColor.DefaultValue.XYZ, Exchange.Common.Types.Float3.Origin))
				{
					Shaders.VertexColorFlattenerShader shader = new Shaders.VertexColorFlattenerShader(data, objectToWorld);
					shader.Render();
				}
				success = true;
			}
			return success;
		}
	}
}
