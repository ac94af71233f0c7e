/*
 * Builds an FBX scene from a scene supplied by an ISceneProvider, through the fbxsdk bindings, as
 * one part of a partial exporter class. Export runs in two walks over the same SceneNode tree:
 * DoFirstPassRecursively gives every node a unique name, creates an FbxNode for it and records the
 * pointer, then AddSceneNodeToFbxSceneRecursively looks those pointers up, applies transformation,
 * mesh and camera data fetched from the provider, and links each node under its parent. The first
 * walk must cover the whole tree before the second starts, because the second indexes the pointer
 * dictionary directly. The remaining helpers convert exchange enums, channel ids and texture data
 * into FBX terms and marshal strings to and from unmanaged ANSI buffers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using fbxsdk;
using Daldarix.Exchange.Scene.Interfaces;

namespace Daldarix.LorbeTra.FbxExport
{
    [PlugIn("Autodesk FBX Exporter", Version = "1.0.0.0")]
    public partial class FbxExporter : ISceneExporter
    {
        public FbxExporter()
        {
            // Starts with empty name and node registries, so one instance's name uniqueness spans
            // every node registered through it.
            usedNodeNames = new Dictionary<string, bool>();
            sceneNodeToFbxNodeIntPtrDictionary = new Dictionary<SceneNode, IntPtr>();
            sceneNodesRequiringFrameSequenceExportToAnimationSetNameDictionary = new Dictionary<SceneNode, string>();
            sceneExporterInfo = new SceneExporterInfo();

            // A uniform scale matrix built from MAGIC_SCALE_FACTOR, which is initialized to 100,
            // is advertised as the exporter's coordinate system matrix.
            var coordinateSystemMatrix = Matrix34.BuildScaleMatrix(MAGIC_SCALE_FACTOR);
            sceneExporterInfo.CoordinateSystemMatrix = coordinateSystemMatrix;
            sceneExporterInfo.ExportsGeometryData = true;
            sceneExporterInfo.ExportsMaterialData = true;
            sceneExporterInfo.ExportsTextureReferenceData = true;
            sceneExporterInfo.ExportsAnimationData = true;
            sceneExporterInfo.ExportsCameraData = true;
            sceneExporterInfo.ExportsLightingData = true;
            sceneExporterInfo.AddFileTypeDescriptionAndPatternSet("Autodesk FBX Scene", "*.fbx");

            _cameraCount = 0;
        }

        public virtual SceneExporterInfo SceneExporterInfo
        {
            get
            {
                return sceneExporterInfo;
            }
        }

        /// <summary>
        /// First pass: creates one FbxNode per SceneNode, depth first, without linking any of them
        /// together. Because Dictionary.Add throws on a duplicate key, a SceneNode reachable twice
        /// in the tree makes this pass fail.
        /// </summary>
        private unsafe void DoFirstPassRecursively(
            SceneNode sceneNode,
            ISceneProvider sceneProvider,
            FbxManager* fbxSdkManager)
        {
            var fbxNodeName = ResolveAndRegisterNodeName(sceneNode.Name);

            var fbxNodePointer = FbxNode.Create(fbxSdkManager, fbxNodeName);

            // Stored as IntPtr because C# does not allow pointer types as generic type arguments;
            // the second pass converts it back.
            sceneNodeToFbxNodeIntPtrDictionary.Add(sceneNode, (IntPtr)fbxNodePointer);
            
            foreach (var childNode in sceneNode.Children)
            {
                DoFirstPassRecursively(childNode, sceneProvider, fbxSdkManager);
            }
        }

        /// <summary>
        /// Second pass: each node is configured and attached to its parent before its children are
        /// visited, so the FBX hierarchy mirrors the SceneNode tree in pre-order.
        /// </summary>
        private unsafe void AddSceneNodeToFbxSceneRecursively(
            SceneNode sceneNode,
            ISceneProvider sceneProvider,
            FbxNode* parentFbxNode,
            FbxManager* fbxSdkManager,
            FbxScene* pScene)
        {
            // Throws KeyNotFoundException if the first pass did not register this node.
            var fbxNodeIntPtr = sceneNodeToFbxNodeIntPtrDictionary[sceneNode];
            var fbxNode = (FbxNode*)fbxNodeIntPtr.ToPointer();

            // Reads back the unique name chosen in the first pass, which may carry a numeric
            // suffix, only to label the debug trace.
            var fbxNodeName = Marshal.PtrToStringAnsi((IntPtr)fbxNode->GetName());

            // Keeps this instance reachable at least until this point while raw pointers obtained
            // through it are in use.
            GC.KeepAlive(this);

            System.Diagnostics.Debug.WriteLine("Node: " + fbxNodeName + "{");

            var sceneNodeData = sceneProvider.FetchData(sceneNode);

            // A node with no data, or with none of the three parts, is still created and linked;
            // it just keeps the defaults FbxNode.Create gave it.
            if (sceneNodeData != null)
            {
                if (sceneNodeData.LocalTransformationData != null)
                {
                    SetupLocalTransformationData(sceneNodeData.LocalTransformationData, fbxNode, fbxSdkManager);
                }

                if (sceneNodeData.MeshData != null)
                {
                    SetupMeshData(sceneNodeData.MeshData, fbxNode, fbxSdkManager, pScene);
                }

                if (sceneNodeData.CameraData != null)
                {
                    SetupCameraData(sceneNodeData.CameraData, fbxNode, fbxSdkManager);
                }
            }

            // For the topmost call, parentFbxNode comes from the caller, typically the scene's
            // root node.
            parentFbxNode->AddChild(fbxNode);

            foreach (var childNode in sceneNode.Children)
            {
                AddSceneNodeToFbxSceneRecursively(childNode, sceneProvider, fbxNode, fbxSdkManager, pScene);
            }

            System.Diagnostics.Debug.WriteLine("}");

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Only the DefaultValue of each matrix is written here; inheritable data goes to the
        /// node's local matrix and uninheritable data to its object matrix.
        /// </summary>
        private unsafe void SetupLocalTransformationData(
            LocalTransformationData localTransformationData,
            FbxNode* fbxNode,
            FbxManager* sdkManager)
        {
            var inheritableTransform =
                localTransformationData.InheritableTransformationMatrix.DefaultValue;

            SetNodeLocalMatrix(fbxNode, inheritableTransform);

            var uninheritableTransform =
                localTransformationData.UninheritableTransformationMatrix.DefaultValue;

            SetNodeObjectMatrix(fbxNode, uninheritableTransform);

            GC.KeepAlive(this);
        }

        private FbxLayerElement.EMappingMode ConvertMappingMode(
            LayerMappingModeType exchangeMappingModeType)
        {
            // The table is rebuilt on every call; a value missing from it maps to eNone.
            var exchangeToFbxMappingMode = new Dictionary<LayerMappingModeType, FbxLayerElement.EMappingMode>
            {
                { LayerMappingModeType.ControlPoint, FbxLayerElement.EMappingMode.eByControlPoint },
                { LayerMappingModeType.PolygonVertex, FbxLayerElement.EMappingMode.eByPolygonVertex },
                { LayerMappingModeType.Polygon, FbxLayerElement.EMappingMode.eByPolygon },
                { LayerMappingModeType.AllSame, FbxLayerElement.EMappingMode.eAllSame }
            };
            FbxLayerElement.EMappingMode fbxMappingMode;
            return exchangeToFbxMappingMode.TryGetValue(exchangeMappingModeType, out fbxMappingMode)
                ? fbxMappingMode
                : FbxLayerElement.EMappingMode.eNone;
        }

        private FbxLayerElement.EReferenceMode ConvertReferenceMode(
            LayerReferenceModeType exchangeReferenceModeType)
        {
            var exchangeToFbxReferenceMode = new Dictionary<LayerReferenceModeType, FbxLayerElement.EReferenceMode>
            {
                { LayerReferenceModeType.Direct, FbxLayerElement.EReferenceMode.eDirect },
                { LayerReferenceModeType.Indexed, FbxLayerElement.EReferenceMode.eIndexToDirect }
            };
            FbxLayerElement.EReferenceMode fbxReferenceMode;
            // Unlike mapping mode, an unrecognized reference mode falls back to eDirect, not to a
            // none value.
            return exchangeToFbxReferenceMode.TryGetValue(exchangeReferenceModeType, out fbxReferenceMode)
                ? fbxReferenceMode
                : FbxLayerElement.EReferenceMode.eDirect;
        }

        /// <summary>
        /// All three axes of a transform kind share one curve node name: local X, Y and Z
        /// translation all map to the translation curve node, and likewise for scaling and
        /// rotation. Any other channel id yields null, which callers must check.
        /// </summary>
        private unsafe sbyte* ChannelIdToCurveName(string channelId)
        {
            // FBX Property Curve Node names are a convention that doesn't map to those of LorbeTra/Exchange UEs, hence the mapping table.
            var channelIdToCurveNameMap = new Dictionary<string, string>
            {
                { AnimationConstants.TranslationChannelLocalXPathName, Constants.kFbxPropertyCurveNodeTranslationName },
                { AnimationConstants.TranslationChannelLocalYPathName, Constants.kFbxPropertyCurveNodeTranslationName },
                { AnimationConstants.TranslationChannelLocalZPathName, Constants.kFbxPropertyCurveNodeTranslationName },
                { AnimationConstants.ScalingChannelLocalXPathName, Constants.kFbxPropertyCurveNodeScalingName },
                { AnimationConstants.ScalingChannelLocalYPathName, Constants.kFbxPropertyCurveNodeScalingName },
                { AnimationConstants.ScalingChannelLocalZPathName, Constants.kFbxPropertyCurveNodeScalingName },
                { AnimationConstants.RotationChannelLocalXPathName, Constants.kFbxPropertyCurveNodeRotationName },
                { AnimationConstants.RotationChannelLocalYPathName, Constants.kFbxPropertyCurveNodeRotationName },
                { AnimationConstants.RotationChannelLocalZPathName, Constants.kFbxPropertyCurveNodeRotationName },
            };

            sbyte* retValue = null;

            if (channelIdToCurveNameMap.TryGetValue(channelId, out string propertyCurveNodeName))
            {
                // The result is a fresh unmanaged ANSI buffer from ToCString, not a pointer into
                // the constant.
                retValue = ToCString(propertyCurveNodeName);
            }

            return retValue;
        }

        /// <summary>
        /// Returns null unless textureData has a source whose LocalPath is non-empty and names an
        /// existing file, so a missing file silently yields no texture.
        /// </summary>
        private unsafe FbxTexture* ConvertToFbxTexture(TextureData textureData, string textureNodeName, FbxManager* sdkManager)
        {
            var filePath = textureData?.Source?.LocalPath ?? string.Empty;
            if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                var fbxTextureName = (sbyte*)Marshal.StringToHGlobalAnsi(textureNodeName).ToPointer();

                GC.KeepAlive(this);

                var fileTexture = FbxFileTexture.Create(sdkManager, fbxTextureName);

                var localFilePath = (sbyte*)Marshal.StringToHGlobalAnsi(filePath).ToPointer();

                GC.KeepAlive(this);

                fileTexture->SetFileName(localFilePath);

                fileTexture->SetTextureUse(FbxTexture.ETextureUse.eStandard);
                fileTexture->SetMappingType(FbxTexture.EMappingType.eUV);
                fileTexture->SetMaterialUse(FbxFileTexture.EMaterialUse.eModelMaterial);
                fileTexture->SetSwapUV(false);

                if (textureData != null)
                {
                    // Shift values become the texture's UV translation and tile values its UV
                    // scale; for example ShiftS 0.5 with TileS 2 gives translation 0.5 and scale 2
                    // on the first axis.
                    fileTexture->SetTranslation(textureData.ShiftS, textureData.ShiftT);
                    fileTexture->SetScale(textureData.TileS, textureData.TileT);
                }
                else
                {
                    fileTexture->SetTranslation(0, 0);
                    fileTexture->SetScale(1, 1);
                }

                // Rotation is always reset to zero; nothing from TextureData feeds it.
                fileTexture->SetRotation(0, 0, 0);

                GC.KeepAlive(this);

                return (FbxTexture*)fileTexture;
            }

            GC.KeepAlive(this);

            return null;
        }

        private unsafe FbxLayer* GetDefaultLayer(FbxLayerContainer* layerContainer)
        {
#pragma warning disable CS0612 // Type or member is obsolete
            // Layer 0 is treated as the default layer; the obsolete-member warning for GetLayer is
            // suppressed around each call.
            var layer = layerContainer->GetLayer(0);
#pragma warning restore CS0612 // Type or member is obsolete
                          
            if (layer == null)
            {
                // Creates the layer when the container has none yet, then re-reads index 0 rather
                // than using a return value.
                layerContainer->CreateLayer();

#pragma warning disable CS0612 // Type or member is obsolete
                layer = layerContainer->GetLayer(0);
#pragma warning restore CS0612 // Type or member is obsolete
            }

            GC.KeepAlive(this);

            return layer;
        }

        /// <summary>
        /// The first occurrence of a name keeps it unchanged; later ones get ".2", ".3" and so on
        /// until unused. With "Box" taken, a second "Box" becomes "Box.2"; a node literally named
        /// "Box.2" afterwards is then itself taken and becomes "Box.2.2".
        /// </summary>
        private unsafe sbyte* ResolveAndRegisterNodeName(string nodeName)
        {
            var finalNodeName = nodeName;

            var nodeCount = 1;
            if (usedNodeNames.ContainsKey(nodeName))
            {
                do
                {
                    ++nodeCount;
                    finalNodeName = string.Format("{0}.{1}", nodeName, nodeCount);
                } while (usedNodeNames.ContainsKey(finalNodeName));
            }

            // Every final name, suffixed or not, is registered, so suffixed names also block later
            // duplicates.
            usedNodeNames.Add(finalNodeName, true);

            GC.KeepAlive(this);

            var nodeNamePointer = Marshal.StringToHGlobalAnsi(finalNodeName)
                .ToPointer();

            GC.KeepAlive(this);

            return (sbyte*)nodeNamePointer;
        }

        /// <summary>
        /// Rewinds before reading so the whole content is decoded as UTF-8 regardless of the
        /// current position, and rewinds again afterwards so the caller finds the stream at its
        /// start.
        /// </summary>
        private string StreamToString(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            byte[] byteArray = new byte[stream.Length];
            stream.Read(byteArray, 0, byteArray.Length);
            var retValue = Encoding.UTF8.GetString(byteArray);
            stream.Seek(0, SeekOrigin.Begin);

            GC.KeepAlive(this);

            return retValue;
        }

        /// <summary>
        /// Returns an unmanaged ANSI copy allocated with Marshal.StringToHGlobalAnsi, suitable for
        /// the sbyte* parameters of the fbxsdk bindings.
        /// </summary>
        unsafe sbyte* ToCString(string @string)
        {
            var c_string = (sbyte*)Marshal.StringToHGlobalAnsi(@string).ToPointer();

            GC.KeepAlive(this);

            return c_string;
        }

        /// <summary>
        /// Reads a null-terminated ANSI string from native memory into a managed string.
        /// </summary>
        unsafe string ToDotNetString(sbyte* @string)
        {
            var dotNetString = Marshal.PtrToStringAnsi((IntPtr)@string);

            GC.KeepAlive(this);

            return dotNetString;
        }

        private int _cameraCount;
        private static float MAGIC_SCALE_FACTOR = 100.0f;
        /// <summary>
        /// Only key presence is consulted; the bool value is never read here.
        /// </summary>
        private readonly Dictionary<string, bool> usedNodeNames;
        /// <summary>
        /// Filled by the first pass and read by the second; it must hold every SceneNode of the
        /// tree before the second pass runs.
        /// </summary>
        private readonly Dictionary<SceneNode, IntPtr> sceneNodeToFbxNodeIntPtrDictionary;
        private readonly Dictionary<SceneNode, string> sceneNodesRequiringFrameSequenceExportToAnimationSetNameDictionary;
        private SceneExporterInfo sceneExporterInfo;
        private Matrix34 coordinateSystemAdjustmentMatrix;
        private string exportPath;
    }
}
