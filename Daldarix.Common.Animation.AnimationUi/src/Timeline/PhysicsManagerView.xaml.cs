/*
 * WPF user control whose layout is defined in its XAML markup, which the constructor loads.
 */
using System.Windows.Controls;

namespace Daldarix.Common.Animation.AnimationUi.Timeline
{
    /// <summary>
    /// Interaction logic for PhysicsManagerView.xaml
    /// </summary>
    public partial class PhysicsManagerView : UserControl
    {
        public PhysicsManagerView()
        {
            // Without this call, the XAML content is never loaded and the control renders empty.
            this.InitializeComponent();
        }
    }
}
