using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// Direct layers hold one data entry per mapped element; Indexed layers share entries through
/// DataIndices.
/// </summary>
[DataContract]
[System.Reflection.Obfuscation(Exclude = true)]
public enum LayerReferenceModeType
{
    [EnumMember] Direct,
    [EnumMember] Indexed,
}
