/*
 * Holds a node's local transform as two baked animatable matrices, one inheritable and one
 * uninheritable, plus a fixed mesh offset matrix. The constructor sets all three to
 * Matrix34.Identity. ContainsAnimationData is true when either animatable matrix reports
 * animation. A null matrix counts as not animated, so callers may clear a matrix without breaking
 * the check.
 */
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Types.Animatable;

namespace Daldarix.Exchange.Scene.Types;

[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class LocalTransformationData
{
    [DataMember]
    public BakedAnimatableMatrix34 InheritableTransformationMatrix { get; set; }
    [DataMember]
    public BakedAnimatableMatrix34 UninheritableTransformationMatrix { get; set; }
    [DataMember]
    public Matrix34 MeshOffsetMatrix { get; set; }

    public bool ContainsAnimationData =>
        (InheritableTransformationMatrix?.ContainsAnimationData ?? false) ||
        (UninheritableTransformationMatrix?.ContainsAnimationData ?? false);

    public LocalTransformationData()
    {
        // AnimatableMatrices
        InheritableTransformationMatrix = new BakedAnimatableMatrix34 { DefaultValue = Matrix34.Identity };
        UninheritableTransformationMatrix = new BakedAnimatableMatrix34 { DefaultValue = Matrix34.Identity };

        // Entity matrices
        MeshOffsetMatrix = Matrix34.Identity;
    }
}
