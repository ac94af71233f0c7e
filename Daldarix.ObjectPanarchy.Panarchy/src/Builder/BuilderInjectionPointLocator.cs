/*
 * Picks the reflection points used when building a type: the constructor to call and the public
 * methods marked for injection.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using Microsoft.Practices.ObjectBuilder;

	public static class BuilderInjectionPointLocator
    {
        /// <summary>
        /// Only public constructors count. With several, the first one marked InjectionConstructor
        /// wins, and otherwise the first in reflection order is used. A type with none, such as an
        /// interface, throws ArgumentException.
        /// </summary>
        public static ConstructorInfo ChooseConstructor(Type build)
        {
            ConstructorInfo[] constructors = build.GetConstructors();
            if (constructors.Length == 1)
            {
                return constructors[0];
            }
            if (constructors.Length > 1)
            {
                foreach (ConstructorInfo c in constructors)
                {
                    if (Attribute.IsDefined(c, typeof (InjectionConstructorAttribute)))
                    {
                        return c;
                    }
                }
                return constructors[0];
            }
            throw new ArgumentException(string.Format("Cannot choose a valid constructor for type {0}", build.Name));
        }

        public static List<MethodBase> GetInjectionMethods(Type t)
        {
            var results = new List<MethodBase>();
            // GetMethods returns public instance and static methods, inherited ones included, so
            // attributed methods on base classes are found too.
            foreach (MethodInfo info in t.GetMethods())
            {
                if (IsInjectionMethod(info))
                {
                    results.Add(info);
                }
            }
            return results;
        }

        public static bool IsInjectionMethod(MethodInfo info)
        {
            return Attribute.IsDefined(info, typeof(InjectionMethodAttribute));
        }
    }

}
