/*
 * Orders camera view models by camera type first, then by name, for sorted lists; a Descending
 * SortOrder negates the result.
 */
using System.Collections;
using System.ComponentModel;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Comparer
{
    public class CameraComparer : IBaseComparer, IComparer
    {
        public CameraComparer()
        {
            SortOrder = ListSortDirection.Ascending;
        }

        public ListSortDirection SortOrder { get; set; }

        public int Compare(object x, object y)
        {
            // The cast throws for objects that are not CameraViewModel; null passes through and
            // compares equal to anything.
            int compareResult = CompareHelper((CameraViewModel) x, (CameraViewModel) y);
            return SortOrder == ListSortDirection.Ascending ? compareResult : -1 * compareResult;
        }

        private int CompareHelper(CameraViewModel x, CameraViewModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            if (x.CameraType == y.CameraType)
            {
                return x.Name.CompareTo(y.Name);
            }

            // Types differ here, so a lower CameraType gives -1, which becomes 1 when sorting
            // descending.
            return x.CameraType <= y.CameraType ? -1 : 1;
        }
    }
}
