/*
 * A polygon as an ordered list of vertex indices. Both constructors create the list, and the
 * second only presets its capacity.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

[DataContract]
[System.Reflection.Obfuscation(Exclude = true)]
public class PolygonData
{
    public PolygonData()
    {
        VertexIndices = new List<int>();
    }

    public PolygonData(int vIndCapacity)
    {
        VertexIndices = new List<int>(vIndCapacity);
    }

    [DataMember]
    public List<int> VertexIndices { get; private set; }
}
