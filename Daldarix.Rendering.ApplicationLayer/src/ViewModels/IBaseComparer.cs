using System.Collections;
using System.ComponentModel;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    /// <summary>
    /// A comparer for the custom sort of a collection view whose direction is set before sorting.
    /// </summary>
    public interface IBaseComparer : IComparer
    {
        ListSortDirection SortOrder { get; set; }
    }
}
