/*
 * Ranks scene view models for sorting: Compare casts both arguments, then CompareHelper orders
 * them by exact runtime type through _typeOrder. Two objects of the same type go to a per-type
 * method that ranks by mode or light type and finally by Name. The three rank tables are built
 * once in the constructor and only read afterwards. SortOrder is applied last, in Compare, so
 * every per-type rule flips together when sorting descending.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Project.Base;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Comparer
{
    /// <summary>
    /// Orders by type (background, light, background plate), then by rules specific to each type.
    /// </summary>
    public class ScenesComparer : IBaseComparer, IComparer
    {
        /// <summary>
        /// Rank of each exact runtime type, where a lower rank sorts first, so backgrounds precede
        /// lights and lights precede background plates.
        /// </summary>
        private readonly Dictionary<System.Type, int> _typeOrder;
        private readonly Dictionary<LightTypes, int> _lightOrder;
        private readonly Dictionary<BackgroundMode, int> _backgroundOrder;

        public ScenesComparer()
        {
            _typeOrder = new Dictionary<System.Type, int>
                {
                    { typeof (BackgroundViewModel), 0 },
                    { typeof (LightViewModel), 1 },
                    { typeof (BackgroundPlateViewModel), 2 }
                };
            
            _lightOrder = new Dictionary<LightTypes, int>();
            // Lights are ranked by their position in LightTypeModes. A duplicate mode makes the
            // constructor throw.
            List<LightTypes> lightTypes = new List<LightTypes>(LightViewModel.LightTypeModes);
            // Each light type's rank is its index, so the first entry in LightTypeModes gets 0 and
            // sorts before the second, which gets 1.
            for (int i = 0; i < lightTypes.Count; ++i)
            {
                _lightOrder.Add(lightTypes[i], i);
            }

            // Only the Hdr and Color modes are ranked; comparing backgrounds of two different
            // modes where either is outside these throws.
            _backgroundOrder = new Dictionary<BackgroundMode, int>
                {
                    { BackgroundMode.ImageMode, 0 },
                    { BackgroundMode.PhysicalSkyMode, 1 }
                };

            // Ascending by default, so Compare returns CompareHelper's result unchanged until a
            // caller sets Descending.
            SortOrder = ListSortDirection.Ascending;
        }

        public ListSortDirection SortOrder { get; set; }

        public int Compare(object x, object y)
        {
            // An argument that does not implement IBaseDataModelViewModel fails this cast with an
            // InvalidCastException, while a null argument passes and compares equal to anything.
            int compareResult = CompareHelper((IBaseDataModelViewModel)x, (IBaseDataModelViewModel)y);
            // Descending negates the result, so a -1 from the helper becomes 1, reversing type,
            // mode and name order alike.
            return SortOrder == ListSortDirection.Ascending ? compareResult : -1 * compareResult;
        }

        private int CompareHelper(IBaseDataModelViewModel x, IBaseDataModelViewModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            System.Type xType = x.GetType();
            System.Type yType = y.GetType();

            if (xType != yType)
            {
                // The exact runtime type must be one of the three keys above, or the lookup
                // throws.
                return _typeOrder[xType] <= _typeOrder[yType] ? -1 : 1;
            }

            if (xType == typeof (BackgroundViewModel))
            {
                return CompareBackgroundViewModel((BackgroundViewModel)x, (BackgroundViewModel)y);
            }

            if (xType == typeof (BackgroundPlateViewModel))
            {
                return CompareBackgroundPlateViewModel((BackgroundPlateViewModel)x, (BackgroundPlateViewModel)y);
            }

            if (xType == typeof (LightViewModel))
            {
                return CompareLightViewModel((LightViewModel)x, (LightViewModel)y);
            }

            // Two objects of the same type that is none of the three view models compare equal
            // here, because _typeOrder is consulted only when the types differ.
            return 0;
        }

        private int CompareBackgroundViewModel(BackgroundViewModel x, BackgroundViewModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            if (x.BackgroundMode == y.BackgroundMode)
            {
                if (x.BackgroundMode == BackgroundMode.ImageMode)
                {
                    // Among HDR backgrounds, those with HdrHasProject sort after those without,
                    // before names are compared.
                    if (x.HdrHasProject != y.HdrHasProject)
                    {
                        return x.HdrHasProject ? 1 : -1;
                    }
                }

                // String.CompareTo gives a culture-sensitive order; a null x.Name throws, while a
                // null y.Name makes x sort after y.
                return x.Name.CompareTo(y.Name);
            }

            // The modes differ here, so their ranks differ and the result is -1 exactly when x's
            // mode ranks lower, e.g. ImageMode (0) against PhysicalSkyMode (1) gives -1.
            return _backgroundOrder[x.BackgroundMode] <= _backgroundOrder[y.BackgroundMode] ? -1 : 1;
        }

        private int CompareBackgroundPlateViewModel(BackgroundPlateViewModel x, BackgroundPlateViewModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            return x.Name.CompareTo(y.Name);
        }

        private int CompareLightViewModel(LightViewModel x, LightViewModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            if (x.LightType == y.LightType)
            {
                return x.Name.CompareTo(y.Name);
            }

            // A light type missing from LightTypeModes has no rank, so the lookup throws.
            return _lightOrder[x.LightType] <= _lightOrder[y.LightType] ? -1 : 1;
        }
    }
}
