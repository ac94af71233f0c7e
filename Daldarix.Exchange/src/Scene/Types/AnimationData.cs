using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// A keyframed animation of another node, named by TargetNode. Times are in seconds.
/// </summary>
[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class AnimationData
{
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public bool Active { get; set; }

    [DataMember]
    public float StartAt { get; set; }

    [DataMember]
    public float Duration { get; set; }

    /// <summary>
    /// Null until the producer creates it.
    /// </summary>
    [DataMember]
    public LayerElementData<AnimationKeyframeData> Keyframes { get; set; }

    [DataMember]
    public SceneNodeId TargetNode { get; set; }
}
