using System.Windows.Controls;

namespace Daldarix.UI.Main
{
    /// <summary>
    /// The palette panel of the main window, docked beside the viewport.
    /// </summary>
    public class MainPaletteControl : UserControl
    {
    }
}
