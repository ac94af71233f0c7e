using System;

namespace Daldarix.Common.Base.TypeConverters
{
    /// <summary>
    /// Gives an enum value's localized text, as <see cref="EnumLocalizedConverter"/> shows it.
    /// </summary>
    public class EnumLocalizedValueConverter
    {
        public string Convert(object value)
        {
            if (value is Enum enumValue)
            {
                return EnumLocalizedConverter.GetLocalizedText(enumValue);
            }

            return value?.ToString();
        }
    }
}
