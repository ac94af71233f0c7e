/*
 * Holds at most one inventory material as an in-memory clipboard, which later paste checks and
 * paste calls read back. Each copy call overwrites the stored reference, and the two copy entry
 * points share that one field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Framework;

// ReSharper disable once CheckNamespace
namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class BaseNodeClipboardProxy
    {
        public Guid Guid { get; set; }
        public Guid ProjectNodeGuid { get; set; }
    }

    public class ClipboardManager : IClipboardManager
    {
        /// <summary>
        /// The single clipboard slot. A null value means there is nothing to paste.
        /// </summary>
        private IInventoryMaterialDataModel _material;

        public void CopyMaterialToClipboard(IInventoryMaterialDataModel copyMaterial)
        {
            _material = copyMaterial;
        }


        /// <summary>
        /// Materials that appear directly in the list come first, followed by the non-null
        /// materials of part instances, and only the first one is kept. For example, [part(mat A),
        /// material B] stores B. A list with no match stores null, which clears any earlier copy.
        /// </summary>
        public void CopyDataModelsToClipboard(IList<IBaseDataModel> dataModels)
        {   // Currently we only copy materials, so look for a material in our set, or the material of a PartInstanceDataModel
            _material = dataModels.Where( datamodel => datamodel is IInventoryMaterialDataModel).Select( datamodel => (IInventoryMaterialDataModel)datamodel).Concat ( dataModels.Where(datamodel => (datamodel is IPartInstanceDataModel)).Where( datamodel => ((IPartInstanceDataModel)datamodel).Material!=null).Select( datamodel => ((IPartInstanceDataModel)datamodel).Material)).FirstOrDefault();
        }

        public bool CanPasteMaterialFromClipboard()
        {
            return (_material != null );
        }

        public IInventoryMaterialDataModel GetMaterialFromClipboard()
        {
            return _material;

        }
    }
}
