using System;
using System.Collections.Generic;
using Daldarix.Common.Base;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// Represents an ordered queue of IDrawableNodes (and sublists) to be drawn into a drawing context during a specific draw pass.
    /// </summary>
    public interface IDrawList : IDisposable
    {
        /// <summary>
        /// If true build a color hash during prepareguidhash. Used for lookup existing objects while matching.
        /// </summary>
        bool BuildPickingColorHash { get; set; }

        /// <summary>
        /// Gets the number of total objects in the draw list - not including subsequent subnode objects
        /// </summary>
        int NumberOfTotalObjects { get; }

        /// <summary>
        /// Gets all the IDrawableSubLists associated with this IDrawList
        /// </summary>
        IEnumerable<IDrawableSubList> Lists { get; }

        /// <summary>
        /// Gets the sorted version of the IDrawableSubLists
        /// </summary>
        IEnumerable<IDrawableSubList> SortedLists { get; }

        /// <summary>
        /// Gets the compute executors to be executed before this drawlist is drawn.
        /// </summary>
        IEnumerable<IComputeExecutor> ComputeExecutors { get; }

        /// <summary>
        /// Adds a new DrawableNode with the specified Id, Material, and MeshKitComponent to this Lists DefaultDrawableCollection.
        /// </summary>
        /// <param name="material">Material to render with.</param>
        /// <param name="mesh">Mesh to render.</param>
        /// <param name="worldMat">World space transformation for this mesh.</param>
        IDrawableSubListEntry AddDrawable( UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat );

        /// <summary>
        /// Adds a new DrawableNode with the specified Id, Material, and MeshKitComponent to this Lists DefaultDrawableCollection.
        /// </summary>
        /// <param name="material">Material to render with.</param>
        /// <param name="mesh">Mesh to render.</param>
        /// <param name="worldMat">World space transformation for this mesh.</param>
        /// <param name="pickGuid">Overrides the pick guid used for this instance.</param>
        IDrawableSubListEntry AddDrawable( UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickGuid );

        /// <summary>
        /// Adds a new DrawableNode with the specified Id, Material, and MeshKitComponent to this Lists DefaultDrawableCollection.
        /// </summary>
        /// <param name="material">Material to render with.</param>
        /// <param name="mesh">Mesh to render.</param>
        /// <param name="worldMat">World space transformation for this mesh.</param>
        /// <param name="textures">The textureMappings to be associated with this mesh. Should cover all of the mesh's textureMappingIds and no more.</param>
        /// <param name="pickGuid">Overrides the pick guid used for this instance.</param>
        IDrawableSubListEntry AddDrawable( UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickGuid, TextureUsageSet textures );

        /// <summary>
        /// Adds a new DrawableNode with the specified Id, Material, and MeshKitComponent to this Lists DefaultDrawableCollection.
        /// </summary>
        /// <param name="material">Material to render with.</param>
        /// <param name="mesh">Mesh to render.</param>
        /// <param name="worldMat">World space transformation for this mesh.</param>
        /// <param name="textures">The textureMappings to be associated with this mesh. Should cover all of the mesh's textureMappingIds and no more.</param>
        /// <param name="pickGuid">Overrides the pick guid used for this instance.</param>
        /// <param name="useLocalLighting">true to use local lighting.</param>
        /// <param name="environmentMapSource">The environment map source.</param>
        /// <param name="partGuid">The part identifier.</param>
        IDrawableSubListEntry AddDrawable( UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickGuid, TextureUsageSet textures,
            bool useLocalLighting, Guid environmentMapSource, Guid partGuid);

        /// <summary>
        /// Adds a new DrawableNode with the specified Id, Material, and MeshKitComponent to this Lists DefaultDrawableCollection.
        /// </summary>
        /// <param name="material">Material to render with.</param>
        /// <param name="mesh">Mesh to render.</param>
        /// <param name="worldMat">World space transformation for this mesh.</param>
        /// <param name="textures">The textureMappings to be associated with this mesh. Should cover all of the mesh's textureMappingIds and no more.</param>
        /// <param name="pickGuid">Overrides the pick guid used for this instance.</param>
        /// <param name="useLocalLighting">true to use local lighting.</param>
        /// <param name="environmentMapSource">The environment map source.</param>
        /// <param name="partGuid">The part identifier.</param>
        /// <param name="drawState">State of the draw.</param>
        /// <returns></returns>
        IDrawableSubListEntry AddDrawable( UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickGuid, TextureUsageSet textures,
            bool useLocalLighting, Guid environmentMapSource, Guid partGuid, DrawState drawState);

        /// <summary>
        /// Adds a new DrawableNode with the specified Id, Material, and MeshKitComponent to this Lists DefaultDrawableCollection.
        /// </summary>
        /// <param name="material">Material to render with.</param>
        /// <param name="mesh">Mesh to render.</param>
        /// <param name="worldMat">World space transformation for this mesh.</param>
        /// <param name="textures">The textureMappings to be associated with this mesh. Should cover all of the mesh's textureMappingIds and no more.</param>
        /// <param name="pickGuid">Overrides the pick guid used for this instance.</param>
        /// <param name="useLocalLighting">true to use local lighting.</param>
        /// <param name="environmentMapSource">The environment map source.</param>
        /// <param name="partGuid">The part identifier.</param>
        /// <param name="drawState">State of the draw.</param>
        /// <param name="sublistCategory">The target drawable sub list category.</param>
        /// <returns></returns>
        IDrawableSubListEntry AddDrawable( UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickGuid, TextureUsageSet textures,
            bool useLocalLighting, Guid environmentMapSource, Guid partGuid, DrawState drawState, DrawableSubListCategory sublistCategory);

        /// <summary>
        /// Adds a new DrawableNode with the specified Id, Material, and MeshKitComponent to this Lists DefaultDrawableCollection.
        /// </summary>
        /// <param name="material">Material to render with.</param>
        /// <param name="mesh">Mesh to render.</param>
        /// <param name="worldMat">World space transformation for this mesh.</param>
        /// <param name="textures">The textureMappings to be associated with this mesh. Should cover all of the mesh's textureMappingIds and no more.</param>
        /// <param name="pickGuid">Overrides the pick guid used for this instance.</param>
        /// <param name="useLocalLighting">true to use local lighting.</param>
        /// <param name="environmentMapSource">The environment map source.</param>
        /// <param name="partGuid">The part identifier.</param>
        /// <param name="drawState">State of the draw.</param>
        /// <param name="bakeData">Information about this drawable used for geometry baking techniques.</param>
        /// <returns></returns>
        IDrawableSubListEntry AddDrawable( UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickGuid, TextureUsageSet textures,
            bool useLocalLighting, Guid environmentMapSource, Guid partGuid, DrawState drawState, DrawableBakeData bakeData );

        /// <summary>
        /// Adds a new DrawableNode with the specified Id, Material, and MeshKitComponent to this Lists DefaultDrawableCollection.
        /// </summary>
        /// <param name="material">Material to render with.</param>
        /// <param name="mesh">Mesh to render.</param>
        /// <param name="worldMat">World space transformation for this mesh.</param>
        /// <param name="textures">The textureMappings to be associated with this mesh. Should cover all of the mesh's textureMappingIds and no more.</param>
        /// <param name="pickGuid">Overrides the pick guid used for this instance.</param>
        /// <param name="useLocalLighting">true to use local lighting.</param>
        /// <param name="environmentMapSource">The environment map source.</param>
        /// <param name="partGuid">The part identifier.</param>
        /// <param name="drawState">State of the draw.</param>
        /// <param name="sublistCategory">The target drawable sub list category.</param>
        /// <param name="bakeData">Information about this drawable used for geometry baking techniques.</param>
        /// <returns></returns>
        IDrawableSubListEntry AddDrawable( UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickGuid, TextureUsageSet textures,
            bool useLocalLighting, Guid environmentMapSource, Guid partGuid, DrawState drawState, DrawableSubListCategory sublistCategory, DrawableBakeData bakeData );

        /// <summary>
        /// Adds the specified IDrawable to this Lists DefaultDrawableCollection.
        /// </summary>
        /// <param name="drawable">A IDrawable</param>
        /// <param name="pickGuid">Overrides the pick guid used for this instance.</param>
        /// <param name="targetSubListCategory">The target sub list category</param>
        IDrawableSubListEntry AddDrawable( IDrawable drawable, IPickable pickGuid, DrawableSubListCategory targetSubListCategory );

        /// <summary>
        /// Adds a <see cref="IComputeExecutor"/>.
        /// </summary>
        void AddComputeExecutor(IComputeExecutor compute);

        /// <summary>
        /// Removes all drawables in the provided sublist category
        /// </summary>
        /// <param name="drawableSubListCategory"></param>
        void ClearObjectsIn(DrawableSubListCategory drawableSubListCategory);

        /// <summary>
        /// Find the sub list matching the provided category if there is one, otherwise create it.
        /// </summary>
        /// <param name="sublistCategory"></param>
        IDrawableSubList FindOrCreateSubList( DrawableSubListCategory sublistCategory );

        /// <summary>
        /// Generate the overall bounding box of this drawlist - not including(see below) the environment bounding box
        /// </summary>
        AxisAlignedBoundingBox GenerateOverallBoundingBox();

        /// <summary>
        /// Generate the overall bounding box of this drawlist - specify whether it should include the environment bounding box
        /// </summary>
        /// <param name="includeEnvironment">When true the bounding box of the environment should be includes in the bounding box</param>
        AxisAlignedBoundingBox GenerateOverallBoundingBox( bool includeEnvironment );

        /// <summary>
        /// Generate the overall bounding sphere of this drawlist - not including(see below) the environment bounding box
        /// </summary>
        BoundingSphere GenerateOverallBoundingSphere();

        /// <summary>
        /// Generate the overall bounding box of this drawlist - specify whether it should include the environment bounding box
        /// </summary>
        /// <param name="includeEnvironment">When true the bounding box of the environment should be includes in the bounding box</param>
        BoundingSphere GenerateOverallBoundingSphere(bool includeEnvironment );

        /// <summary>
        /// Builds the internal object hash of PickGuids
        /// </summary>
        void PrepareGuidHash();

        /// <summary>
        /// Attempts to look up an already assigned object reference candidate from color.
        /// </summary>
        IPickable LookupGuidHash( Color4 c );

        /// <summary>
        /// Copies all drawables from this drawlist to the provided target drawlist
        /// </summary>
        /// <param name="drawList"></param>
        void CopyDrawablesInto(IDrawList drawList);

        /// <summary>
        /// Clears all the drawables from this drawlist
        /// </summary>
        void ClearObjects();
        /// <summary>
        /// Gets the number of total primitives
        /// </summary>
        int GenerateTotalPrimitiveCount();

        /// <summary>
        /// Remove all nodes which are not from parts (and not world parts attached to LorbeTraVisAssets). This is useful to shrink the drawlist to a reduced
        /// number of drawable nodes which need additional passes because they are part of parts.
        /// </summary>
        void RemoveAllNonPartsFromDrawList();
    }
}
