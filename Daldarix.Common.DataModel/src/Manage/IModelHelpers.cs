/*
 * Declares model geometry helpers. Most return axis-aligned or oriented bounding boxes, in model
 * or world space, for model, pattern and part instances, model sets and meshes. Others create
 * inventory parts from mesh construction info and merge model instances into a named model in a
 * model set. The rest save a part mesh and fetch a part's mesh wrapper.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IModelHelpers
    {
        float TurntableBufferPercentage { get; }

        List<IInventoryPartDataModel> CreateInventoryParts(string name, IEnumerable<MeshConstructionInfo> meshHandlesAndSettings);
        AxisAlignedBoundingBox GetModelModelSpaceBoundingBox(IModelInstanceDataModel modelInstance);
        OrientedBox GetModelInstanceWorldSpaceBoundingBox(IModelInstanceDataModel modelInstance);
        OrientedBox GetPatternInstanceWorldSpaceBoundingBox(IPatternInstanceDm patternInstance);
        /// <summary>
        /// skippableChildJointTypes is optional and defaults to null.
        /// </summary>
        OrientedBox GetPartInstanceWorldSpaceBoundingBox(IPartInstanceDataModel partInstance, JointTypes[] skippableChildJointTypes = null);
        /// <summary>
        /// T is unconstrained, so any instance kind can be passed to get its world-space oriented
        /// box.
        /// </summary>
        OrientedBox GetInstanceWorldSpaceBoundingBox<T>(T instance);
        AxisAlignedBoundingBox Get3DWorldModelAxisBoundingBox(IModelInstanceDataModel modelInstance);
        OrientedBox Get3DWorldSpaceModelBoundingBox(IModelInstanceDataModel modelInstance);
        OrientedBox Get3DWorldSpacePartBoundingBox(IPartInstanceDataModel partInstance);
        AxisAlignedBoundingBox GetJointBoundingBoxInModelSpace(IPartInstanceDataModel partGroup, bool includeFirstDescendants, bool includeAllDescendants);

        /// <summary>
        /// Returns an axis-aligned box for mesh under the transform mat.
        /// </summary>
        AxisAlignedBoundingBox Compute3DBoundingBox(IMesh mesh, Common.Base.Types.Matrix34 mat);
        bool MergeModelsByInstances(IList<IModelInstanceDataModel> modelInstances, string newModelName, IModelSetDataModel modelSet);
        void SavePartMesh(IPartInstanceDataModel part, string filename);

        IMeshWrapper GetMeshAssetOfPart(IInventoryPartDataModel part);

        /// <summary>
        /// Computes one model-space box over a sequence of parts, with optional joint types to
        /// skip.
        /// </summary>
        AxisAlignedBoundingBox GetModelSpaceBoundingBoxOfParts(IEnumerable<IPartInstanceDataModel> parts, JointTypes[] skippableJointTypes = null);

        AxisAlignedBoundingBox GetModelSetBoundingBox(IModelSetDataModel modelSet);
    }
}
