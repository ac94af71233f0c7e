/*
 * Holds an image reference and a gamma value on an attribute set, and can make a shallow copy of
 * itself.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public class Texture : AttributeSet, ICloneable
    {
        public string Image { get; set; }
        public float Gamma { get; set; }

        public Texture()
        {
            Image = null;
        }

        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>A new instance</returns>
        public object Clone()
        {
            // Base-class fields are copied as well, so any reference-typed state is shared with
            // the clone.
            return MemberwiseClone();
        }
    }
}
