/*
 * Hands out successive label colors from Color4.IndexToColor through a static counter and sets
 * each color's alpha to zero.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public static class LabelColorUniqueGenerator
    {
        private static int labelColorIntIncrementor = 0;
        public static Color4 NextLabelColor()
        {
            var color = Color4.IndexToColor(labelColorIntIncrementor++);
            color.A = 0;
            return color;
        }
    }
}
