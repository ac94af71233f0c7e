using System.Windows.Data;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public partial class PaletteViewModel
    {
        /// <summary>
        /// Runs the palette's filters over its items again; a palette with no items has nothing to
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
