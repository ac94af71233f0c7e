/*
 * An about dialog and the object its view binds to. The window only squares its corners and closes
 * on the button click. The view model is a bag of settable settings, display strings and three
 * commands, and this code assigns none of them.
 */
using Daldarix.Common.Interfaces.System;
using Daldarix.Presentation.BasicControls;
using System.Reflection;
using System.Windows;

namespace Daldarix.UI.About
{
    public partial class AboutWindow : WindowBase
    {
        public AboutWindow()
        {
            // The corner radius is set before InitializeComponent, so a CornerRadius given in the
            // XAML would replace this value.
            CornerRadius = new CornerRadius(0.0);
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
           
            Close();
        }
    }

    [Obfuscation(Exclude = true)]
    public class AboutWindowViewModel
    {
        public ISkuSettings SkuSettings { get; set; }

        public IProductSettings ProductSettings { get; set; }

        public string VersionString { get; set; }

        public string ExpirationDateString { get; set; }

        public string EULALinkText { get; set; }

        public string ConnectLinkText { get; set; }

        public string ProductTitle { get; set; }

        public string SLDWORKSSerialNumber { get; set; }

        public string BuildString { get; set; }

        public string CopyrightNotice { get; set; }

        public string LegalNoticesText { get; set; }

        /// <summary>
        /// Computed on each read, so null and an empty string both give false.
        /// </summary>
        public bool IsSerialNumberSpecified => !string.IsNullOrEmpty(SLDWORKSSerialNumber);

        public RelayCommand EulaCommand { get; set; }
        public RelayCommand LegalNoticesCommand { get; set; }
        public RelayCommand ConnectLinkCommand { get; set; }
    }
}
