using System.Windows.Data;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public partial class NodeTreeViewModel
    {
        /// <summary>
        /// Runs the tree's filters over its top items again; a tree with no items has nothing to
        /// filter.
        /// </summary>
        private void RefreshFilter()
        {
            if (ViewSource?.View is ListCollectionView view)
            {
                view.Filter = internalFilter.FilterFunction;
            }
        }
    }
}
