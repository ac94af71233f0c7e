/*
 * Mesh handle for generated geometry, described by a mesh type and a data object; cloning gives
 * the copy its own data instance.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Common.Interfaces.Draw;
    
    [Serializable]
    public class ProceduralMeshHandle : MeshHandle
    {
        #region Public Properties

        public ProceduralMeshHandle()
        { }

        
        /// <summary>
        /// Stores both values as given; the data may be any implementation of the interface.
        /// </summary>
        public ProceduralMeshHandle(ProceduralMeshType t, IProceduralMeshData d)
        {
            proceduralMeshType = t;
            proceduralMeshData = d;
        }
        public ProceduralMeshType ProceduralMeshType
        {
            get { return proceduralMeshType; }
            set { proceduralMeshType = value; }
        }

        public ProceduralMeshData ProceduralMeshData
        {
            get
            {
                // Casts the stored interface to the concrete class, so data of any other
                // implementation type throws InvalidCastException here.
                return (ProceduralMeshData)proceduralMeshData;
            }
            set
            {
                proceduralMeshData = value;
            }
        }

        #endregion Public Properties

        #region Overrides of Object

        public override string ToString()
        {
            // Shows the mesh type's enum name in parentheses.
            return "Procedural Mesh (" + proceduralMeshType.ToString() + ")";
        }
        public override AssetHandle Clone(bool changeHandleGuid)
        {
            // Create copy
            ProceduralMeshHandle newAsset = (ProceduralMeshHandle)base.Clone(changeHandleGuid);

            // Copy local properties which can't be shared.
            if (proceduralMeshData != null)
            {
                // The data must implement ICloneable; it is replaced by its clone so that editing
                // one handle's data does not change the other's.
                newAsset.proceduralMeshData = (IProceduralMeshData)((ICloneable)proceduralMeshData).Clone();
            }

            return newAsset;
        }
        #endregion Overrides of Object

        #region Private Variables

        private ProceduralMeshType proceduralMeshType;
        private IProceduralMeshData proceduralMeshData;

        #endregion Private Variables

    }
}
