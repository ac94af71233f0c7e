/*
 * Holds the images and text the splash window binds to. Every property stores its value and raises
 * a change notification only when the new value differs from the one held, so assigning the same
 * value again stays silent.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System;
    using System.Reflection;

    /// <summary>
    /// What the splash window shows while the application starts; the splash window controller
    /// fills it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class SplashWindowViewModel : BaseViewModel
    {
        private Uri splashImage;
        private Uri splashWindowImageSource;
        private string credit;
        private string solidworksReleaseYear;
        private bool is3DxWorks;
        private string productName;
        private string productFlavour;

        /// <summary>
        /// The credited picture shown on the splash window.
        /// </summary>
        public Uri SplashImage
        {
            get { return splashImage; }
            set
            {
                // The static object.Equals copes with null on either side and uses Uri's value
                // comparison. An equal but separate Uri instance therefore raises no notification,
                // and neither does setting null twice.
                if (Equals(splashImage, value))
                {
                    return;
                }

                // The field is stored before the notification, so listeners that read the property
                // get the new value.
                splashImage = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// The background of the product flavour.
        /// </summary>
        public Uri SplashWindowImageSource
        {
            get { return splashWindowImageSource; }
            set
            {
                if (Equals(splashWindowImageSource, value))
                {
                    return;
                }

                splashWindowImageSource = value;
                RaiseThisPropertyChanged();
            }
        }

        public string Credit
        {
            get { return credit; }
            set
            {
                // For strings the comparison is ordinal and case-sensitive, so a change only in
                // letter case still notifies.
                if (Equals(credit, value))
                {
                    return;
                }

                credit = value;
                RaiseThisPropertyChanged();
            }
        }

        public string SolidworksReleaseYear
        {
            get { return solidworksReleaseYear; }
            set
            {
                if (Equals(solidworksReleaseYear, value))
                {
                    return;
                }

                solidworksReleaseYear = value;
                RaiseThisPropertyChanged();
            }
        }

        public bool Is3DxWorks
        {
            get { return is3DxWorks; }
            set
            {
                // Both booleans are boxed for the comparison, which still compares their values,
                // so the early return works as it does for the other properties.
                if (Equals(is3DxWorks, value))
                {
                    return;
                }

                is3DxWorks = value;
                RaiseThisPropertyChanged();
            }
        }

        public string ProductName
        {
            get { return productName; }
            set
            {
                if (Equals(productName, value))
                {
                    return;
                }

                productName = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Standard, Professional or Connected.
        /// </summary>
        public string ProductFlavour
        {
            get { return productFlavour; }
            set
            {
                // Any string is accepted here; nothing checks it against the three flavours named
                // above.
                if (Equals(productFlavour, value))
                {
                    return;
                }

                productFlavour = value;
                RaiseThisPropertyChanged();
            }
        }
    }
}
