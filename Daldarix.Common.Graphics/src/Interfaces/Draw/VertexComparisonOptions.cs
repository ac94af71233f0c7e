using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// for the 'vertex comparison' method, allows selection of
    /// what to check against and with.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum VertexComparisonOptions
    {
        /// <summary>
        /// Under [Flags], 3 is the bitwise OR of 1 and 2, so HasFlag(IgnoreNormals) is also true
        /// for IgnoreTexCoords. Test these options by equality rather than by flag.
        /// </summary>
        Default = 0,
        IgnoreNormals = 1, // means only compare vert and texcoords
        IgnoreNormalsAndTexCoords = 2, // means only comapare vertices
        IgnoreTexCoords = 3 // means only compare verts and normals
    }
}
