using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// Opaque byte chunks an importer passes along under ids of its own choosing.
/// </summary>
[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class BlindData
{
    [DataMember]
    private Dictionary<string, byte[]> idToData = new Dictionary<string, byte[]>();

    /// <summary>
    /// Throws when the id is already present.
    /// </summary>
    public void Add(string id, byte[] data)
    {
        idToData.Add(id, data);
    }

    public IEnumerable<string> GetIds()
    {
        return idToData.Keys;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id.
    /// </summary>
    public byte[] GetData(string id)
    {
        return idToData[id];
    }
}
