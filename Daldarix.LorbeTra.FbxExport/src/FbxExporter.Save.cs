/*
 * Exports a scene provider's node tree to an FBX file through the FBX SDK's native objects. Save
 * resets the per-export state and creates the SDK manager and exporter. It then opens the file,
 * runs a first pass over the tree and adds the nodes under the scene root. The remaining methods
 * fill a node's mesh, camera or transforms. Native objects are reached through pointers, and all
 * of them are released by destroying the manager in Save's finally block.
 */
using System;
using System.IO;
using Daldarix.Common.Base.Maths;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;
using fbxsdk;

namespace Daldarix.LorbeTra.FbxExport
{
    public partial class FbxExporter
    {
        /// <summary>
        /// Builds an FBX scene of the provider's tree and writes it to the file. Throws an
        /// IOException with the SDK's error when the file cannot be written.
        /// </summary>
        public virtual unsafe void Save(string filename, ISceneProvider sceneProvider, ProgressReportDelegate progressReportDelegate)
        {
            // Per-export state is cleared so repeated saves do not carry names, node mappings or
            // camera numbers over; camera numbering restarts at 1.
            usedNodeNames.Clear();
            sceneNodeToFbxNodeIntPtrDictionary.Clear();
            _cameraCount = 0;

            var sdkManager = FbxManager.Create();
            // The exporter is created through the manager, so destroying the manager in the
            // finally block also covers objects created afterwards.
            var exporter = fbxsdk.FbxExporter.Create(sdkManager, ToCString(string.Empty));

            try
            {
                // The file is opened before the scene is built, so a file that cannot be written
                // fails the export early.
                if (!exporter->Initialize(ToCString(filename)))
                {
                    // The message includes the SDK status text of the exporter after the failed
                    // call.
                    throw new IOException(string.Format("Could not export to {0}: {1}", filename, ToDotNetString(exporter->GetStatus()->GetErrorString())));
                }

                // The scene is named after the file without its extension, so "house.fbx" gives
                // "house".
                var scene = FbxScene.Create(sdkManager, ToCString(Path.GetFileNameWithoutExtension(filename)));
                var rootNode = sceneProvider.FetchTree();

                // The first pass walks the whole tree before any node is added under the scene's
                // root node.
                DoFirstPassRecursively(rootNode, sceneProvider, sdkManager);
                AddSceneNodeToFbxSceneRecursively(rootNode, sceneProvider, scene->GetRootNode(), sdkManager, scene);

                if (!exporter->Export(scene))
                {
                    // This throw still runs the finally block, so the SDK objects are destroyed on
                    // failure too.
                    throw new IOException(string.Format("Could not export to {0}: {1}", filename, ToDotNetString(exporter->GetStatus()->GetErrorString())));
                }
            }
            finally
            {
                exporter->Destroy();
                // Destroys every other object the manager created.
                sdkManager->Destroy();
            }

            // KeepAlive keeps this instance reachable until the native calls above have returned.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The mesh's vertices and polygons, and the normals and texture coordinates of its first
        /// geometry layer, become the node's FBX mesh.
        /// </summary>
        private unsafe void SetupMeshData(MeshData meshData, FbxNode* fbxNode, FbxManager* sdkManager, FbxScene* pScene)
        {
            var fbxMesh = FbxMesh.Create(sdkManager, fbxNode->GetName());
            var layerContainer = (FbxLayerContainer*)fbxMesh;

            // The control point count is set first, so SetControlPointAt can fill each slot by
            // vertex index.
            fbxMesh->InitControlPoints(meshData.Vertices.Count);

            for (var i = 0; i < meshData.Vertices.Count; i++)
            {
                var vertex = meshData.Vertices[i];
                fbxMesh->SetControlPointAt(new FbxVector4(vertex.X, vertex.Y, vertex.Z), i);
            }

            // Each polygon's indices go between BeginPolygon and EndPolygon and refer to the
            // control points set above.
            foreach (var polygon in meshData.Polygons)
            {
                fbxMesh->BeginPolygon();

                foreach (var vertexIndex in polygon.VertexIndices)
                {
                    fbxMesh->AddPolygon(vertexIndex);
                }

                fbxMesh->EndPolygon();
            }

            // Only the first geometry layer is exported; with no layers, both normals and texture
            // coordinates are skipped.
            var geometryLayerData = meshData.GeometryLayerData.Count > 0 ? meshData.GeometryLayerData[0] : null;
            var normals = geometryLayerData?.Normals;

            if (normals != null)
            {
                var fbxNormals = FbxLayerElementNormal.Create(layerContainer, ToCString(string.Empty));
                fbxNormals->SetMappingMode(ConvertMappingMode(normals.MappingMode));
                fbxNormals->SetReferenceMode(ConvertReferenceMode(normals.ReferenceMode));

                // Normal values go into the direct array in source order; the index array is
                // filled only when the source supplies indices.
                foreach (var normal in normals.Data)
                {
                    fbxNormals->GetDirectArray()->Add(new FbxVector4(normal.X, normal.Y, normal.Z));
                }

                if (normals.DataIndices != null)
                {
                    foreach (var index in normals.DataIndices)
                    {
                        fbxNormals->GetIndexArray()->Add(index);
                    }
                }

                // Normals and UVs are both attached to the container's default layer.
                GetDefaultLayer(layerContainer)->SetNormals(fbxNormals);
            }

            var textureCoordinates = geometryLayerData?.TextureCoordinates;

            if (textureCoordinates != null)
            {
                var fbxUVs = FbxLayerElementUV.Create(layerContainer, ToCString(string.Empty));
                fbxUVs->SetMappingMode(ConvertMappingMode(textureCoordinates.MappingMode));
                fbxUVs->SetReferenceMode(ConvertReferenceMode(textureCoordinates.ReferenceMode));

                // Only X and Y of each texture coordinate are written.
                foreach (var uv in textureCoordinates.Data)
                {
                    fbxUVs->GetDirectArray()->Add(new FbxVector2(uv.X, uv.Y));
                }

                if (textureCoordinates.DataIndices != null)
                {
                    foreach (var index in textureCoordinates.DataIndices)
                    {
                        fbxUVs->GetIndexArray()->Add(index);
                    }
                }

                GetDefaultLayer(layerContainer)->SetUVs(fbxUVs);
            }

            // The mesh becomes the node's attribute only after its data is complete.
            fbxNode->SetNodeAttribute((FbxNodeAttribute*)fbxMesh);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// A camera without a name is named "Camera" and its number among the exported cameras.
        /// </summary>
        private unsafe void SetupCameraData(CameraData cameraData, FbxNode* fbxNode, FbxManager* sdkManager)
        {
            // The counter also rises for named cameras, so an unnamed second camera is named
            // "Camera2" even when the first camera had a name.
            ++_cameraCount;

            var cameraName = string.IsNullOrEmpty(cameraData.Name) ? "Camera" + _cameraCount : cameraData.Name;
            var fbxCamera = FbxCamera.Create(sdkManager, ToCString(cameraName));

            fbxCamera->ProjectionType.Set(cameraData.IsOrthographic ? FbxCamera.EProjectionType.eOrthogonal : FbxCamera.EProjectionType.ePerspective);
            fbxCamera->Position.Set(ToFbxDouble3(cameraData.EyePoint));
            fbxCamera->InterestPosition.Set(ToFbxDouble3(cameraData.CenterOfInterestPoint));
            fbxCamera->UpVector.Set(ToFbxDouble3(cameraData.UpVector));
            // FBX takes the field of view in degrees.
            fbxCamera->FieldOfViewY.Set(cameraData.VerticalFieldOfView.DefaultValue.RadiansToDegrees());

            fbxNode->SetNodeAttribute((FbxNodeAttribute*)fbxCamera);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// The node's local translation, rotation (degrees, X then Y then Z) and scaling.
        /// </summary>
        private unsafe void SetNodeLocalMatrix(FbxNode* fbxNode, Matrix34 matrix)
        {
            // The rotation comes out of Decompose in radians and is converted per axis below, so
            // π/2 about X is written as 90.
            Matrix34.Decompose(matrix, out var translation, out var rotation, out var scaling);

            fbxNode->LclTranslation.Set(ToFbxDouble3(translation));
            fbxNode->LclRotation.Set(new FbxDouble3(rotation.X.RadiansToDegrees(), rotation.Y.RadiansToDegrees(), rotation.Z.RadiansToDegrees()));
            fbxNode->LclScaling.Set(ToFbxDouble3(scaling));

            GC.KeepAlive(this);
        }

        /// <summary>
        /// The node's geometric transformation, which moves its attribute only and is not passed
        /// on to its children.
        /// </summary>
        private unsafe void SetNodeObjectMatrix(FbxNode* fbxNode, Matrix34 matrix)
        {
            Matrix34.Decompose(matrix, out var translation, out var rotation, out var scaling);

            // These geometric offsets are set on the source pivot set.
            fbxNode->SetGeometricTranslation(FbxNode.EPivotSet.eSourcePivot, new FbxVector4(translation.X, translation.Y, translation.Z));
            fbxNode->SetGeometricRotation(FbxNode.EPivotSet.eSourcePivot, new FbxVector4(rotation.X.RadiansToDegrees(), rotation.Y.RadiansToDegrees(), rotation.Z.RadiansToDegrees()));
            fbxNode->SetGeometricScaling(FbxNode.EPivotSet.eSourcePivot, new FbxVector4(scaling.X, scaling.Y, scaling.Z));

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies the three float components into an FBX double triple.
        /// </summary>
        private FbxDouble3 ToFbxDouble3(Float3 value)
        {
            return new FbxDouble3(value.X, value.Y, value.Z);
        }
    }
}
