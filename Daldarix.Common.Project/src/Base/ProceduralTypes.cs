/*
 * Lists the procedural shape kinds, from boxes, planes, tori and cylinders to lines, circles,
 * grids and walls, plus Empty.
 */
namespace Daldarix.Common.Project.Base
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ProceduralTypes
    {
        Box, 
        Cube,
        OpenBox,
        Plane,
        PlaneHighTess,
        Torus,
        Sphere,
        Cylinder,
        OpenCylinder,
        Tube,
        Gumdrop,
        Cone,
        Arc,
        Arrow,
        LineSquare,
        Line,
        Circle,
        Grid,
        Wall,
        WallHighTess,

        Empty,
    }
}
