using System.Windows.Controls;

namespace Daldarix.UI.Main
{
    /// <summary>
    /// The main window's progress display of long jobs.
    /// </summary>
    public class ProgressControl : UserControl
    {
    }
}
