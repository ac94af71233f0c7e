/*
 * Wraps a MeshConstructionInfo and a ModelDrawState for a mesh part, raising a change notification
 * from each property setter. MeshOperations, MeshSettings and AssetHandle hold no state of their
 * own: they read and write the matching members of the current MeshConstructionInfo, so replacing
 * that object also changes what they return. Clone copies both held objects and the mesh handle so
 * the copy can be edited on its own.
 */
using System;
using System.Reflection;

using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Project.Nodes;

using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
#pragma warning disable 618
    [Obfuscation(Exclude = true)]
#pragma warning restore 618
    public class InventoryPartDataModel : BaseDataModel, IInventoryPartDataModel, IAssetHandleDataModel
    {
        /// <summary>
        /// Starts non-null and its setter rejects null, which the pass-through properties below
        /// rely on when they read through it.
        /// </summary>
        private MeshConstructionInfo meshConstructionInfo = new MeshConstructionInfo();
        public MeshConstructionInfo MeshConstructionInfo
        {
            get { return meshConstructionInfo; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                meshConstructionInfo = value;

                RaiseThisPropertyChanged("MeshConstructionInfo");
            }
        }
        public MeshOperations MeshOperations
        {
            get { return meshConstructionInfo.MeshOperations; }
            set
            {
                meshConstructionInfo.MeshOperations = value;

                RaiseThisPropertyChanged("MeshOperations");
            }
        }
        public MeshSettings MeshSettings
        {
            get { return meshConstructionInfo.MeshSettings; }
            set
            {
                meshConstructionInfo.MeshSettings = value;

                RaiseThisPropertyChanged("MeshSettings");
            }
        }
        public IAssetHandle AssetHandle
        {
            get { return meshConstructionInfo.MeshHandle; }
            set
            {
                // Any handle that is not a MeshHandle throws InvalidCastException here; null
                // passes the cast and is stored.
                meshConstructionInfo.MeshHandle = (MeshHandle) value;
                RaiseThisPropertyChanged("AssetHandle");
            }
        }

        private ModelDrawState modelDrawState = new ModelDrawState();
        public ModelDrawState ModelDrawState
        {
            get { return modelDrawState; }
            set
            {
                modelDrawState = value;
                RaiseThisPropertyChanged("ModelDrawState");
            }
        }

        public override object Clone(bool replaceGuid)
        {
            // After base.Clone, each held object is replaced with its own clone, so edits to the
            // copy's mesh data or draw state don't reach this instance.
            var result = (InventoryPartDataModel) base.Clone(replaceGuid);
            if (meshConstructionInfo != null)
            {
                result.meshConstructionInfo = (MeshConstructionInfo) meshConstructionInfo.Clone();
                if (result.MeshConstructionInfo.MeshHandle != null)
                {
                    // replaceGuid is passed on so the handle follows the same identifier choice as
                    // the data model itself.
                    result.meshConstructionInfo.MeshHandle = (MeshHandle) meshConstructionInfo.MeshHandle.Clone(replaceGuid);
                }
            }
            if (modelDrawState != null)
            {
                result.modelDrawState = (ModelDrawState) modelDrawState.Clone();
            }

            return result;
        }
    }
}
