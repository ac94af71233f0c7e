/*
 * Window with a write-only Title and DataContext, shown either modally or modelessly.
 */
namespace Daldarix.Common.Interfaces.Dali
{
    public interface IHyperShotWindow
    {
        string Title { set; }

        object DataContext { set; }

        bool? DialogResult { get; }

        bool? ShowDialog();

        void Show();
    }
}
