using System;
using System.Resources;
using System.Windows.Markup;
using Daldarix.LocalizationResources.AnimationResources;
using Daldarix.LocalizationResources.CommonResources;

namespace Daldarix.LocalizationResources
{
    /// <summary>
    /// XAML markup extension giving the localized text of a resource key, e.g.
    /// <c>{localizationResources:UiResources C_Date}</c>; a key no table holds is shown as it is.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class UiResources : MarkupExtension
    {
        private static readonly ResourceManager[] Tables =
        {
            CommonResource.ResourceManager,
            AnimationResource.ResourceManager
        };

        public UiResources()
        {
        }

        public UiResources(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            foreach (var table in Tables)
            {
                var text = table.GetString(Key);
                if (text != null)
                {
                    return text;
                }
            }

            return Key;
        }
    }
}
