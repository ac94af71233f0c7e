// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: marks the constructor to use when a type has several.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    [AttributeUsage(AttributeTargets.Constructor)]
    public class InjectionConstructorAttribute : Attribute
    {
    }
}
