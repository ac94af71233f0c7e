/*
 * Maps a DsPBR source material onto a glTF material. Scalar defaults become the core metallic,
 * roughness and base-colour factors, and shared texture converters build the base-colour,
 * metallic-roughness and normal textures. Clearcoat, IOR, sheen, emissive-strength, specular,
 * anisotropy, transmission and volume extensions are then appended, each gated by a threshold on
 * its source value. Wherever a texture drives a channel, the matching factor is forced to 1 (0 for
 * anisotropy rotation), so the glTF factor does not scale the texture. ConvertVertexColors is a
 * separate pass that runs the vertex colour flattener only for a nonzero emissive colour.
 */
using Daldarix.ImportExport.GltfExporter.Extensions;

namespace Daldarix.ImportExport.GltfExporter
{
	public class ConverterMaterialDSPBR
	{
		static public bool Convert(GltfScene scene, GltfMaterial material)
		{
			var success = false;
			// The cast yields null for any other material type, and then the method returns false
			// and leaves the material untouched.
			Exchange.Scene.Types.Materials.DsPBRMaterialData src = (material.mSource as Exchange.Scene.Types.Materials.DsPBRMaterialData);
			if (src != null)
			{
				Exchange.Common.Types.Float3 vBaseColor = src.BaseColor.DefaultValue.XYZ;
				float fMetallicValue = src.PbrMetallic.DefaultValue;
				float fRoughnessValue = src.PbrRoughness.DefaultValue;
				float fIORValue = src.PbrIor.DefaultValue;
				material.mRoughnessFactor = fRoughnessValue;
				float fAlphaValue = src.CutOutOpacity.DefaultValue;
				material.mMetallicFactor = fMetallicValue;
				// Diffuse and transparency textures are combined with the default colour and
				// cutout opacity into one base-colour texture, and the converter also writes
				// mBaseColor through the ref argument.
				material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, src.DiffuseTextureData, src.TransparencyTextureData, vBaseColor, fAlphaValue, scene, ref material.mBaseColor);
				// A transparency texture switches to blending no matter what the cutout opacity
				// value is.
				if (src.TransparencyTextureData != null)
				{
					material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
				}
				if (src.MetallicTextureData != null)
				{
					material.mMetallicFactor = 1.0f;
				}
				if (src.RoughnessTextureData != null)
				{
					material.mRoughnessFactor = 1.0f;
				}
				// The original default values are passed here, not the factors that may just have
				// been forced to 1.
				material.mMetallicRoughnessTextureID = ConvertRoughnessMetallicTexture.Convert(material, src.RoughnessTextureData, src.MetallicTextureData, fRoughnessValue, fMetallicValue, scene);
				// The bump texture is exported as the normal texture, and this call passes true
				// where the extension textures pass false.
				material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, src.BumpTextureData, true, scene);
				// Clearcoat is written only for a positive default amount, so coat textures on a
				// material with zero amount are dropped.
				if (src.PbrClearcoatAmount.DefaultValue > 0.0f)
				{
					GltfMaterialClearCoatExtension coatExtension = new GltfMaterialClearCoatExtension();
					coatExtension.clearcoatFactor = src.PbrClearcoatAmount.DefaultValue;
					coatExtension.clearcoatRoughnessFactor = src.PbrClearcoatRoughness.DefaultValue;

					if (src.ClearCoatAmountTextureData != null)
					{
						coatExtension.clearcoatFactor = 1.0f;
					}

					if (src.ClearCoatRoughnessAmountTextureData != null)
					{
						coatExtension.clearcoatRoughnessFactor = 1.0f;
					}

					coatExtension.clearcoatTextureID = ConvertMaterialTextureStandalone.Convert(material, src.ClearCoatAmountTextureData, false, scene);
					coatExtension.clearcoatRoughnessTextureID = ConvertMaterialTextureStandalone.Convert(material, src.ClearCoatRoughnessAmountTextureData, false, scene);
					coatExtension.clearcoatNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, src.ClearCoatNormalTextureData, false, scene);

					material.mExtensions.Add(coatExtension);
				}

				{
					// The IOR extension is added for every DsPBR material, unlike the gated
					// extensions around it.
					GltfMaterialIORExtension iorExtension = new GltfMaterialIORExtension();
					iorExtension.ior = src.PbrIor.DefaultValue;
					// A value such as 1500 is written as 0, while 1000 itself passes through
					// unchanged.
					if (iorExtension.ior > 1000)
					{
						// Max value in gltf.
						iorExtension.ior = 0;
					}
					material.mExtensions.Add(iorExtension);
				}

				{
					// Sheen is always appended, even with a black colour and no textures.
					GltfMaterialSheenExtension sheenExtension = new GltfMaterialSheenExtension();
					sheenExtension.sheenRoughnessFactor = src.SheenRoughness.DefaultValue;
					Exchange.Common.Types.Float3 sheenColor = src.SheenColor.DefaultValue.XYZ;
					sheenExtension.sheenColorFactor = new Common.Base.Types.Float3(sheenColor.X, sheenColor.Y, sheenColor.Z);

					if (src.SheenRoughnessTextureData != null)
					{
						sheenExtension.sheenRoughnessFactor = 1.0f;
					}

					sheenExtension.sheenRoughnessTextureID = ConvertMaterialTextureStandalone.Convert(material, src.SheenRoughnessTextureData, false, scene);
					sheenExtension.sheenColorTextureID = ConvertMaterialTextureStandalone.Convert(material, src.SheenColorTextureData, false, scene);
					material.mExtensions.Add(sheenExtension);
				}

				// The test is >= 0, so a zero emission strength still adds the extension and sets
				// the emission colour.
				if (src.EmissionValue.DefaultValue >= 0.0f)
				{
					GltfMaterialEmissiveStrengthExtension emissiveExtension = new GltfMaterialEmissiveStrengthExtension();
					emissiveExtension.emissiveStrength = src.EmissionValue.DefaultValue;
					Exchange.Common.Types.Float3 emissive = src.EmissiveColor.DefaultValue.XYZ;
					// Each channel is capped at 1 but not floored, e.g. (2, 0.5, 0.3) becomes (1,
					// 0.5, 0.3), while the strength travels separately in the extension.
					material.mEmission = new Exchange.Common.Types.Float3(System.Math.Min(emissive.X, 1.0f), System.Math.Min(emissive.Y, 1.0f), System.Math.Min(emissive.Z, 1.0f));
					material.mEmissionTextureID = ConvertMaterialTextureStandalone.Convert(material, src.EmissionTextureData, false, scene);
					material.mExtensions.Add(emissiveExtension);
				}

				if (src.PbrSpecular.DefaultValue > 0.0f)
				{
					GltfMaterialSpecularExtension specularExtension = new GltfMaterialSpecularExtension();
					specularExtension.specularFactor = src.PbrSpecular.DefaultValue;
					Exchange.Common.Types.Float3 vSpecularColor = src.PbrSpecularColor.DefaultValue.XYZ;
					specularExtension.specularColor = new Common.Base.Types.Float3(vSpecularColor.X, vSpecularColor.Y, vSpecularColor.Z);

					if (src.SpecularAmountTextureData != null)
					{
						specularExtension.specularFactor = 1.0f;
					}

					specularExtension.specularColorTextureID = ConvertMaterialTextureStandalone.Convert(material, src.SpecularTextureData, false, scene);
					specularExtension.specularFactorTextureID = ConvertMaterialTextureStandalone.Convert(material, src.SpecularAmountTextureData, false, scene);
					material.mExtensions.Add(specularExtension);
				}

				if (src.Anisotropy.DefaultValue > 0.0f)
				{
					GltfMaterialAnisotropyExtension anisotropyExtension = new GltfMaterialAnisotropyExtension();
					anisotropyExtension.anisotropyStrength = src.Anisotropy.DefaultValue;
					anisotropyExtension.anisotropyRotation = src.AnisotropyRotation.DefaultValue;

					if (src.AnisotropicTextureData != null)
					{
						anisotropyExtension.anisotropyStrength = 1.0f;
					}

					// A rotation texture supplies the angle, so the scalar rotation is reset to 0
					// instead of being added on top.
					if (src.AnisotropicRotationTextureData != null)
					{
						anisotropyExtension.anisotropyRotation = 0.0f;
					}

					// Strength and rotation textures are merged into the single anisotropy
					// texture.
					anisotropyExtension.anisotropyTextureID = Converters.Textures.ConverterMaterialTextureAnisotropy.Convert(material, src.AnisotropicTextureData, src.AnisotropicRotationTextureData, scene);
					material.mExtensions.Add(anisotropyExtension);
				}

				if (src.PbrTransparency.DefaultValue > 0.0f)
				{
					GltfMaterialTransmissionExtension transmissionExtension = new GltfMaterialTransmissionExtension();
					transmissionExtension.transmissionFactor = src.PbrTransparency.DefaultValue;
					// The transparency texture is reused here after also feeding the base-colour
					// alpha above.
					transmissionExtension.transmissionTextureID = ConvertMaterialTextureStandalone.Convert(material, src.TransparencyTextureData, false, scene);
					material.mExtensions.Add(transmissionExtension);

					// The volume extension is skipped only when the two-sided value is exactly 1.
					if (src.PbrTwoSidedRendering.DefaultValue != 1.0f)
					{
						GltfMaterialVolumeExtension volumeExtension = new GltfMaterialVolumeExtension();
						Exchange.Common.Types.Float3 vTranslucencyColor = src.TranslucencyColor.DefaultValue.XYZ;
						volumeExtension.attenuationColor = new Common.Base.Types.Float3(vTranslucencyColor.X, vTranslucencyColor.Y, vTranslucencyColor.Z);
						// An infinite density, positive or negative, is written as float.MaxValue.
						if (float.IsInfinity(src.PbrColorDensity.DefaultValue))
						{
							volumeExtension.attenuationDistance = float.MaxValue;
						}
						else
						{
							volumeExtension.attenuationDistance = src.PbrColorDensity.DefaultValue;
						}
						material.mExtensions.Add(volumeExtension);
					}
				}

				success = true;
			}
			return success;
		}

		/// <summary>
		/// The source is cast to PbrMaterialData here, not to the DsPBR type used by Convert.
		/// </summary>
		public static bool ConvertVertexColors(Exchange.Scene.Types.MeshData data, GltfMaterial material, Exchange.Common.Types.Matrix34 objectToWorld)
		{
			var success = false;
			Exchange.Scene.Types.Materials.PbrMaterialData src = (material.mSource as Exchange.Scene.Types.Materials.PbrMaterialData);
			if (src != null)
			{
				// The flattener runs only for a nonzero emissive colour, but any PBR source
				// reports success.
				if (!GltfUtility.IsSameValue(src.EmissiveColor.DefaultValue.XYZ, Exchange.Common.Types.Float3.Origin))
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
