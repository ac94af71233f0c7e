/*
 * Code-behind for the tutorial user control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Tutorial
{
    public partial class TutorialView : UserControl
    {
        public TutorialView()
        {
            InitializeComponent();
        }
    }
}
