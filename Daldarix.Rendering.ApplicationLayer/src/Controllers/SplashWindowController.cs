/*
 * Builds and shows the start-up splash window from a single view model it owns. Show rotates
 * through a fixed list of images and credits, persisting the last shown position in application
 * settings. It also picks a product background from the persisted SplashBackground setting. The
 * ProductFlavour setter stores that setting and refreshes the background, and GetIs3DxWorks reads
 * the same value. Hide keeps the window instance; Close discards it.
 */
using System;
using System.Windows;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Rendering.ApplicationLayer.Properties;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public class SplashWindowController
    {
        private readonly SplashWindowViewModel splashWindowViewModel;
        private SplashWindow splashWindow;

        /// <summary>
        /// Base pack URI for the splash images; each file name is appended to its string form.
        /// </summary>
        private readonly Uri BackgroundLocation = new Uri("pack://application:,,,/Daldarix.Rendering.ApplicationLayer;component/SplashScreens/", UriKind.Absolute);

        public SplashWindowController()
        {
            splashWindowViewModel = new SplashWindowViewModel();
        }

        /// <summary>
        /// The rotation list; Show cycles through these in order, one per call, wrapping after the
        /// last entry.
        /// </summary>
        readonly SplashScreenImage[] splashScreenImages = new SplashScreenImage[]
            {
                new SplashScreenImage(){Credit = "Contoso Marine", ImageResource = "Splash_SWVIS_model1.png"},
                new SplashScreenImage(){Credit = "Fabrikam Valves", ImageResource = "Splash_SWVIS_model2.png"},
                new SplashScreenImage(){Credit = "Northwind Medical", ImageResource = "Splash_SWVIS_model3.png"},
                new SplashScreenImage(){Credit = "Tailspin Equipment", ImageResource = "Splash_SWVIS_model4.png"},
                new SplashScreenImage(){Credit = "Alex Sample", ImageResource = "Splash_SWVIS_model5.png"},
                new SplashScreenImage(){Credit = "Sam Sample, Example Design", ImageResource = "Splash_SWVIS_model6.png"}
            };

        internal class SplashScreenImage
        {
            public string ImageResource
            {
                get;
                set;
            }

            public string Credit
            {
                get;
                set;
            }
        }

        public void Show()
        {
            if (splashWindow != null)
                splashWindow.Close();

            int count = splashScreenImages.Length;
            // The stored value is 1-based: a stored 3 becomes 4, is saved, and shows array element
            // 3; a stored 6 exceeds the count of 6, wraps to 1 and shows element 0.
            int index = Settings.Default.LastSplashImage + 1; //get next one in cycle
            if (index > count)
                index = 1;
            // Saved before the window opens, so the next launch advances even if this one does not
            // finish.
            Settings.Default.LastSplashImage = index;
            Settings.Default.Save();
            index = index - 1; //convert back to 0 based index

            // The base URI string ends in "SplashScreens/", so the file name lands inside that
            // folder.
            splashWindowViewModel.SplashImage = new Uri(String.Format("{0}{1}", BackgroundLocation, splashScreenImages[index].ImageResource), UriKind.Absolute);

            SplashWindowImageSource = GetProductSplashScreenLocation();

            splashWindowViewModel.Credit = splashScreenImages[index].Credit;
            splashWindowViewModel.SolidworksReleaseYear = ProductVersionUtil.SolidworksReleaseYear;

            splashWindowViewModel.Is3DxWorks = GetIs3DxWorks();

            // A new window is created on each Show, all sharing the same view model.
            splashWindow = new SplashWindow
                           	{
                                DataContext = splashWindowViewModel,
                                Title = splashWindowViewModel.ProductName,
                                ShowInTaskbar = true
                           	};

            splashWindow.Show();
            // The window is first shown with a taskbar entry, which is removed once it is visible.
            splashWindow.ShowInTaskbar = false;
            //Hide the splash screen from the taskbar so it cannot be minmized
            splashWindow.EnsureTopmostDisplay();

            splashWindow.Activate();
        }

        /// <summary>
        /// Keeps the instance, so a later Show closes it before making a new one.
        /// </summary>
        public void Hide()
        {
            if (splashWindow != null)
                splashWindow.Hide();
        }

        public void Close()
        {
            if (splashWindow != null)
            {
                splashWindow.Close();
                // Cleared so later Hide and Close calls do nothing until Show runs again.
                splashWindow = null;
            }
        }

        public Uri SplashWindowImageSource
        {
            get => splashWindowViewModel.SplashWindowImageSource;
            set => splashWindowViewModel.SplashWindowImageSource = value;
        }

        public string SplashWindowProductName
        {
            get => splashWindowViewModel.ProductName;
            set => splashWindowViewModel.ProductName = value;
        }

        public string ProductFlavour
        {
            get => splashWindowViewModel.ProductFlavour;
            // Stores the flavour in settings and recomputes the background, so GetIs3DxWorks and
            // later launches see the new value.
            set
            {
                splashWindowViewModel.ProductFlavour = value;

                Settings.Default.SplashBackground = value; //Standard/Professional/Connected
                Settings.Default.Save();

                SplashWindowImageSource = GetProductSplashScreenLocation();
            }
        }

        /// <summary>
        /// Sets SplashWindowImageSource as a side effect as well as returning the URI. The
        /// comparison is exact and case-sensitive: "Standard", "Professional" and "Connected" each
        /// map to their own image, and null or any other value gets the neutral image.
        /// </summary>
        public Uri GetProductSplashScreenLocation()
        {
            if (Settings.Default.SplashBackground != null)
            {
                if (Settings.Default.SplashBackground.Equals("Standard"))
                {
                    return SplashWindowImageSource = new Uri($"{BackgroundLocation}{"Splash_SWVIS_Standard.png"}");
                }

                if (Settings.Default.SplashBackground.Equals("Professional"))
                {
                    return SplashWindowImageSource = new Uri($"{BackgroundLocation}{"Splash_SWVIS_Pro.png"}");
                }

                if (Settings.Default.SplashBackground.Equals("Connected"))
                {
                    return SplashWindowImageSource = new Uri($"{BackgroundLocation}{"Splash_SWVIS_Connected.png"}");
                }
            }
            //If user does not select one of three standard splash screens in SOLIDWORKS under options system settings / licensing
            return SplashWindowImageSource = new Uri($"{BackgroundLocation}{"Splash_SWVIS_Neutral.png"}");
        }

        /// <summary>
        /// True only when the stored SplashBackground is exactly "Connected", the same value that
        /// selects the connected background.
        /// </summary>
        public bool GetIs3DxWorks()
        {
            if (Settings.Default.SplashBackground != null && Settings.Default.SplashBackground.Equals("Connected"))
            {
                return true;
            }
            return false;
        }
    }
}
