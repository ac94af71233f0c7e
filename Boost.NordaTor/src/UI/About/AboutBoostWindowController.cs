using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.PelbeTecWrapper;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.LicensingResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.LocalizationResources.UICommandResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.UI.About;
using Daldarix.UI.Helpers;

using Boost.NordaTor.Interfaces;
using Boost.NordaTor.Properties;

namespace Boost.NordaTor.UI.About
{
    /// <summary>
    /// Contains the AboutBoostWindowController.
    /// </summary>
    public class AboutBoostWindowController : WindowControllerBase<AboutBoostWindow>
    {
        private readonly IBoostProductSettings _boostProductSettings;
        private readonly ISharedApplicationSettings _sharedApplicationSettings;
        private readonly IMiscPluginManager<ICefApplication> _cefApplicationPlugin;

        /// <summary>
        /// Name of an environment variable; when it is defined, only the start of the serial number
        /// is shown.
        /// </summary>
        private const string SWV_HIDE_SN = "SWV_HIDE_SN";

        /// <summary>
        /// Visualize Boost SKU Image - Used in retail SKU of SWV.
        /// </summary>
        private readonly Uri _productAboutScreenBackgroundSourcePro = new Uri("pack://application:,,,/VeltaRel;component/AboutBoost.png", UriKind.Absolute);

        /// <summary>
        /// The constructor call that instantiate this controller object.
        /// </summary>
        /// <param name="window">The command to create this object.</param>
        /// <param name="boostProductSettings">BoostProductSettings.</param>
        /// <param name="sharedApplicationSettings">An instance of an ISharedApplicationSettings.</param>
        /// <param name="cefApplicationPlugin">The CefApplicationPlugin.</param>
        public AboutBoostWindowController(AboutBoostWindow window, IBoostProductSettings boostProductSettings, ISharedApplicationSettings sharedApplicationSettings, IMiscPluginManager<ICefApplication> cefApplicationPlugin)
            : base(window)
        {
            _boostProductSettings = boostProductSettings;
            _sharedApplicationSettings = sharedApplicationSettings;
            _cefApplicationPlugin = cefApplicationPlugin;

            // This writes to the shared SkuSettings object, so anything else holding it sees the
            // new image source, including the view model built later.
            _boostProductSettings.SkuSettings.ProductAboutScreenBackgroundSource = _productAboutScreenBackgroundSourcePro; // SWV Product About Screen
        }

        #region overrides

        /// <summary>
        /// Called before our window is shown for the first time. Override this to create your view model
        /// and use it to instantiate your window's DataContext property.
        /// </summary>
        protected override void PreFirstShowInitialize()
        {
            base.PreFirstShowInitialize();

            var viewModel = new AboutBoostWindowViewModel
            {
                SkuSettings = _boostProductSettings.SkuSettings,
                ProductSettings = _boostProductSettings,

                ProductTitle = "SOLIDWORKSⓇ Visualize Boost " + ProductVersionUtil.SolidworksReleaseYear + " " + ProductVersionUtil.ProductReleaseType,
                BuildString = ProductVersionUtil.ProductVersionDescription,
                VersionString = ProductVersionUtil.ProductVersionDescription,
                CopyrightNotice = MainResource.ABT_Full_Copyright,
                LegalNoticesText = MainResource.ABT_Legal_Notices_Ellipsis,
                LegalNoticesCommand = new RelayCommand(ShowLegalNotices),
                EULALinkText = MainResource.ABT_Eula_Ellipsis,
                EulaCommand = new RelayCommand(ShowEula),
                ConnectLinkText = MainResource.ABT_Connect_Ellipsis,
                ConnectLinkCommand = new RelayCommand(ShowWebsite)
            };

            // With no license, the expiration and serial number text stay unset in the view model.
            if (_boostProductSettings.License != null)
            {
                // A count of zero or more becomes a date: with 30 days left, the window shows
                // today plus 30 days in the current UI culture's long date format ("D"). A
                // negative count is shown as never expiring.
                if (_boostProductSettings.License.DaysBeforeExpiry >= 0)
                {
                    DateTime expirationDate = DateTime.Now.AddDays(_boostProductSettings.License.DaysBeforeExpiry);
                    viewModel.ExpirationDateString = expirationDate.ToString("D", System.Globalization.CultureInfo.CurrentUICulture);
                }
                else
                {
                    viewModel.ExpirationDateString = UICommandResource.AboutWindowController_Never_Expires_Text;
                }

                if (_boostProductSettings.License.IsTrialLicense)
                {
                    viewModel.SLDWORKSSerialNumber = CommonResource.C_Trial;
                }
                else
                {
                    // Only an undefined variable returns null and shows the full serial; any
                    // defined value takes the shortened branch.
                    if (Environment.GetEnvironmentVariable(SWV_HIDE_SN) == null)
                    {
                        viewModel.SLDWORKSSerialNumber = LicensingResource.LAW_SerialNumber_Content + " " + _boostProductSettings.License.SerialNumber;
                    }
                    else
                    {
                        // Keeps the first nine characters of the serial and appends the
                        // hidden-serial text resource.
                        string serialString = _boostProductSettings.License.SerialNumber;
                        serialString = serialString.Substring(0, 9);
                        viewModel.SLDWORKSSerialNumber = LicensingResource.LAW_SerialNumber_Content + " " + serialString + MainResource.ABT_SWV_Serial_Hidded;
                    }
                }
            }

            // Setting Owner ties the About window to the current main window, so it stays above
            // it.
            Window.DataContext = viewModel;
            Window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            Window.Owner = Application.Current.MainWindow;
        }

        #endregion overrides

        #region Action handlers

        /// <summary>
        /// Displays the EULA to the user.
        /// </summary>
        /// <param name="obj">The object sending the event.</param>
        private void ShowEula(object obj)
        {
            // Any failure while building, showing or tearing down the EULA window is logged and
            // swallowed, so the About window stays usable.
            try
            {
                var eulaWindow = new EULAWindow();

                // Only one of the two browsers in the EULA window stays visible: the embedded one
                // when the plugin is available, otherwise the legacy one.
                if (_cefApplicationPlugin.IsPluginAvailable)
                {
                    // Subscribing before ShowDialog matters: Loaded fires while the modal window
                    // opens, and EulaLoaded must set the browser fields before the cleanup below
                    // reads them.
                    eulaWindow.Loaded += EulaLoaded;
                    eulaWindow.EulaLegacyWebBrowser.Visibility = Visibility.Hidden;
                }
                else
                {
                    eulaWindow.EulaCefWebBrowser.Visibility = Visibility.Hidden;
                }

                eulaWindow.ShowDialog();

                // ShowDialog blocks until the window closes, so this teardown runs only after the
                // user dismisses the EULA. It reverses EulaLoaded's registration and releases the
                // browser manager.
                if (_cefApplicationPlugin.IsPluginAvailable)
                {
                    _cefApplicationPlugin.Plugin.UnRegisterBrowserCallback(_eulaCefBrowserManager.Browser, _eulaBrowserHandler);
                    _eulaCefBrowserManager.Dispose();
                    eulaWindow.EulaCefWebBrowser.CefBrowser = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception displaying EULA. ", ex);
            }
        }

        /// <summary>
        /// Set by EulaLoaded and then unregistered and disposed by ShowEula after the dialog
        /// closes; each EULA showing replaces them.
        /// </summary>
        private CefBrowserManager _eulaCefBrowserManager = null;
        private ICefBrowserHandler _eulaBrowserHandler = null;

        private void EulaLoaded(object sender, RoutedEventArgs e)
        {
            var eulaWindow = (EULAWindow)sender;
            // Unsubscribing makes this setup run only once for the window, even if Loaded fires
            // again.
            eulaWindow.Loaded -= EulaLoaded;

            _eulaCefBrowserManager = new CefBrowserManager(eulaWindow.EulaSource.AbsoluteUri, _cefApplicationPlugin.Plugin);

            eulaWindow.EulaCefWebBrowser.CefBrowser = _eulaCefBrowserManager.Browser;

            _eulaBrowserHandler = new EulaCefBrowserHandler();
            // The handler is registered against the browser now attached to the window; ShowEula
            // later unregisters this same browser and handler pair.
            _cefApplicationPlugin.Plugin.RegisterBrowserCallback(eulaWindow.EulaCefWebBrowser.CefBrowser, _eulaBrowserHandler);
        }

        /// <summary>
        /// Action callback that displays the Legal Notices page in the user's browser.
        /// </summary>
        /// <param name="obj">The object sending the event.</param>
        private void ShowLegalNotices(object obj)
        {
            // Builds a help address from the release year, the help language name for the current
            // UI culture and a fixed number, then hands it to the shell to open.
            Process.Start(string.Format("http://help.solidworks.com/Help.aspx?V={0}&L={1}&P=10&I={2}", ProductVersionUtil.SolidworksReleaseYear, LanguageSupportInfo.GetLanguageNameForHelp(System.Globalization.CultureInfo.CurrentUICulture), 1019));
        }

        /// <summary>
        /// Shows the web site of Visualize.
        /// </summary>
        /// <param name="obj">The object sending the event.</param>
        private void ShowWebsite(object obj)
        {
            string url;
            // English and any unlisted language both get the default landing page; only "ja" gets
            // its own page.
            switch (_sharedApplicationSettings.UserUICulture.TwoLetterISOLanguageName.ToLower())
            {
                case @"en":
                    url = CommonResource.C_LandingPage;
                    break;
                case @"ja":
                    url = CommonResource.C_JPLandingPage;
                    break;
                default:
                    url = CommonResource.C_LandingPage;
                    break;
            }

            // Process.Start with a URL string asks the shell to open it, normally in the default
            // browser.
            Process.Start(url);
        }
        #endregion Action handlers
    }
}
