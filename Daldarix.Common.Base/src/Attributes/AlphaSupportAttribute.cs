using System;
using System.Reflection;

namespace Daldarix.Common.Base.Attributes
{
    /// <summary>
    ///     Attribute class to mark enum for supporting excluding a variant from A-suite
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    [Obfuscation(Exclude = true)]
    public class AlphaSupportAttribute : Attribute
    {
        public bool AlphaSupported { get; }

        /// <summary>
        ///     Constructor
        /// </summary>
        public AlphaSupportAttribute(bool value)
        {
            AlphaSupported = value;
        }

        /// <summary>
        ///     Returns true if the enum value attribute is supported in Alpha build
        /// </summary>
        public static bool IsSupported<T>(T enumValue) where T : Enum
        {
            // The lookup goes by the value's name; a combined flags value or an undefined number
            // has no matching field, so GetField returns null and this throws.
            var attributes = typeof(T).GetField(enumValue.ToString()).GetCustomAttributes(typeof(AlphaSupportAttribute), false);
            if(attributes.Length != 0)
            {
                if(attributes[0] is AlphaSupportAttribute alphaSupportAttribute)
                {
                    return alphaSupportAttribute.AlphaSupported;
                }
            }
            // Fields without the attribute count as supported, so only an explicit false excludes
            // a variant.
            return true;
        }
    }
}
