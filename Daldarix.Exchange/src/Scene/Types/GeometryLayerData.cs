/*
 * Bundles the per-element attribute layers of one piece of geometry: normals, tangents, texture
 * coordinates, vertex colors, materials, groups and atlas coordinates. Each layer is a
 * LayerElementData and may be null. FirstMaterial and FirstGroup return the first stored entry of
 * their layer. They return null when the layer is missing, its Data list is null or the list is
 * empty.
 */
using System.Linq;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene.Types;

[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class GeometryLayerData
{
    [DataMember]
    public LayerElementData<Float4> Normals { get; set; }

    [DataMember]
    public LayerElementData<Float4> Tangents { get; set; }
        

    [DataMember]
    public LayerElementData<Float2> TextureCoordinates { get; set; }

    [DataMember]
    public LayerElementData<Float4> VertexColors { get; set; }

    [DataMember]
    public LayerElementData<MaterialData> Materials { get; set; }
        
    [DataMember]
    public LayerElementData<GroupData> Groups { get; set; }

    [DataMember]
    public LayerElementData<Float2> Atlas { get; set; }
        
    public MaterialData FirstMaterial
    {
        get
        {
            if (Materials == null || Materials.Data == null || Materials.Data.Count <= 0)
            {
                return null;
            }

            // This reads Data[0] directly instead of calling GetData(0). For an indexed layer
            // whose DataIndices is [2, 0], it returns the first stored material, not the one the
            // first index points to.
            return Materials.Data[0];
        }
    }

    public GroupData FirstGroup
    {
        get
        {
            if (Groups == null || Groups.Data == null || Groups.Data.Count <= 0)
            {
                return null;
            }

            return Groups.Data[0];
        }
    }
}
