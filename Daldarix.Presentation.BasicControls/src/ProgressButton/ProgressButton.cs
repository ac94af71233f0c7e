using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.ProgressButton
{
    /// <summary>
    /// A button of a job that runs for a while (the physics view's earthquake button).
    /// </summary>
    public class ProgressButton : Button
    {
    }
}
