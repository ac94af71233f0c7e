using System.Windows;

namespace Boost.NordaTor
{
    /// <summary>
    /// The main window: the menu, the cluster's nodes and the application's clients, and the connection and
    /// rendering status of the hub manager.
    /// </summary>
    public partial class BoostMainWindow : Window
    {
        public BoostMainWindow()
        {
            InitializeComponent();
        }
    }
}
