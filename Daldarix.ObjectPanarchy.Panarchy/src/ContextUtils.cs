/*
 * Finds a context type's parent from the first ParentAttribute declared on the type itself or,
 * failing that, on one of its interfaces. If none is found it returns IRootContext.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    public class ContextUtils
    {
        /// <summary>
        /// Attributes are read with inherit false, and the type's own attribute wins. Among
        /// interfaces, the order returned by GetInterfaces decides, and .NET does not guarantee
        /// that order.
        /// </summary>
        public static Type GetParentContextType(Type type)
        {
            var typesToScan = new List<Type> {type};
            typesToScan.AddRange(type.GetInterfaces());
            foreach (Type check in typesToScan)
            {
                var attribs = check.GetCustomAttributes(typeof(ParentAttribute), false);
                foreach (var a in attribs)
                {
                    return ((ParentAttribute)a).Parent;
                }
            }

            return typeof(IRootContext);
        }
    }
}
