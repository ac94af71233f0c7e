namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Shows the window it controls.
    /// </summary>
    public interface IWindowController
    {
        void Show();

        bool? ShowDialog();
    }
}
