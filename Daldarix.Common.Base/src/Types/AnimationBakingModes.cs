/*
 * Three separate baking choices valued 0, 1 and 2. Combining them with OR gives 3, which names no
 * member.
 */
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    public enum AnimationBakingModes
    {
        DoNotBakeAnimations             = 0x0,
        BakeAllAnimations               = 0x1,
        BakeAllAnimationsExceedingKeyDensityThreshold = 0x2
    }
}
