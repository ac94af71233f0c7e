/*
 * Base mesh handle that adds a portion selector, defaulting to Entirety, and a GUID remapping hook
 * that does nothing here. The XmlInclude attributes let an XmlSerializer for MeshHandle accept the
 * imported and procedural subclasses.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;

    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Common.Interfaces.Draw;

    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(ImportedMeshHandle))]
    [System.Xml.Serialization.XmlInclude(typeof(ProceduralMeshHandle))]
    public class MeshHandle : AssetHandle
    {
        #region Public Properties

        public MeshOperator.PortionType Portion
        {
            get { return portion; }
            set { portion = value; }
        }

        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// Empty in the base class; subclasses may override it to swap references from oldGuid to
        /// newGuid.
        /// </summary>
        public virtual void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        { }

        #endregion Public Functions

        #region Private Variables

        /// <summary>
        /// New handles default to the Entirety portion.
        /// </summary>
        private MeshOperator.PortionType portion = MeshOperator.PortionType.Entirety;

        #endregion
    }

    /// <summary>
    /// Adds no members of its own beyond MeshHandle.
    /// </summary>
    [Serializable]
    public class PackagedMeshHandle : MeshHandle
    {
    }
}
