/*
 * Reasons a build can be recorded for; UberBuildTrace uses Root for its first node, Unknown for
 * new map entries and Explicit for requested services.
 */
using System.Reflection;
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
    [Obfuscation(Exclude = true)]
    public enum BuildCause
    {
        Unknown,
        Explicit,
        ParameterDependency,
        Root
    }
}
