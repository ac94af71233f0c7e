using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// One sampled pose of an animated node. Each Has flag says whether its component was sampled;
/// Rotation is a quaternion (X, Y, Z, W).
/// </summary>
[DataContract]
[System.Reflection.Obfuscation(Exclude = true)]
public class AnimationKeyframeData
{
    [DataMember]
    public float Time { get; set; }

    [DataMember]
    public bool HasTranslation { get; set; }
    [DataMember]
    public Float3 Translation { get; set; }

    [DataMember]
    public bool HasRotation { get; set; }
    [DataMember]
    public Float4 Rotation { get; set; }

    [DataMember]
    public bool HasScale { get; set; }
    [DataMember]
    public Float3 Scale { get; set; }
}
