using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.SceneExportUtility;

public static class TransformationDataUtility
{
    public static Matrix34 CalculateLocalTransformationMatrix(LocalTransformationData transformationData)
    {
        // A null transform yields identity, and only the default value of the inheritable matrix
        // is used.
        return transformationData is null
            ? Matrix34.Identity
            : transformationData.InheritableTransformationMatrix.DefaultValue;
    }

    public static Matrix34 CalculateMeshOffsetMatrix(LocalTransformationData transformationData)
    {
        return transformationData is null ? Matrix34.Identity : transformationData.MeshOffsetMatrix;
    }

    /// <summary>
    ///     Calculates the transformation matrix that should be applied to the given scene node's mesh data.
    /// </summary>
    /// <param name="sceneNode">The scene node whose mesh needs transformation</param>
    /// <param name="sceneProvider">The scene provider to fetch data from</param>
    /// <returns>The matrix that should be applied to transform the node's mesh</returns>
    public static Matrix34 CalculateMeshAdjustmentMatrix(SceneNode sceneNode, ISceneProvider sceneProvider)
    {
        var nodeData = sceneProvider.FetchData(sceneNode);
        if (nodeData is null)
        {
            return Matrix34.Identity;
        }

        // The mesh offset is multiplied on the right of the node's world matrix. A node without
        // fetched data gets identity rather than its ancestors' transform.
        return CalculateGlobalTransformationMatrix(sceneNode, sceneProvider)
               * CalculateMeshOffsetMatrix(nodeData.LocalTransformationData);
    }

    public static Matrix34 CalculateGlobalTransformationMatrix(SceneNode sceneNode, ISceneProvider sceneProvider)
    {
        var nodeData = sceneProvider.FetchData(sceneNode);
        var localTransform = nodeData is not null
            ? CalculateLocalTransformationMatrix(nodeData.LocalTransformationData)
            : Matrix34.Identity;
        // Recurses once per ancestor, fetching each ancestor's data again. A root node, or a node
        // with no data, contributes identity.
        var parentTransform = sceneNode.Parent is not null
            ? CalculateGlobalTransformationMatrix(sceneNode.Parent, sceneProvider)
            : Matrix34.Identity;
        // Local is on the left and parent on the right, so each ancestor's transform is applied
        // after the node's own. Swapping the operands changes the result whenever the matrices
        // don't commute.
        return localTransform * parentTransform;
    }
}
