/*
 * Shows enum values as their names with a space before each capital that follows a non-capital. It
 * reads such text back by deleting every space and then running the standard enum parse.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Daldarix.Common.Base.TypeConverters
{
    /// <summary>
    /// Shows enum members by their names with the words spaced apart, e.g. "Connecting" or
    /// "Refused"; a name such as "ConnectionTimeout" shows as "Connection Timeout".
    /// </summary>
    public class EnumUiConverter : EnumConverter
    {
        public EnumUiConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum enumValue)
            {
                return SpaceWords(enumValue.ToString());
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // Removing all spaces also lets flags text such as "Connection Timeout, Refused"
                // parse, since the base parser gets "ConnectionTimeout,Refused".
                return base.ConvertFrom(context, culture, text.Replace(" ", string.Empty));
            }

            return base.ConvertFrom(context, culture, value);
        }

        private static string SpaceWords(string name)
        {
            var builder = new StringBuilder(name.Length + 4);
            for (var i = 0; i < name.Length; i++)
            {
                // Runs of capitals stay joined, so "HTTPServer" stays as it is. "Level2Up" becomes
                // "Level2 Up" because a digit counts as a non-capital.
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
                {
                    builder.Append(' ');
                }

                builder.Append(name[i]);
            }

            return builder.ToString();
        }
    }
}
