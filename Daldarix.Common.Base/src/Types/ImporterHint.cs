/*
 * Hints for an importer: priority, spatial or display-list ordering.
 */
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    public enum ImporterHint
    {
        Priority,
        Spatial,
        DisplayList
    }
}
