using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// A named configuration of the scene: a set of per-node visibility and material records.
/// </summary>
[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class ConfigurationData
{
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public LayerElementData<ConfigurationRecordData> Records { get; set; }
}
