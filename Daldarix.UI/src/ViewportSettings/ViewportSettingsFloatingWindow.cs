using System.Windows.Controls;

namespace Daldarix.UI.ViewportSettings
{
    /// <summary>
    /// Floating window of the viewport's settings over the viewport.
    /// </summary>
    public class ViewportSettingsFloatingWindow : UserControl
    {
    }
}
