/*
 * Turns a theme name into SupportedUIThemeTypes and builds a theme's pack URI.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class SupportedUIThemeTypesExtensions
    {
        public static SupportedUIThemeTypes ToTheme(this string s)
        {
            if (Enum.TryParse(s, true, out SupportedUIThemeTypes result))
            {
                return result;
            }

            // Null or unparsable names fall back to Dark. Numeric strings still parse, even for
            // values no member has.
            return SupportedUIThemeTypes.Dark;
        }

        public static Uri ResourceUri(this SupportedUIThemeTypes theme)
        {
            return new Uri($"pack://application:,,,/Daldarix.Presentation.BasicControls;component/Themes/{theme}Theme.xaml", UriKind.Absolute);
        }
    }
}
