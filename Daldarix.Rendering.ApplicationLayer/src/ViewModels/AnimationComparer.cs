using System.Collections;
using System.ComponentModel;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    /// <summary>
    /// Orders timeline rows by the kind of object that owns the animation, then by name. SortOrder
    /// flips the result for descending order.
    /// </summary>
    public class AnimationComparer : IBaseComparer, IComparer
    {
        public AnimationComparer()
        {
            SortOrder = ListSortDirection.Ascending;
        }

        public ListSortDirection SortOrder { get; set; }

        public int Compare(object x, object y)
        {
            int compareResult = CompareHelper(x as IAnimationViewModel, y as IAnimationViewModel);
            return SortOrder == ListSortDirection.Ascending ? compareResult : -1 * compareResult;
        }

        private static int CompareHelper(IAnimationViewModel x, IAnimationViewModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            if (x.OwnerType == y.OwnerType)
            {
                return string.Compare(x.Name, y.Name);
            }

            return x.OwnerType.CompareTo(y.OwnerType);
        }
    }
}
