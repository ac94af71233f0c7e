/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content by calling
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.UI.Toolbar
{
    /// <summary>
    /// Interaction logic for CameraMode.xaml
    /// </summary>
    public partial class CameraMode : UserControl
    {
        public CameraMode()
        {
            InitializeComponent();
        }
    }
}
