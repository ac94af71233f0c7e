/*
 * Converts a flat colour source material into an unlit glTF material. It copies the colour, sets
 * roughness to 1, builds the base-colour texture, and blends when a transparency texture exists.
 * ConvertVertexColors flattens vertex colours for every flat colour source.
 */
namespace Daldarix.ImportExport.GltfExporter
{
	public class ConverterMaterialFlat
	{
		static public bool Convert(GltfScene scene, GltfMaterial material)
		{
			var success = false;
			Exchange.Scene.Types.Materials.ColorMaterialData src = (material.mSource as Exchange.Scene.Types.Materials.ColorMaterialData);
			if (src != null)
			{
				material.mBaseColor = src.Color.DefaultValue;
				material.mRoughnessFactor = 1.0f;
				// The colour's XYZ is read from mBaseColor, and mBaseColor is also passed by ref,
				// so the converter may overwrite the value it was given.
				material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, src.DiffuseTextureData, src.TransparencyTextureData, material.mBaseColor.XYZ, 1.0f, scene, ref material.mBaseColor);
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
			Exchange.Scene.Types.Materials.ColorMaterialData srcColor = (material.mSource as Exchange.Scene.Types.Materials.ColorMaterialData);
			if (srcColor != null)
			{
				Shaders.VertexColorFlattenerShader shader = new Shaders.VertexColorFlattenerShader(data, objectToWorld);
				shader.Render();
				success = true;
			}
			return success;
		}
	}
}
