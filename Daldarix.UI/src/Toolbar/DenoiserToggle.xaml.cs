using System.Windows.Controls;

namespace Daldarix.UI.Toolbar
{
    /// <summary>
    /// Interaction logic for DenoiserToggle.xaml
    /// </summary>
    public partial class DenoiserToggle : UserControl
    {
        /// <summary>
        /// Holds the denoiser on/off toggle button, with no handlers wired here.
        /// </summary>
        public DenoiserToggle()
        {
            InitializeComponent();
        }
    }
}
