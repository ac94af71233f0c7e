using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// What one configuration does to one geometry node. Visible and Material only apply when the
/// matching Affects flag is set.
/// </summary>
[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class ConfigurationRecordData
{
    [DataMember]
    public SceneNodeId MappedGeometryNode { get; set; }

    [DataMember]
    public bool AffectsVisibility { get; set; }
    [DataMember]
    public bool Visible { get; set; }

    [DataMember]
    public bool AffectsMaterial { get; set; }
    [DataMember]
    public MaterialData Material { get; set; }
}
