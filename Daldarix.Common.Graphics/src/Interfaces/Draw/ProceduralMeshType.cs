using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// a procedural mesh data class handles the simple case of one item being sufficient to build a mesh, usually transformed
    /// </summary>
    [Obfuscation(Exclude = true)]
    [Serializable]
    public enum ProceduralMeshType
    {
        /// <summary>
        /// Members take implicit values 0 to 22 in declaration order, and None is 0, the default.
        /// Because the enum is serializable, inserting or reordering members changes the stored
        /// number of every member that follows.
        /// </summary>
        None,
        Sphere,
        Box,
        LineBox,
        Plane,
        Axis,
        GroundPlane,
        CubeMapQuad,
        ScreenQuad,
        Gumdrop,
        Cone,
        LineCone,
        Arc,
        Cylinder,
        Arrow,
        Torus,
        LineSquare,
        ScreenCubeFace,
        Line,
        Circle,
        Grid,
        GroundSmoothingPlane,
        Combination
    }
}
