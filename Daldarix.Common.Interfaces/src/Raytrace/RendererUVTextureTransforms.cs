using System.Reflection;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Per-renderer corrections applied to the UV transform of each procedural texture mapping.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public struct RendererUVTextureTransforms
    {
        public Matrix23 OrthoTransform { get; set; }
        public Matrix23 BoxTransform { get; set; }
        public Matrix23 SphericalTransform { get; set; }
        public Matrix23 CylindricalLegacyTransform { get; set; }
        public Matrix23 CylindricalTransform { get; set; }
    }
}
