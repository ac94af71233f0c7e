using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// Says what one entry of a layer belongs to: a vertex of the mesh, a corner of a polygon, a
/// polygon, or the whole mesh.
/// </summary>
[DataContract]
[System.Reflection.Obfuscation(Exclude = true)]
public enum LayerMappingModeType
{
    [EnumMember] None,
    /// <summary>
    /// One entry per mesh vertex, in the order of MeshData.Vertices.
    /// </summary>
    [EnumMember] ControlPoint,
    /// <summary>
    /// One entry per polygon corner, polygon after polygon.
    /// </summary>
    [EnumMember] PolygonVertex,
    [EnumMember] Polygon,
    /// <summary>
    /// A single entry that holds for the whole mesh.
    /// </summary>
    [EnumMember] AllSame,
}
