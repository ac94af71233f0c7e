/*
 * Code-behind for a WPF window that only loads its XAML-defined content.
 */
using System.Windows;

namespace Daldarix.Rendering.ApplicationLayer.LongJobs
{
    public partial class ProgressTestWindow : Window
    {
        public ProgressTestWindow()
        {
            InitializeComponent();
        }
    }
}
