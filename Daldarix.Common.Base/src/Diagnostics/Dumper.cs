/*
 * Dump tests cases in a fixed order and recurses with depth + 1 into sequence items, fields and
 * properties, so even a cyclic object graph ends once depth reaches MaxDepth.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Renders values as short text for log messages: strings quoted, numbers invariant,
    /// sequences in brackets and other objects as their public fields and properties, down to
    /// <see cref="MaxDepth"/> levels.
    /// </summary>
    public class Dumper
    {
        public const int MaxDepth = 2;

        /// <summary>
        /// Sequences longer than this show their first items followed by "...".
        /// </summary>
        public const int MaxItems = 10;

        public string Dump(object value, int depth)
        {
            if (value == null)
            {
                return "null";
            }

            // Must come before the IEnumerable case, since a string is a sequence of chars and
            // would otherwise print as a list.
            if (value is string text)
            {
                return "\"" + text + "\"";
            }

            if (value is char c)
            {
                return "'" + c + "'";
            }

            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is decimal || value is DateTime || value is TimeSpan || value is Guid)
            {
                // Invariant culture keeps output the same on every machine, e.g. 1.5 stays "1.5"
                // rather than "1,5"; enums give their name.
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (value is Type valueType)
            {
                return valueType.Name;
            }

            // Past the limit only a type's own ToString is used; anything else, lists included,
            // shows just its type name, e.g. List`1.
            if (depth >= MaxDepth)
            {
                return HasOwnToString(type) ? value.ToString() : type.Name;
            }

            if (value is IEnumerable sequence)
            {
                // Taking one item more than MaxItems detects overflow without enumerating a long
                // or endless sequence: 12 items give 10 dumped values and "...".
                var items = sequence.Cast<object>().Take(MaxItems + 1).ToList();
                var parts = items.Take(MaxItems).Select(x => Dump(x, depth + 1)).ToList();
                if (items.Count > MaxItems)
                {
                    parts.Add("...");
                }

                return "[" + string.Join(", ", parts) + "]";
            }

            if (HasOwnToString(type))
            {
                return value.ToString();
            }

            // Indexers are skipped because they need arguments; property getters go through
            // DumpProperty so one that throws does not abort the whole dump.
            var members = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(x => x.Name + "=" + Dump(x.GetValue(value), depth + 1))
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(x => x.CanRead && x.GetIndexParameters().Length == 0)
                    .Select(x => x.Name + "=" + DumpProperty(x, value, depth + 1)));
            return type.Name + "{" + string.Join(", ", members) + "}";
        }

        private string DumpProperty(PropertyInfo property, object owner, int depth)
        {
            try
            {
                return Dump(property.GetValue(owner, null), depth);
            }
            catch (TargetInvocationException ex)
            {
                // A getter that throws shows as its exception type, e.g.
                // <InvalidOperationException>.
                return "<" + ex.InnerException?.GetType().Name + ">";
            }
        }

        private static bool HasOwnToString(Type type)
        {
            var method = type.GetMethod("ToString", Type.EmptyTypes);
            // Excluding ValueType's override lets structs without their own ToString fall through
            // to the member dump.
            return method != null && method.DeclaringType != typeof(object) && method.DeclaringType != typeof(ValueType);
        }
    }
}
