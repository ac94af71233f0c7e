/*
 * A single callback taking a view object and a data context binding flag.
 */
namespace Daldarix.Common.Interfaces.ViewModels
{
    public interface IViewModelViewViewer
    {
        void OnDataContextBinding(object view, bool binding);
    }
}
