using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// The names of the public properties of each type, read once per type, so a frequent question
    /// such as "does this view model have a property of that name" needs no reflection.
    /// </summary>
    public static class TypesPropertyCache
    {
        private static readonly ConcurrentDictionary<Type, HashSet<string>> propertyNames = new ConcurrentDictionary<Type, HashSet<string>>();

        public static bool TypeHasProperty(Type type, string propertyName)
        {
            return propertyNames.GetOrAdd(type, t => new HashSet<string>(t.GetProperties().Select(p => p.Name))).Contains(propertyName);
        }
    }
}
