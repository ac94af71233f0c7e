// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: marks a method called after construction, its parameters built by type.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    [AttributeUsage(AttributeTargets.Method)]
    public class InjectionMethodAttribute : Attribute
    {
    }
}
