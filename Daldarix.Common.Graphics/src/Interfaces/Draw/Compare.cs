using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Comparison functions for depth and alpha tests
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum Compare
    {
        /// <summary>
        /// The numbers follow Direct3D 11 comparison numbering, and no member is 0.
        /// </summary>
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        Always = 8
    }
}
