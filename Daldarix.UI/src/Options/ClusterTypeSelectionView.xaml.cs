using System.Windows;
using Daldarix.Common.Interfaces.Iray;

namespace Daldarix.UI.Options
{
    /// <summary>
    /// Asks which kind of cluster a new cluster profile is for. NotificationResult is None unless
    /// VCA or Boost was clicked.
    /// </summary>
    public partial class ClusterTypeSelectionView : Window
    {
        public ClusterTypeSelectionView()
        {
            InitializeComponent();
        }

        public ClusterSelectionResult NotificationResult { get; private set; } = ClusterSelectionResult.None;

        private void vcaButton_Click(object sender, RoutedEventArgs e)
        {
            NotificationResult = ClusterSelectionResult.VCA;
            DialogResult = true;
        }

        private void boostButton_Click(object sender, RoutedEventArgs e)
        {
            NotificationResult = ClusterSelectionResult.Boost;
            DialogResult = true;
        }
    }
}
