using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Represents mesh geometry visitory settings.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MeshSettings : IMeshSettings, ICloneable
    {
        #region Member Variables

        /// <summary>
        /// Specifies which UvSets to use as a mapping from a surface
        /// </summary>
        public List<UvSet> UvSets { get; set; } = new List<UvSet>();

        private ITextureCoordinateMappingSet textureCoordinateMappingSet = new TextureCoordinateMappingSet();

        private bool forcePlanar = false;

        private Plane forcedPlane = new Plane();

        private bool forceSymmetry = false;

        private Plane forcedSymmetricPlane = new Plane();

        private bool ignoreSourceMeshPlanarity;

        #endregion

        #region Properties

        /// <summary>
        /// Provides read/write access to the settings used as a mapping of BRDF variables to faces (vertices.)
        /// </summary>
        [XmlIgnore]
        public ITextureCoordinateMappingSet ITextureCoordinateMappingSet
        {
            get { return textureCoordinateMappingSet; }
            set { textureCoordinateMappingSet = value; }
        }

        /// <summary>
        /// Provides read/write access to the settings used as a mapping of BRDF variables to faces (vertices).
        /// </summary>
        public TextureCoordinateMappingSet TextureCoordinateMappingSet
        {
            // This cast throws if the value was set through the interface property to a different
            // ITextureCoordinateMappingSet implementation.
            get { return (TextureCoordinateMappingSet)textureCoordinateMappingSet; }
            set { textureCoordinateMappingSet = value; }
        }

        /// <summary>
        /// Provides read/write access to the index of UV set being displayed/interpolated
        /// </summary>
        public int CurrentUvSetIndex { get; set; }

        /// <summary>
        /// Provides read/write access to the max edge length of a triangle in the mesh.
        /// </summary>
        public float? MaxMeshEdgeLength { get; set; }

        /// <summary>
        /// Provides read/write access to a value indicating whether the mesh should be forced planar.
        /// </summary>
        public bool ForcePlanar
        {
            get { return forcePlanar; }
            set
            {
                forcePlanar = value;
            }
        }

        /// <summary>
        /// Provides read/write access to the plane that the mesh should be forced to when the ForcePlanar flag is true.
        /// </summary>
        public Plane ForcedPlane
        {
            get { return forcedPlane; }
            set { forcedPlane = value; }
        }

        /// <summary>
        /// Provides read/write access to a value indicating whether the mesh is to be forced symmetric or not.
        /// </summary>
        public bool ForceSymmetry
        {
          get { return forceSymmetry; }
          set { forceSymmetry = value; }
        }

        /// <summary>
        /// Provides read/write access to the plane that the mesh should be forced to when the ForceSymmetry flag is true.
        /// </summary>
        public Plane ForcedSymmetricPlane
        {
          get { return forcedSymmetricPlane; }
          set { forcedSymmetricPlane = value; }
        }

        /// <summary>
        /// If the source mesh is already known to be planar, then set this flag to true, otherwise the mesh probably won't be treated as a planar mesh.
        /// </summary>
        public bool IgnoreSourceMeshPlanarity
        {
          get { return ignoreSourceMeshPlanarity; }
          set { ignoreSourceMeshPlanarity = value; }
        }

        #endregion

        public object Clone()
        {
            var clone = new MeshSettings();

            if (textureCoordinateMappingSet != null)
                clone.textureCoordinateMappingSet = (TextureCoordinateMappingSet)textureCoordinateMappingSet.Clone();

            foreach (var u in UvSets) 
                clone.UvSets.Add((UvSet) u.Clone());

            clone.CurrentUvSetIndex = CurrentUvSetIndex;
            clone.forcePlanar = forcePlanar;
            clone.ignoreSourceMeshPlanarity = ignoreSourceMeshPlanarity;
            // Plane is assigned directly, so it is shared with the clone if Plane is a reference
            // type.
            clone.forcedPlane = forcedPlane;
            clone.forceSymmetry = forceSymmetry;
            clone.forcedSymmetricPlane = forcedSymmetricPlane;
            clone.MaxMeshEdgeLength = MaxMeshEdgeLength;
            return clone;
        }
    }
}
