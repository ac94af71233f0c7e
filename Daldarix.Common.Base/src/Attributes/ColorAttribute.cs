using System;
using System.Drawing;
using System.Reflection;

namespace Daldarix.Common.Base.Attributes
{
    /// <summary>
    ///     Attribute class to mark enum for supporting a color rendering with the given enum display string property
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    [Obfuscation(Exclude = true)]
    public class ColorAttribute : Attribute
    {
        /// <summary>
        /// Color is not a constant type, so this constructor cannot be called from attribute
        /// syntax; it is only usable when building the attribute in code.
        /// </summary>
        public ColorAttribute(Color value)
        {
            this.value = value;
        }

        /// <summary>
        ///     c'tor
        /// </summary>
        public ColorAttribute()
        {
        }

        /// <summary>
        ///     Get the color mapped to the Enum(Field) in the code
        /// </summary>
        public Color Value
        {
            get
            {
                return value;
            }
        }

        /// <summary>
        /// With the parameterless constructor this stays default(Color), which is empty rather than
        /// black.
        /// </summary>
        private readonly Color value;
    }
}
