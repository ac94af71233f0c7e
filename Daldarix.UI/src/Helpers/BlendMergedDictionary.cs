using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace Daldarix.UI.Helpers
{
    /// <summary>
    /// Used to make the application's ResourcesDictionaries show up in Blend. This works because Blend
    /// doesn't actually support merged dictionaries despite using them.
    /// 
    /// If we start using something similar to this for theming, it will need to address that somehow.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BlendMergedDictionary : ResourceDictionary
    {
        /// <summary>
        /// Indicates if we're in the Blend design context.
        /// </summary>
        static bool IsInDesignMode
        {
            // Designers override the default metadata of IsInDesignModeProperty to true. At run
            // time the default stays false.
            get
            {
                var prop = DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject));
                return (bool)prop.Metadata.DefaultValue;
            }
        }

        /// <summary>
        /// Overriding the source property of the resource dictionary to re-create
        /// it as a relative URI when in the Blend design context.
        /// </summary>
        public new Uri Source
        {
            get { return base.Source; }
            // Outside design mode this setter ignores the value, so at run time the dictionary
            // loads nothing and Source stays null.
            set
            {
                if (!IsInDesignMode)
                    return;

                // The URI is rebuilt from the text as written in XAML, so a relative path stays
                // relative.
                base.Source = new Uri(value.OriginalString, UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// Overriding the ToString() method to return the Source URI when in the Blend design context.
        /// </summary>
        /// <returns>Source URI if in design mode.</returns>
        public override string ToString()
        {
            // At run time the dictionary's normal text is used. Only the designer sees the source
            // path.
            if (!IsInDesignMode)
                return base.ToString();

            return Source.OriginalString;
        }

        public BlendMergedDictionary() { }
    }
}
