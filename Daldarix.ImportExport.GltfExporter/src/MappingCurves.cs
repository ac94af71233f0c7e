using System.Collections.Generic;
using System;

namespace Daldarix.ImportExport.GltfExporter {
	/// <summary>
	/// Mapping curves are used to remap the roughness/transparency values in Octane to look
	/// more similar to how Arnold evaluates them.
	/// </summary>
	public static partial class MappingCurves {
		/// <summary>
		/// Keys must stay in ascending order, since the lookup takes the first key at or above x.
		/// The last key of 1 covers the whole input range from 0 to 1.
		/// </summary>
		private static KeyValuePair<float, float>[] plastic_roughness = new KeyValuePair<float, float>[] { new KeyValuePair<float, float>(0, 0.0014f), new KeyValuePair<float, float>(0.212996f, 0.140015f), new KeyValuePair<float, float>(0.465705f, 0.680023f), new KeyValuePair<float, float>(0.735856f, 0.900024f), new KeyValuePair<float, float>(1, 1) };
		private static KeyValuePair<float, float>[] metal_roughness = new KeyValuePair<float, float>[] { new KeyValuePair<float, float>(0, 0.0014f), new KeyValuePair<float, float>(0.203326f, 0.140015f), new KeyValuePair<float, float>(0.443386f, 0.680023f), new KeyValuePair<float, float>(0.712129f, 0.900024f), new KeyValuePair<float, float>(1, 1) };
		/// <summary>
		/// This table starts at 0 rather than 0.0014, so a generic roughness of 0 stays 0.
		/// </summary>
		private static KeyValuePair<float, float>[] generic_roughness = new KeyValuePair<float, float>[] { new KeyValuePair<float, float>(0, 0), new KeyValuePair<float, float>(0.212996f, 0.140015f), new KeyValuePair<float, float>(0.465705f, 0.680023f), new KeyValuePair<float, float>(0.735856f, 0.900024f), new KeyValuePair<float, float>(1, 1) };
		/// <summary>
		/// The output never drops below 0.2 for inputs from 0 to 1.
		/// </summary>
		private static KeyValuePair<float, float>[] plastic_transparency = new KeyValuePair<float, float>[] { new KeyValuePair<float, float>(0, 0.2f), new KeyValuePair<float, float>(0.209512f, 0.367059f), new KeyValuePair<float, float>(0.390406f, 0.527163f), new KeyValuePair<float, float>(0.6274f, 0.704332f), new KeyValuePair<float, float>(1, 1) };
		/// <summary>
		/// Returns the value of the first entry whose key is at least x, with no interpolation
		/// between entries, so the result jumps in steps. For example, metal x = 0.3 gives 0.680023
		/// because the first key at or above it is 0.443386. A negative x gets the first entry's
		/// value. An x above 1 or NaN matches no key, so Array.Find yields a default pair and the
		/// result is 0.
		/// </summary>
		private static float SampleLUT(KeyValuePair<float, float>[] lut, float x) { return Array.Find(lut, (v) => v.Key >= x).Value; }
		/// <summary>
		/// Remaps from Octane to Arnold concerning the roughness of metals.
		/// </summary>
		/// <param name="x">Input roughness.</param>
		/// <returns>Remapped roughness for Arnold.</returns>
		public static float MetalRoughness(float x) { return SampleLUT(metal_roughness, x); }
		/// <summary>
		/// Remaps from Octane to Arnold concerning the roughness of plastics.
		/// </summary>
		/// <param name="x">Input roughness.</param>
		/// <returns>Remapped roughness for Arnold.</returns>
		public static float PlasticRoughness(float x) { return SampleLUT(plastic_roughness, x); }
		/// <summary>
		/// Remaps from Octane to Arnold concerning the roughness of dielectric materials.
		/// </summary>
		/// <param name="x">Input roughness.</param>
		/// <returns>Remapped roughness for Arnold.</returns>
		public static float GenericRoughness(float x) { return SampleLUT(generic_roughness, x); }
		/// <summary>
		/// Remaps from Octane to Arnold concerning the transparency of materials.
		/// </summary>
		/// <param name="x">Input transparency.</param>
		/// <returns>Remapped transparency for Arnold.</returns>
		public static float PlasticTransparency(float x) { return SampleLUT(plastic_transparency, x); }
	}
}
