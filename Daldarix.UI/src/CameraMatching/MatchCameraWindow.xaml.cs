/*
 * Loads the palette's XAML, passes its grid and a fixed identifier to the base Construct call,
 * then names Visible as its visibility property.
 */
using System.Windows.Controls;
using Daldarix.UI.Commands;
using Daldarix.UI.Palette.EasyMode;

namespace Daldarix.UI.CameraMatching
{
    public partial class MatchCameraWindow : PaletteBase
    {
        public MatchCameraWindow()
        {
            InitializeComponent();

            Construct(MyGrid, string.Empty, "MatchCameraWindow");
            this.VisibilityPropertyName = "Visible";
        }
    }
}
