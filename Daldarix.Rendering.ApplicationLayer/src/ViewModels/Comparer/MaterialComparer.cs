/*
 * Orders material-like view models for sorted lists: first by view model class (plain materials,
 * then generic materials, then decals), then by a rule specific to each class, and finally by
 * name. Both lookup tables are built once in the constructor and only read afterwards. A
 * descending SortOrder negates the final result.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Comparer
{
    public class MaterialComparer : IBaseComparer, IComparer
    {
        private readonly Dictionary<System.Type, int> _typeOrder;
        private readonly Dictionary<string, int> _materialOrder;

        public MaterialComparer()
        {
            // Rank of each supported class; comparing two different classes where either is
            // missing here throws KeyNotFoundException, and subclasses do not match because
            // GetType returns the exact type.
            _typeOrder = new Dictionary<System.Type, int>
                {
                    { typeof (MaterialViewModel), 0 },
                    { typeof (GenericMaterialViewModel), 1 },
                    { typeof (DecalViewModel), 2 }
                };

            _materialOrder = new Dictionary<string, int>();
            // Material types rank by their position in this list; a repeated type name would make
            // Add throw during construction.
            List<MaterialType> materialTypes = new List<MaterialType>(MaterialViewModel.GetAllMaterialTypes());
            for (int i = 0; i < materialTypes.Count; ++i)
            {
                _materialOrder.Add(materialTypes[i].Name, i);
            }

            SortOrder = ListSortDirection.Ascending;
        }

        public ListSortDirection SortOrder { get; set; }

        public int Compare(object x, object y)
        {
            int compareResult = CompareHelper((IBaseDataModelViewModel) x, (IBaseDataModelViewModel) y);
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
                // Example: a MaterialViewModel (0) against a DecalViewModel (2) gives -1 when
                // ascending, so plain materials come first.
                return _typeOrder[xType] <= _typeOrder[yType] ? -1 : 1;
            }

            if (xType == typeof (MaterialViewModel))
            {
                return CompareMaterialViewModel((MaterialViewModel)x, (MaterialViewModel)y);
            }

            if (xType == typeof (GenericMaterialViewModel))
            {
                return CompareGenericMaterialViewModel((GenericMaterialViewModel)x, (GenericMaterialViewModel)y);
            }

            if (xType == typeof (DecalViewModel))
            {
                return CompareDecalViewModel((DecalViewModel)x, (DecalViewModel)y);
            }
            
            // Two items of the same class that is none of the three listed are treated as equal.
            return 0;
        }

        private int CompareMaterialViewModel(MaterialViewModel x, MaterialViewModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            // Same material type falls back to name; otherwise the type with the earlier position
            // in the material type list sorts first.
            if (x.MaterialType.Name == y.MaterialType.Name)
            {
                return x.Name.CompareTo(y.Name);
            }

            return _materialOrder[x.MaterialType.Name] <= _materialOrder[y.MaterialType.Name] ? -1 : 1;
        }

        private int CompareGenericMaterialViewModel(GenericMaterialViewModel x, GenericMaterialViewModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            GenericMdlMaterial xMaterial = x.DataModel.Material as GenericMdlMaterial;
            GenericMdlMaterial yMaterial = y.DataModel.Material as GenericMdlMaterial;

            // Items whose underlying material is not a GenericMdlMaterial compare equal to
            // everything in this branch.
            if (xMaterial == null || yMaterial == null)
            {
                return 0;
            }

            if (xMaterial.MdlMaterialDataBaseName == yMaterial.MdlMaterialDataBaseName)
            {
                return x.Name.CompareTo(y.Name);
            }

            // Groups by database name using culture-aware string comparison, then by view model
            // name within a group.
            return xMaterial.MdlMaterialDataBaseName.CompareTo(yMaterial.MdlMaterialDataBaseName);
        }

        private int CompareDecalViewModel(DecalViewModel x, DecalViewModel y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            if (x.IsVideoTexture == y.IsVideoTexture)
            {
                return x.Name.CompareTo(y.Name);
            }

            // Non-video decals sort before video-texture decals.
            return x.IsVideoTexture ? 1 : -1;
        }
    }
}
