/*
 * Mesh refinement modes. Default is pinned at 0 and the rest count on from 1 to 4.
 */
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    public enum MeshRefinementMode
    {
        Default = 0,
        Simple,
        Advanced,
        Legacy,
        AutomaticsZoom
    }
}
