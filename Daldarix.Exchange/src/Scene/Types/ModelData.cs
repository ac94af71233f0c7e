/*
 * A serializable record that carries only a model name.
 */
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class ModelData
{
    [DataMember]
    public string Name { get; set; }
}
