/*
 * Reads back, by name, the typed values stored in an AttributeSet. Each getter goes through one
 * shared lookup and swaps in a fixed default when the name is null or not present.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Reads the values the mappers assigned to shader graphs and functions back.
    /// </summary>
    internal static class AttributeSetExtensions
    {
        public static bool HasEntry(this AttributeSet attributeSet, string name)
        {
            // A null name returns false before the attribute dictionary is asked.
            return name != null && attributeSet.Attributes.ContainsKey(name);
        }

        /// <summary>
        /// 0 when absent.
        /// </summary>
        public static float GetFloat(this AttributeSet attributeSet, string name)
        {
            object value = GetValue(attributeSet, name);
            // Convert.ToSingle accepts any IConvertible value, so a stored int 3 reads as 3f.
            return value == null ? 0f : Convert.ToSingle(value);
        }

        /// <summary>
        /// A single number stands for a grey; black when absent.
        /// </summary>
        public static Color3F GetColor3F(this AttributeSet attributeSet, string name)
        {
            // Colour types are matched before the IConvertible fallback. A stored 0.5 becomes
            // Color3F(0.5), and a string must parse as a number.
            switch (GetValue(attributeSet, name))
            {
                case Color3F c: return c;
                case Color4F c: return c.ToColor3F();
                case IConvertible f: return new Color3F(Convert.ToSingle(f));
                default: return Color3F.Black;
            }
        }

        public static Float3 GetFloat3(this AttributeSet attributeSet, string name)
        {
            // A value of any other type also gives the default Float3, just as a missing one does.
            return GetValue(attributeSet, name) is Float3 f ? f : default(Float3);
        }

        /// <summary>
        /// The identity when absent.
        /// </summary>
        public static Matrix44 GetMatrix44(this AttributeSet attributeSet, string name)
        {
            return GetValue(attributeSet, name) is Matrix44 m ? m : Matrix44.Identity;
        }

        private static object GetValue(AttributeSet attributeSet, string name)
        {
            AttributeEntry entry;
            // A null name or missing key gives null, which each getter maps to its default.
            return name != null && attributeSet.Attributes.TryGetValue(name, out entry) ? entry.Value : null;
        }
    }
}
