using System;
using System.Collections.Generic;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Graphics.Geometry;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// represents a set of properties that can alter the appearance and look of a mesh
    /// </summary>
    public interface IMeshSettings : ICloneable
    {
        /// <summary> 
        /// operation involves projecting original mesh onto best-fit-plane
        /// </summary>
        bool ForcePlanar { get; set; }
        /// <summary>
        /// get or sets a specific custom plane 
        /// </summary>
        Plane ForcedPlane { get; set; }
        /// <summary>
        /// if true, planarity of the mesh is ignored and the texture coordinates will be
        /// generated as planar orthogonal. this means that various texture coordinate mappings
        /// will behave as if the mesh was planar.
        /// </summary>
        bool IgnoreSourceMeshPlanarity { get; set; }

        /// <summary>
        /// use this to override symmetry values
        /// </summary>
        bool ForceSymmetry { get; set; }

        /// <summary>
        /// set this with ForceSymmetry to false to generate around a custom plane
        /// </summary>
        Plane ForcedSymmetricPlane { get; set; }


        /// <summary>
        /// texture coordinate mapping for the settings
        /// </summary>
        ITextureCoordinateMappingSet ITextureCoordinateMappingSet { get; set; }

        /// <summary>
        /// list of UvSets, describing how to organize UV maps into texture atlases
        /// </summary>
        List<UvSet> UvSets { get; }

        /// <summary>
        /// describes which UvSet is being used
        /// </summary>
        int CurrentUvSetIndex { get; }
    }
}
