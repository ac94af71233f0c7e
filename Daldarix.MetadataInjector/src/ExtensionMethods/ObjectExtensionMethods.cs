/*
 * Collects an object's runtime type and every base type up to object, then tests whether any of
 * them appears in a given list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.MetadataInjector.ExtensionMethods
{
    public static class ObjectExtensionMethods
    {
        public static bool IsTypeOf(this object o, Type[] types)
        {
            // Only exact class matches count, so implemented interfaces never match; e.g. a string
            // matches [object] but not [IComparable].
            return GetTypeHierarchy(o).Any(h => types.Any(t => t == h));
        }

        public static Type[] GetTypeHierarchy(this object o)
        {
            var hierarchy = new List<Type>();
            var type = o.GetType();

            hierarchy.Add(type);
            while ((type = type.BaseType) != null)
                hierarchy.Add(type);

            return hierarchy.ToArray();
        }
    }
}
