/*
 * Play modes for an animation as the host numbers them; the values start at 1, not 0.
 */
namespace SolidWorks.Interop.swconst
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("D624F71E-0FA9-485F-868A-C4C15F2DEE96")]
    public enum swAnimationPlayMode_e
    {
        swAnimationPlayModeLoop = 2,
        swAnimationPlayModeNormal = 1,
        swAnimationPlayModeReciprocate = 3
    }
}
