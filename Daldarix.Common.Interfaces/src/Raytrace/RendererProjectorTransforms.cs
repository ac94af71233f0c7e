using System.Reflection;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Per-renderer corrections applied to the projection matrix of each procedural texture mapping.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public struct RendererProjectorTransforms
    {
        public Matrix34 OrthoTransform { get; set; }
        public Matrix34 SphericalTransform { get; set; }
        public Matrix34 RadialTransform { get; set; }
        public Matrix34 BoxTransform { get; set; }
        public Matrix34 CylindricalLegacyTransform { get; set; }
        public Matrix34 CylindricalTransform { get; set; }
    }
}
