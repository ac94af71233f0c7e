using System;
using System.Reflection;

namespace Daldarix.Common.Base.Attributes
{
    /// <summary>
    ///     Attribute class to mark enum for supporting a display string given the enum
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    [Obfuscation(Exclude = true)]
    public sealed class DisplayStringAttribute : Attribute
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public DisplayStringAttribute(string value)
        {
            this.value = value;
        }

        /// <summary>
        ///     Get the display string mapped to the Enum(Field) in the code
        /// </summary>
        public string Value { get { return value; } }

        /// <summary>
        ///     Get or set the resource key string.
        /// </summary>
        public string ResourceKey { get; set; }

        /// <summary>
        ///     c'tor
        /// </summary>
        public DisplayStringAttribute()
        {
        }

        /// <summary>
        /// Stays null when the attribute is used with only ResourceKey, as in
        /// AnimationTimelineTimeDisplayMode.
        /// </summary>
        private readonly string value;
    }
}
