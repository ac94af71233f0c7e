/*
 * Turns enum values into display text found by reflection, and back again. For each member, the
 * Description text is split at its last dot into a class path and a property name. The class is
 * looked up in the resource assembly once per path and cached, and its static string property is
 * read. ConvertFrom runs the same lookup over every member to map shown text back to a value.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Daldarix.LocalizationResources.EnumResources;

namespace Daldarix.Common.Base.TypeConverters
{
    /// <summary>
    /// Shows enum members by localized text. A member's Description names the resource as
    /// "ResourceNamespace.ResourceClass.Key" (or "ResourceClass.Key"), relative to
    /// Daldarix.LocalizationResources; a member without one shows its name.
    /// </summary>
    public class EnumLocalizedConverter : EnumConverter
    {
        private static readonly Assembly ResourceAssembly = typeof(EnumResource).Assembly;
        private static readonly string ResourceNamespace = ResourceAssembly.GetName().Name + ".";
        /// <summary>
        /// Caches the class found for each path, with misses stored as null, so a repeated path
        /// never rescans the assembly's types.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> ResourceClasses = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// With this constructor EnumType is Enum itself, so ConvertFrom skips the text match and
        /// only the base parse applies.
        /// </summary>
        public EnumLocalizedConverter()
            : base(typeof(Enum))
        {
        }

        public EnumLocalizedConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum enumValue)
            {
                return GetLocalizedText(enumValue);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Accepts a member's localized text as well as its name.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text && EnumType != typeof(Enum))
            {
                foreach (Enum member in Enum.GetValues(EnumType))
                {
                    // The first match wins, so two members showing the same text both read back as
                    // the earlier one in GetValues order. The comparison uses the current culture,
                    // not the culture argument.
                    if (string.Equals(GetLocalizedText(member), text, StringComparison.CurrentCulture))
                    {
                        return member;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        internal static string GetLocalizedText(Enum value)
        {
            // A combined flags value or an undefined number gives a name such as "A, B" or "5". No
            // field has that name, so the method falls back to that string.
            var name = value.ToString();
            var field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault()?.Description;
            if (string.IsNullOrEmpty(description))
            {
                return name;
            }

            // Example: "EnumResources.EnumResource.Red" splits into the class path
            // "EnumResources.EnumResource" and the property "Red". Text without a dot is shown as
            // written.
            var separator = description.LastIndexOf('.');
            if (separator < 0)
            {
                return description;
            }

            var resourceClass = FindResourceClass(description.Substring(0, separator));
            var property = resourceClass?.GetProperty(description.Substring(separator + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            // A missing class, a missing property or a value that is not a string all fall back to
            // the member name.
            return property?.GetValue(null, null) as string ?? name;
        }

        private static Type FindResourceClass(string classPath)
        {
            // Tries the exact name under the assembly name first. It then tries any type whose
            // full name ends in "." plus the path, so a short path such as "EnumResource" still
            // finds a class in a deeper namespace.
            return ResourceClasses.GetOrAdd(classPath, path =>
                ResourceAssembly.GetType(ResourceNamespace + path)
                ?? ResourceAssembly.GetTypes().FirstOrDefault(x => x.FullName.EndsWith("." + path, StringComparison.Ordinal)));
        }
    }
}
