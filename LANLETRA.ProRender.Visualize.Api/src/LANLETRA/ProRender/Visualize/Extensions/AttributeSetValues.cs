/*
 * Reads typed values out of an attribute set. Every getter goes through GetValue, which turns a
 * missing name into null, and each getter maps null or an unexpected kind of value to a fixed
 * fallback instead of failing. The Convert calls can still throw when a value is present but
 * cannot convert, such as a non-numeric string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Extensions
{
    public static partial class AttributeSetExtensions
    {
        /// <summary>
        /// Returns the set's attribute dictionary as Attributes provides it.
        /// </summary>
        public static Dictionary<string, AttributeEntry> GetData(this AttributeSet attributeSet)
        {
            return attributeSet.Attributes;
        }

        /// <summary>
        /// A string, or the name a reference points at; null when absent or of another kind, such
        /// as the false that stands for no reference.
        /// </summary>
        public static string GetString(this AttributeSet attributeSet, string name)
        {
            object value = GetValue(attributeSet, name);
            // The string test comes first, so a Ref is consulted only when the value is not a
            // string. A Ref whose Reference is null also gives null.
            return value as string ?? (value as Ref)?.Reference;
        }

        public static float GetFloat(this AttributeSet attributeSet, string name)
        {
            object value = GetValue(attributeSet, name);
            // A stored int 3 gives 3f and a stored true gives 1f. A non-numeric string throws
            // FormatException, and a value that is not IConvertible throws InvalidCastException.
            return value == null ? 0f : Convert.ToSingle(value);
        }

        public static int GetInt(this AttributeSet attributeSet, string name)
        {
            object value = GetValue(attributeSet, name);
            // Convert.ToInt32 rounds a float to the nearest even integer, so 2.5f gives 2 and 3.5f
            // gives 4.
            return value == null ? 0 : Convert.ToInt32(value);
        }

        public static bool GetBool(this AttributeSet attributeSet, string name)
        {
            object value = GetValue(attributeSet, name);
            // An absent name gives false. The strings "true" and "False" parse, and any other
            // string throws.
            return value != null && Convert.ToBoolean(value);
        }

        /// <summary>
        /// A single number stands for a grey.
        /// </summary>
        public static Color3F GetColor3F(this AttributeSet attributeSet, string name)
        {
            // Both colour types are tested before IConvertible. A string is IConvertible as well,
            // so "0.5" becomes a grey of 0.5, while a non-numeric string throws. An absent value
            // or any other type gives black.
            switch (GetValue(attributeSet, name))
            {
                case Color3F c: return c;
                case Color4F c: return c.ToColor3F();
                case IConvertible f: return new Color3F(Convert.ToSingle(f));
                default: return Color3F.Black;
            }
        }

        public static Color4F GetColor4F(this AttributeSet attributeSet, string name)
        {
            switch (GetValue(attributeSet, name))
            {
                case Color4F c: return c;
                // A colour without alpha is widened as fully opaque.
                case Color3F c: return new Color4F(c, 1f);
                case IConvertible f: return new Color4F(Convert.ToSingle(f));
                // The fallback is opaque black, with alpha 1.
                default: return new Color4F(0f, 0f, 0f, 1f);
            }
        }

        public static Float3 GetFloat3(this AttributeSet attributeSet, string name)
        {
            object value = GetValue(attributeSet, name);
            // Any other kind of value, such as a colour, gives default(Float3) rather than being
            // converted.
            return value is Float3 f ? f : default(Float3);
        }

        public static Matrix44 GetMatrix44(this AttributeSet attributeSet, string name)
        {
            switch (GetValue(attributeSet, name))
            {
                case Matrix44 m: return m;
                // Rows a through d gain a fourth column of 0, 0, 0 and 1, so the 3x4 matrix
                // becomes a 4x4 whose last row ends in 1.
                case Matrix34 m: return new Matrix44(m.a.x, m.a.y, m.a.z, 0f, m.b.x, m.b.y, m.b.z, 0f, m.c.x, m.c.y, m.c.z, 0f, m.d.x, m.d.y, m.d.z, 1f);
                default: return Matrix44.Identity;
            }
        }

        /// <summary>
        /// Strings, or the names references point at.
        /// </summary>
        public static string[] GetStringArray(this AttributeSet attributeSet, string name)
        {
            // A string is excluded because it enumerates as chars. None of those chars is a string
            // or a Ref, so without this test a single string would quietly give an empty array.
            if (GetValue(attributeSet, name) is System.Collections.IEnumerable values && !(values is string))
            {
                // Elements that are neither a string nor a Ref are dropped, and the rest keep
                // their order.
                return values.Cast<object>().Select(v => v as string ?? (v as Ref)?.Reference).Where(v => v != null).ToArray();
            }
            // A missing or non-enumerable value gives an empty array, never null.
            return new string[] { };
        }

        private static object GetValue(AttributeSet attributeSet, string name)
        {
            // An entry whose Value is null looks the same as a missing name, and both fall back.
            return attributeSet.Attributes.TryGetValue(name, out AttributeEntry entry) ? entry.Value : null;
        }
    }
}
