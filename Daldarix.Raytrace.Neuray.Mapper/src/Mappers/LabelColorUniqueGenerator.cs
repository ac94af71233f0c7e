/*
 * Returns a new label color on each call by passing a static counter, incremented after each use,
 * to Color4.IndexToColor and setting the alpha to zero.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public static class LabelColorUniqueGenerator
    {
        private static int labelColorIntIncrementor;

        public static Color4 NextLabelColor()
        {
            var invisibleIndexColor = Color4.IndexToColor(labelColorIntIncrementor++);
            invisibleIndexColor.A = 0;
            return invisibleIndexColor;
        }
    }
}
