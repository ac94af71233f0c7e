/*
 * Declares shared value ranges for material parameters, each a Float2 pair of bound values; most
 * run from 0 up to 0.1, 0.5 or 1.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
    public static class MaterialParameterRanges
    {
        public static Float2 Reflectivity = new Float2(0.00f, 1);
        public static Float2 Roughness = new Float2(0.00f, 0.5f);
        public static Float2 Specularity = new Float2(0, 1);
        public static Float2 Transparency = new Float2(0, 1);

        public static Float2 MetallicPaintClearcoatRoughness = new Float2(0.0f, 0.1f);
        public static Float2 MetallicPaintMetalCoverage = new Float2(0.0f, 1.0f);
        public static Float2 MetallicPaintMetalRoughness = new Float2(0.0f, 0.5f);

        /// <summary>
        /// This range starts at 0.001 rather than zero, so its lower end excludes a roughness of
        /// exactly 0.
        /// </summary>
        public static Float2 AnisotropicRoughness = new Float2(0.001f, 0.5f);

        /// <summary>
        /// Here the first component, 50, is larger than the second, 0.01, the reverse order of the
        /// other pairs.
        /// </summary>
        public static Float2 GlassColorDensity = new Float2(50.0, 0.01);

        public static Float2 GRGroundIntensity = new Float2(0, 1);

        public static Float2 PaintClearcoat = new Float2(1.0f, 5.0f);
        public static Float2 PaintClearcoatRoughness = new Float2(0.0f, 0.5f);

        public static Float2 PbrMetallic = new Float2(0, 1);
        public static Float2 PbrRoughness = new Float2(0, 1);
    }
}
