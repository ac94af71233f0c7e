using System;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
	/// <summary>
	/// This class holds a reference to a single static instance of a mesh
	/// </summary>
	[Serializable]
	public class MeshInstanceInfo
	{
		#region Public Constructors
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
		public MeshInstanceInfo(IMesh mesh)
		{
			// This constructor always builds an instance without symmetry, and SymmetryPlane keeps
			// its default value.
			Mesh = mesh;
			UsesSymmetry = false;
		}

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="symmetryPlane">The symmetry plane.</param>
        public MeshInstanceInfo(IMesh mesh, Plane symmetryPlane)
		{
			Mesh = mesh;
			// SymmetryPlane is only meaningful when UsesSymmetry is true, and only this
			// constructor sets both.
			UsesSymmetry = true;
			SymmetryPlane = symmetryPlane;
		}
		#endregion

        #region Public Properties
        /// <summary>
        /// Gets the mesh.
        /// </summary>
        /// <value>The mesh.</value>
        public IMesh Mesh { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [uses symmetry].
        /// </summary>
        /// <value><c>true</c> if [uses symmetry]; otherwise, <c>false</c>.</value>
        public bool UsesSymmetry { get; private set; }

        /// <summary>
        /// Gets the symmetry plane.
        /// </summary>
        /// <value>The symmetry plane.</value>
		public Plane SymmetryPlane { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is mesh closed].
        /// </summary>
        /// <value><c>true</c> if [is mesh closed]; otherwise, <c>false</c>.</value>
        public bool IsMeshClosed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is mesh planar].
        /// </summary>
        /// <value><c>true</c> if [is mesh planar]; otherwise, <c>false</c>.</value>
        public bool IsMeshPlanar { get; set; }

        /// <summary>
        /// Gets or sets the mesh plane.
        /// </summary>
        /// <value>The mesh plane.</value>
        public Plane MeshPlane { get; set; }

        #endregion
    }
}
