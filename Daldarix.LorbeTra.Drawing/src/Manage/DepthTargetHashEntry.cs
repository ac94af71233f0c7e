using Daldarix.Common.Base.Types;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// Cache key for depth targets. The fields are public and mutable, so changing one after the
    /// entry is stored in a hash container breaks lookup.
    /// </summary>
    internal class DepthTargetHashEntry
    {
        public Int2 Size;                 //!< size of the target (in pixels)
        public Format DepthFormat;                      //!< target format
        public int MultisampleLevel;                          //!< multisample level
        public bool Cube;                                     //!< if this should be a cube map

        /// <summary>
        /// Creates a hash from the depth target entry, by combining the hashes of its size, multisample level and format.
        /// </summary>
        /// <returns>the hashcode</returns>
        public override int GetHashCode()
        {
            // Cube is left out of the hash, so cube and non-cube targets of the same size share a
            // hash code. Equals still tells them apart, so equal entries always hash alike.
            return Size.GetHashCode() + 17 * (MultisampleLevel.GetHashCode() + 17 * DepthFormat.GetHashCode());
        }

        /// <summary>
        /// Checks whether the object (if DepthTargetHashEntry type) is the same as this one in all aspects.
        /// </summary>
        /// <returns>true if they are the same, false otherwise</returns>
        public override bool Equals(object obj)
        {
            // A null or foreign-typed argument is never equal.
            if (!(obj is DepthTargetHashEntry))
            {
                return false;
            }

            DepthTargetHashEntry entry = obj as DepthTargetHashEntry;
            return (entry.Cube == this.Cube &&
                    entry.Size.x == this.Size.x && entry.Size.y == this.Size.y &&
                    entry.DepthFormat == this.DepthFormat &&
                    entry.MultisampleLevel == this.MultisampleLevel);
        }
    }
}
