/*
 * Adds a HasEntry check to AttributeSet that reports whether its data dictionary holds the given
 * key.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Extensions
{
    public static partial class AttributeSetExtensions
    {
        public static bool HasEntry(this AttributeSet attributeSet, string name)
        {
            return attributeSet.GetData().ContainsKey(name);
        }
    }
}
