using Daldarix.Presentation.BasicControls;
using System.Windows;

namespace Daldarix.UI._3DExperience
{
    /// <summary>
    /// The platform cache: its size limit and use, and clearing it (MainCommands.ResetCacheData,
    /// which the opener binds); OK closes it with a true result.
    /// </summary>
    public partial class CacheOptionsWindow : WindowBase
    {
        public CacheOptionsWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
