using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// How to handle the address of a texture
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum TextureAddress
    {
        /// <summary>
        /// The numbers follow the Direct3D 11 texture address modes 1 to 5, and no member is 0.
        /// </summary>
        Border = 4,
        Clamp = 3,
        Mirror = 2,
        MirrorOnce = 5,
        Wrap = 1
    }
}
