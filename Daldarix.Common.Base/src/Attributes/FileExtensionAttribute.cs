using System;
using System.Reflection;

namespace Daldarix.Common.Base.Attributes
{
    /// <summary>
    ///     Attribute class to mark enum for supporting a file extension string given the enum, same as DisplayStringAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    [Obfuscation(Exclude = true)]
    public class FileExtensionAttribute : Attribute
    {
        /// <summary>
        ///     Get the display string mapped to the Enum(Field) in the code
        /// </summary>
        public string Extension { get; }

        /// <summary>
        ///     Constructor
        /// </summary>
        public FileExtensionAttribute(string extension)
        {
            Extension = extension;
        }

        /// <summary>
        ///     Gets the file extension from the enumValue
        /// </summary>
        public static string GetExtension<T>(T enumValue) where T : Enum
        {
            // GetField is given the name of the value, so an undefined value makes it return null
            // and this throws.
            var attributes = typeof(T).GetField(enumValue.ToString()).GetCustomAttributes(typeof(FileExtensionAttribute), false);
            if(attributes.Length != 0)
            {
                if(attributes[0] is FileExtensionAttribute fileExtAttribute)
                {
                    return fileExtAttribute.Extension;
                }
            }
            // Missing attribute gives an empty string, not null.
            return string.Empty;
        }

        /// <summary>
        ///     Gets the enum value from extension
        /// </summary>
        public static T GetEnumValueFromExtension<T>(string extension) where T : Enum
        {
            // GetFields also returns the enum's hidden value__ instance field, which has no
            // attribute and is skipped.
            foreach(var field in typeof(T).GetFields())
            {
                var attributes = field.GetCustomAttributes(typeof(FileExtensionAttribute), false);
                if(attributes.Length != 0)
                {
                    if(attributes[0] is FileExtensionAttribute fileExtAttribute)
                    {
                        // The match is exact and case-sensitive, so "PNG" does not match "png",
                        // and a leading dot must match as written.
                        if(string.Equals(fileExtAttribute.Extension, extension))
                        {
                            return (T)field.GetRawConstantValue();
                        }
                    }
                }
            }

            // No match returns default(T), the member valued 0, which cannot be told apart from a
            // real match on that member.
            return default(T);
        }
    }
}
