/*
 * Lists the source and destination blend factors as an enum. Every member has a fixed explicit
 * value, so any code that casts or stores them as integers depends on these numbers and not on the
 * order of declaration.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Specifies values used by source and destination blend factors
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum Blend
    {
        /// <summary>
        /// Members are not listed in value order. Reordering these lines changes nothing, but
        /// changing a number changes the value every cast or stored copy sees.
        /// </summary>
        BlendFactor = 14,
        BothInvSourceAlpha = 13,
        BothSourceAlpha = 12,
        DestinationAlpha = 7,
        DestinationColor = 9,
        InvBlendFactor = 15,
        InvDestinationAlpha = 8,
        InvDestinationColor = 10,
        InvSourceAlpha = 6,
        InvSourceColor = 4,
        One = 2,
        SourceAlpha = 5,
        SourceAlphaSat = 11,
        SourceColor = 3,
        Zero = 1,
        Source1Color = 16,
        InvSource1Color = 17,
        Source1Alpha = 18,
        InvSource1Alpha = 19
    }
}
