using System.Windows.Controls;

namespace Daldarix.UI.Main
{
    /// <summary>
    /// The main window's menu bar.
    /// </summary>
    public class MainMenu : Menu
    {
    }
}
