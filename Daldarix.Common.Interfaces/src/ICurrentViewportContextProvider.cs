using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces
{
    /// <summary>
    /// A context provider for the current viewport.
    /// </summary>
    public interface ICurrentViewportContextProvider
    {
        /// <summary>
        /// Returns the view context of a viewport that is currently visible.
        /// </summary>
        IContext FindVisibleViewportViewContext();
    }
}
