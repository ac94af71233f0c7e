/*
 * A serializable record that holds only a group's name.
 */
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class GroupData
{
    [DataMember]
    public string Name { get; set; }
}
