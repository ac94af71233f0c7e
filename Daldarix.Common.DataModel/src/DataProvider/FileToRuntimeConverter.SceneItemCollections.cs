/*
 * Builds runtime data model collections for scene items from the node table of fileSubtree. Each
 * method scans every node in the table, keeps those of one node type that sit under a given parent
 * Guid, hands each match's Guid to the matching single-node converter, and drops converters' null
 * results. The queries are deferred, so the table is read and the converters run only when a
 * caller enumerates the result, and again on every enumeration. Result order follows the table's
 * value order.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Project.Nodes;
using Daldarix.Common.Project.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.DataModel.DataProvider
{
    public partial class FileToRuntimeConverter
    {
        // Converts LightNode to LightDataModel 
        private IEnumerable<LightDataModel> ConvertLights(Guid lightSetNodeId)
        {
            // The type test comes before the parent check, so ParentNode is only read for light
            // nodes; only direct children of the light set count, not deeper descendants.
            return fileSubtree.NodeTable.Values.Where((node) => node is LightNode && node.ParentNode.Guid == lightSetNodeId).Select((node) => node as LightNode).Select((lightNode) => ConvertLightNode(lightNode.Guid)).Where((light) => light != null);
        }

        // Converts BackgroundNode to BackgroundDataModel 
        private IEnumerable<BackgroundDataModel> ConvertBackgrounds(Guid sceneNodeId)
        {
            return fileSubtree.NodeTable.Values.Where((node) => node is BackgroundNode && node.ParentNode.Guid == sceneNodeId).Select((node) => node as BackgroundNode).Select((backgroundNode) => ConvertBackgroundNode(backgroundNode.Guid)).Where((background) => background != null);
        }

        // Converts BackgroundPlateNode to BackgroundPlateDataModel 
        private IEnumerable<BackgroundPlateDataModel> ConvertBackgroundPlates(Guid sceneNodeId)
        {
            return fileSubtree.NodeTable.Values.Where((node) => node is BackgroundPlateNode && node.ParentNode.Guid == sceneNodeId).Select((node) => node as BackgroundPlateNode).Select((backgroundPlateNode) => ConvertBackgroundPlateNode(backgroundPlateNode.Guid)).Where((backgroundPlate) => backgroundPlate != null);
        }

        // Converts ForegroundPlateNode to ForegroundPlateDataModel 
        private IEnumerable<ForegroundPlateDataModel> ConvertForegroundPlates(Guid sceneNodeId)
        {
            return fileSubtree.NodeTable.Values.Where((node) => node is ForegroundPlateNode && node.ParentNode.Guid == sceneNodeId).Select((node) => node as ForegroundPlateNode).Select((foregroundPlateNode) => ConvertForegroundPlateNode(foregroundPlateNode.Guid)).Where((foregroundPlate) => foregroundPlate != null);
        }

        // Converts CameraNode to CameraDataModel 
        private IEnumerable<CameraDataModel> ConvertCameras(Guid rootNodeGuid)
        {
            // Unlike the other collections, cameras match at any depth below the root node rather
            // than only as direct children, and the root itself is never included because
            // IsDescendantOf starts from the parent. The root is looked up in the table once for
            // every camera node checked.
            return fileSubtree.NodeTable.Values.Where((node) => node is CameraNode && node.IsDescendantOf(fileSubtree.NodeTable[rootNodeGuid])).Select((node) => node as CameraNode).Select((cameraNode) => ConvertCameraNode(cameraNode.Guid)).Where((camera) => camera != null);
        }

        // Converts AnimationSetNodes to AnimationSetDataModels 
        private IEnumerable<IAnimationSetDataModel> ConvertAnimationSets(Guid worldNodeId)
        {
            // Only animation sets directly under the world node are converted.
            return fileSubtree.NodeTable.Values.Where((node) => node is AnimationSetNode && node.ParentNode.Guid == worldNodeId).Select((node) => node as AnimationSetNode).Select((node) => ConvertAnimationSetNode(node.Guid)).Where((animationSet) => animationSet != null);
        }
    }
}
