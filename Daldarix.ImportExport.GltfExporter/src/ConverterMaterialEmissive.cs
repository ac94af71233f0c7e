/*
 * Converts an emissive source material into an unlit glTF material. The intensity, clamped to
 * 0..1, becomes a grey emission colour. The source colour and textures go through the shared
 * base-colour converter at full opacity. ConvertVertexColors runs the vertex colour flattener for
 * every emissive source.
 */
using System;
using Daldarix.Common.Base.Maths;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
	public class ConverterMaterialEmissive
	{
		static public bool Convert(GltfScene scene, GltfMaterial material)
		{
			var success = false;
			Exchange.Scene.Types.Materials.EmissiveMaterialData src = (material.mSource as Exchange.Scene.Types.Materials.EmissiveMaterialData);
			if (src != null)
			{
				Float4 color = src.Color.DefaultValue;
				// An intensity of 2.5 clamps to 1 and gives emission (1, 1, 1), while a negative
				// value gives black.
				float fIntensity = MathHelpers.Clamp(src.Intensity.DefaultValue, 0.0f, 1.0f);
				material.mEmission = new Exchange.Common.Types.Float3(fIntensity, fIntensity, fIntensity);
				// Opacity is fixed at 1 here, so transparency can come only from the texture.
				material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, src.DiffuseTextureData, src.TransparencyTextureData, color.XYZ, 1.0f, scene, ref material.mBaseColor);
				if (src.TransparencyTextureData != null)
				{
					material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
				}
				GltfUnlitMaterialExtension extension = new GltfUnlitMaterialExtension();
				material.mExtensions.Add(extension);
				success = true;
			}
			return success;
		}

		public static bool ConvertVertexColors(Exchange.Scene.Types.MeshData data, GltfMaterial material, Exchange.Common.Types.Matrix34 objectToWorld)
		{
			var success = false;
			Exchange.Scene.Types.Materials.EmissiveMaterialData srcEmissive = (material.mSource as Exchange.Scene.Types.Materials.EmissiveMaterialData);
			if (srcEmissive != null)
			{
				Shaders.VertexColorFlattenerShader shader = new Shaders.VertexColorFlattenerShader(data, objectToWorld);
				shader.Render();
				success = true;
			}
			return success;
		}
	}
}
