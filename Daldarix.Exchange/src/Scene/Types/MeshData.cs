/*
 * Stores a polygon mesh as Float4 vertices, polygons that list vertex indices, and any number of
 * geometry layers. It also carries the symmetry settings, an aoTexture slot and a ComputeTangents
 * flag. Both constructors create the three lists. Their setters are private, so callers fill the
 * lists instead of replacing them. The second constructor only presizes the vertex and polygon
 * lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene.Types;

[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class MeshData
{
    public MeshData()
    {
        Vertices = new List<Float4>();
        Polygons = new List<PolygonData>();
        GeometryLayerData = new List<GeometryLayerData>();
    }

    public MeshData(int vertCapacity, int polyCapacity)
    {
        Vertices = new List<Float4>(vertCapacity);
        Polygons = new List<PolygonData>(polyCapacity);
        GeometryLayerData = new List<GeometryLayerData>();
    }

    [DataMember]
    public List<Float4> Vertices { get; private set; }

    [DataMember]
    public List<PolygonData> Polygons { get; private set; }

    [DataMember]
    public List<GeometryLayerData> GeometryLayerData { get; private set; }

    [DataMember]
    public bool ApplySymmetry { get; set; }
    [DataMember]
    public Plane SymmetryPlane { get; set; }

    [DataMember]
    public TextureData aoTexture { get; set; }

    [DataMember]
    public bool ComputeTangents { get; set; }
}
