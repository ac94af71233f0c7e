/*
 * Represents a mesh part in the project inventory. All mesh data lives in one MeshConstructionInfo
 * object; MeshHandle, MeshOperations and MeshSettings only forward to it and are excluded from
 * XML, so the data is serialized once through MeshConstructionInfo. GUID rewiring is passed on to
 * the mesh handle, and equality compares the construction info and draw state.
 */
namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Reflection;
    using System.Xml.Serialization;
    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.Graphics.Geometry;

    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class InventoryPartNode : InventoryNode
    {
        #region Fields, Methods and Properties
        /// <summary>
        /// Forwards to the shared construction info, so assigning a new MeshConstructionInfo
        /// changes what this and the other forwarding properties return.
        /// </summary>
        [XmlIgnore]
        /// <summary>
        /// Handle to mesh
        /// </summary>
        public MeshHandle MeshHandle
        {
            get { return _meshConstructionInfo.MeshHandle; }
            set { _meshConstructionInfo.MeshHandle = value; }
        }
        [XmlIgnore]
        /// <summary>
        /// MeshOperations
        /// </summary>
        public MeshOperations MeshOperations
        {
            get { return _meshConstructionInfo.MeshOperations; }
            set
            {
                _meshConstructionInfo.MeshOperations = value;
            }
        }
        [XmlIgnore]
        /// <summary>
        /// MeshSettings
        /// </summary>
        public MeshSettings MeshSettings
        {
            get { return _meshConstructionInfo.MeshSettings; }
            set
            {
                _meshConstructionInfo.MeshSettings = value;
            }
        }

        /// <summary>
        /// Rejects null so the forwarding properties, Equals and ChangeGuidReference can
        /// dereference the backing field without checks.
        /// </summary>
        public MeshConstructionInfo MeshConstructionInfo
        {
            get { return _meshConstructionInfo; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Null MeshConstructionInfo not allowed.");
                }
                _meshConstructionInfo = value;
            }
        }
        /// <summary>
        /// Created with the node so the forwarding getters work right after construction.
        /// </summary>
        MeshConstructionInfo _meshConstructionInfo = new MeshConstructionInfo();
        #endregion

        public ModelDrawState ModelDrawState { get; set; }
        #region Constructor
        public InventoryPartNode()
        {
            this.ModelDrawState = new ModelDrawState();
        }
        #endregion
        #region INode Members
        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            // Only the mesh handle holds GUID references here; with no handle the call does
            // nothing.
            if (this._meshConstructionInfo.MeshHandle != null)
                this._meshConstructionInfo.MeshHandle.ChangeGuidReference(oldGuid, newGuid);
        }
        /// <summary>
        /// Equal only when the other object is an InventoryPartNode with equal construction info
        /// and draw state; if this draw state is null, the other's must also be null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is InventoryPartNode))
                return false;
            if (!this.MeshConstructionInfo.Equals((obj as InventoryPartNode).MeshConstructionInfo))
            {
                return false;
            }
            if (this.ModelDrawState == null)
            {
                return (obj as InventoryPartNode).ModelDrawState == null;
            }

            if (!this.ModelDrawState.Equals((obj as InventoryPartNode).ModelDrawState))
                return false;

            return true;

        }
        /// <summary>
        /// XORs the hashes of the mesh handle and draw state, skipping null ones; with both null
        /// the hash is 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;


            if (MeshHandle != null)
                hash = hash ^ MeshHandle.GetHashCode();
            if (ModelDrawState != null)
                hash = hash ^ ModelDrawState.GetHashCode();

            return hash;
        }
        #endregion
    }
}
