/*
 * Exports the node tree from a scene provider to glTF. Save walks the tree once with TraverseNode,
 * which builds GltfNode objects in the scene's current configuration and sets configuration,
 * animation and decal nodes aside in lists. After that walk, Save processes decals, then
 * animations, then configurations, and each configuration walks the whole tree again. When the
 * target file name contains ".draco.", a separate mesh buffer file is opened before the walk and
 * closed before Render. Clear resets the per-export lists, the name counters and the static
 * ShaderTexture and GltfGLB state after each export.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Delegates;

using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;
using Daldarix.ImportExport.SceneExportUtility;


namespace Daldarix.ImportExport.GltfExporter
{
    [PlugInAttribute("GLTF Exporter", Version = "1.0.0.0")]
    public class GltfExporter : ISceneExporter
    {
        /// <summary>
        /// Shared by every instance. The static constructor builds it once and SceneExporterInfo
        /// returns it unchanged.
        /// </summary>
        private static readonly SceneExporterInfo mSceneExporterInfo;

        /// <summary>
        /// Folder of the target file with a trailing separator, so file names can be appended to it
        /// directly.
        /// </summary>
        private string mOutputFolder;
        /// <summary>
        /// Scene being built during one Save. Save sets it at the start and Clear sets it to null,
        /// so it is only valid inside Save.
        /// </summary>
        private GltfScene mScene;

        /// <summary>
        /// Declares what the exporter supports and registers four file patterns. The Draco patterns
        /// end with the same suffixes as the plain ones, and Save decides on compression from
        /// ".draco." in the name, not from the filter that was chosen.
        /// </summary>
        static GltfExporter()
        {
            mSceneExporterInfo = new SceneExporterInfo
            {
                CoordinateSystemMatrix = Matrix34.Identity,
                ExportsGeometryData = true,
                ExportsMaterialData = true,
                ExportsTextureReferenceData = false,
                ExportsEnvironmentData = false,
                DeleteTempTexturesAfterExport = true,
                ExportsAnimationData = true,
                ExportsLightingData = true,
                ExportsCameraData = true
            };

            var gltfFileFilter = new List<string>(new[] { "*.gltf" });
            mSceneExporterInfo.AddFileTypeDescriptionAndPatternSet("GL Transmission Format", gltfFileFilter);

            var glbFileFilter = new List<string>(new[] { "*.glb" });
            mSceneExporterInfo.AddFileTypeDescriptionAndPatternSet("Binary GL Transmission Format", glbFileFilter);

            var dracoGltfFileFilter = new List<string>(new[] { "*.draco.gltf" });
            mSceneExporterInfo.AddFileTypeDescriptionAndPatternSet("Compressed GL Transmission Format", dracoGltfFileFilter);

            var dracoGlbFileFilter = new List<string>(new[] { "*.draco.glb" });
            mSceneExporterInfo.AddFileTypeDescriptionAndPatternSet("Compressed Binary GL Transmission Format", dracoGlbFileFilter);
        }

        public SceneExporterInfo SceneExporterInfo
        {
            get
            {
                return mSceneExporterInfo;
            }
        }

        /// <summary>
        /// Drops everything one export leaves behind so the next Save starts fresh: the scene, the
        /// deferred decal, configuration and animation lists, the unique-name counters, and the
        /// static ShaderTexture and GltfGLB caches. GltfGLB.Clear deletes the temporary files it
        /// queued, and the forced collection with its wait for finalizers runs before that.
        /// </summary>
        private void Clear()
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            this.mScene.Clear();
            this.mScene = null;

            mDecalsToProcess.Clear();
            mConfigurationsToProcess.Clear();
            mAnimationsToProcess.Clear();
            mUniqueNames.Clear();

            ShaderTexture.Clear();
            GltfGLB.Clear();
        }

        /// <summary>
        /// Returns a name unchanged the first time it is seen and adds a bracketed counter on later
        /// uses: "Box", "Box", "Box" become "Box", "Box[1]", "Box[2]". A null name is treated as
        /// "NoName". Nodes, configurations, decals and lights share one counter, so a light with
        /// the same name as a node also gets a suffix.
        /// </summary>
        private string GetUniqueName(string name)
        {
            string uniqueName = "";
            if (name == null)
            {
                name = "NoName";
            }

            if (mUniqueNames.ContainsKey(name))
            {
                int nameCounter = mUniqueNames[name];
                uniqueName = name + "[" + nameCounter.ToString() + "]";
                mUniqueNames[name] = nameCounter + 1;
            }
            else
            {
                uniqueName = name;
                mUniqueNames.Add(name, 1);
            }

            return uniqueName;
        }

        /// <summary>
        /// Exports the tree returned by sceneProvider, and a null root writes nothing. The order of
        /// steps matters. The Draco writer is opened before the walk and closed before Render.
        /// Decals read the scene bounding box that the mesh nodes build up. Animations look up
        /// targets in the node map filled during the default walk. Configurations walk the tree
        /// again last. Any exception clears the state and is rethrown.
        /// </summary>
        public void Save(string filename, ISceneProvider sceneProvider, ProgressReportDelegate progressReportDelegate)
        {
            try
            {
                SceneNode rootNode = sceneProvider.FetchTree();
                if (rootNode != null)
                {
                    this.mOutputFolder = Path.GetDirectoryName(filename) + Path.DirectorySeparatorChar;
                    // A static option chosen from the name: "car.draco.glb" turns compression on
                    // and "car.glb" turns it off. It stays set for any later code that reads
                    // GltfOptions.
                    GltfOptions.mUseDraco = filename.ToLower().Contains(".draco.");

                    filename = mOutputFolder + Path.GetFileName(filename);

                    mScene = new GltfScene(filename, sceneProvider);

                    // The Draco mesh file becomes an extra buffer whose id is the current buffer
                    // count, so it takes the next free key in mBuffers. Its URI holds only the
                    // file name, relative to the output folder.
                    if (GltfOptions.mUseDraco)
                    {
                        mScene.mDracoData = new DracoData();
                        mScene.mDracoData.mBuffer = new GltfBuffer();
                        string meshFilename = mScene.GetMeshAssetFilename();
                        mScene.mDracoData.mBuffer.mURI = Path.GetFileName(meshFilename);
                        int bufferCount = mScene.mBuffers.Count;
                        mScene.mDracoData.mBuffer.mID = bufferCount;
                        mScene.mBuffers[bufferCount] = mScene.mDracoData.mBuffer;

                        // Opened with a 65535-byte buffer and a random-access hint. The writer is
                        // flushed and closed after all configurations are processed and before
                        // Render.
                        mScene.mDracoData.mFout = File.Create(meshFilename, 65535, FileOptions.RandomAccess);
                        mScene.mDracoData.mWout = new BinaryWriter(mScene.mDracoData.mFout);
                    }

                    // nodeIndex counts visited nodes for progress, and the total includes the
                    // root, so a root with 9 descendants reports fractions out of 10. Nodes that
                    // return early (configuration, animation, hidden or decal) do not advance it,
                    // and their subtrees are not visited.
                    int nodeIndex = 0;
                    TraverseNode(rootNode, null, sceneProvider, progressReportDelegate, ref nodeIndex, rootNode.GetDescendantCount() + 1);

                    ProcessDecals();
                    ProcessAnimations();
                    ProcessConfigurations(progressReportDelegate);

                    if (GltfOptions.mUseDraco)
                    {
                        mScene.mDracoData.mWout.Flush();
                        mScene.mDracoData.mWout.Close();
                    }

                    // Clear runs after Render and FinalizeIntermediates because it sets mScene to
                    // null.
                    mScene.Render();
                    mScene.FinalizeIntermediates();
                    Clear();
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                Clear();
                throw;
            }
        }

        /// <summary>
        /// Depth-first, pre-order search for the first node whose NodeId.Name equals id. It starts
        /// from a freshly fetched provider root when node is null and returns null if nothing
        /// matches. Each call walks the tree from the top, so calling it inside a loop costs one
        /// full walk per call.
        /// </summary>
        private SceneNode SceneNodeFromID(HierarchicalName id, SceneNode node = null)
        {
            if (node == null)
            {
                node = this.mScene.mSceneProvider.FetchTree();
            }

            if (node != null)
            {
                if (node.NodeId.Name.Equals(id))
                {
                    return node;
                }
                else
                {
                    foreach (var child in node.Children)
                    {
                        var found = SceneNodeFromID(id, child);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Turns one scene node and its subtree into GltfNodes under parentNode, or into the
        /// current configuration's roots when parentNode is null. Configuration, animation, decal
        /// and hidden nodes (when hidden nodes are excluded) return before the recursion, so
        /// nothing below them is exported here. Configuration and animation nodes are queued only
        /// while the scene is in its default configuration, so the configuration walks do not queue
        /// them again.
        /// </summary>
        private void TraverseNode(SceneNode node, GltfNode parentNode, ISceneProvider sceneProvider, ProgressReportDelegate progressReportDelegate, ref int nodeIndex, int nodeCount)
        {
            var data = sceneProvider.FetchData(node);

            if (data != null && data.ConfigurationData != null)
            {
                // configurations are done last, but skipped from main hierarachy
                if (this.mScene.mIsDefaultConfiguration)
                {
                    mConfigurationsToProcess.Add(node);
                }

                return;
            }
            else if (data != null && data.AnimationData != null)
            {
                // same for animations, but only store them in the default configuration
                if (mScene.mIsDefaultConfiguration)
                {
                    // Keyed by target node, so only the first animation for a target is kept.
                    if (!this.mAnimationsToProcess.ContainsKey(data.AnimationData.TargetNode))
                        this.mAnimationsToProcess.Add(data.AnimationData.TargetNode, data.AnimationData);
                }

                return;
            }

            // is node visible
            bool visible = true;
            // Visibility starts from the node's default value. Outside the default configuration,
            // an override that affects visibility replaces it. Nodes without data count as
            // visible.
            if (data != null)
            {
                visible = data.IsVisible.DefaultValue;
                if(this.mScene.mIsDefaultConfiguration == false)
                {
                    var overide = this.mScene.mCurrentConfig.GetOverride(node);
                    if(overide != null && overide.AffectsVisibility)
                    {
                        visible = overide.Visible;
                    }
                }
            }

            if (visible == false && GltfOptions.mDontExportInvisibleNodes == true)
            {
                return;
            }

            // if it's a decal, don't process it here
            if (data != null && data.DecalData != null)
            {
                // Decals are built after the walk because they are projected onto other mesh nodes
                // and read the scene bounding box.
                mDecalsToProcess.Add(node);
                return;
            }

            // create new node and add to tree
            GltfNode newNode = new GltfNode();
            // Roots go into the current configuration, so each configuration walk builds its own
            // node tree.
            newNode.mParent = parentNode;

            if (parentNode != null)
                parentNode.mChildren.Add(newNode);
            else
                this.mScene.mCurrentConfig.mRoots.Add(newNode);

            // Only the default walk maps scene nodes to glTF nodes. Animations and decals look
            // their targets up in this map, so they bind to the nodes of the default
            // configuration.
            if (this.mScene.mIsDefaultConfiguration)
            {
                this.mScene.mSceneNode2GltfNode.Add(node, newNode);
            }
            // initially set to local tm
            if (data != null)
            {
                // Starts from the local transform. Cameras and lights replace it below, and meshes
                // shift its translation by the mesh centroid.
                newNode.mTM = TransformationDataUtility.CalculateLocalTransformationMatrix(data.LocalTransformationData);
            }

            // node name
            newNode.mName = GetUniqueName(node.Name);

            // json id
            var nodeID = this.mScene.mNodes.Count;
            // The id is the size of mNodes before the insert, so ids run 0, 1, 2 as long as nodes
            // are only added this way. Cameras, lights, buffers and animations follow the same
            // pattern.
            newNode.mID = nodeID;
            mScene.mNodes[nodeID] = newNode;

            // check node data type
            if (data != null)
            {
                // mVisible is only set for nodes that have data.
                newNode.mVisible = visible;

                if (data.CameraData != null)
                {
                    // Cameras and lights drop the local transform and use the matrix that
                    // ProcessCamera or ProcessLight writes into localTM.
                    Matrix34 localTM = Matrix34.Identity;
                    newNode.mCameraID = ProcessCamera(node, data, ref localTM);
                    newNode.mTM = localTM;
                }
                else if (data.LightData != null)
                {
                    // An unsupported light type gets id -1 and keeps the identity transform.
                    Matrix34 localTM = Matrix34.Identity;
                    newNode.mLightID = ProcessLight(node, data, ref localTM);
                    newNode.mTM = localTM;
                }
                else if (data.MeshData != null)
                {
                    GltfMeshBank.MeshProperties meshProps = null;
                    try
                    {
                        // GetMesh supplies the mesh ids, the centroid and the bounding box. Any
                        // exception it throws is rethrown unchanged.
                        meshProps = this.mScene.mMeshBank.GetMesh(node, data);
                    }
                    catch (Exception e)
                    {
                        string s = e.Message;
                        throw;
                    }
                    // xneg check
                    if (meshProps.mInvertedMeshID >= 0)
                    {
                        // When an inverted mesh exists, the node takes it and a clone from
                        // CloneAsChild takes the regular mesh, so one scene node yields two glTF
                        // nodes. The clone gets the next node id.
                        newNode.mMeshID = meshProps.mInvertedMeshID;

                        GltfNode clonedNode = newNode.CloneAsChild();

                        var id = this.mScene.mNodes.Count;
                        clonedNode.mID = id;
                        mScene.mNodes[id] = clonedNode;
                        clonedNode.mMeshID = meshProps.mMeshID;
                    }
                    else
                    {
                        newNode.mMeshID = meshProps.mMeshID;
                    }

                    // clearcoat check
                    if (meshProps.mClearcoatMeshID >= 0)
                    {
                        // A clearcoat mesh adds one more clone that carries it, so a node with
                        // both an inverted and a clearcoat mesh yields three glTF nodes.
                        GltfNode clonedNode = newNode.CloneAsChild();

                        var id = this.mScene.mNodes.Count;
                        clonedNode.mID = id;
                        mScene.mNodes[id] = clonedNode;
                        clonedNode.mMeshID = meshProps.mClearcoatMeshID;
                    }

                    // recenter
                    newNode.mTM.D += meshProps.mCentroid;

                    // scene bounding box
                    var sizes = mScene.mSceneBoundingBox.mSizes;

                    // Both corners of the mesh box grow the scene box, which ProcessDecals later
                    // reads.
                    mScene.mSceneBoundingBox.AddPoint(meshProps.mBoundingBox.mMax);
                    mScene.mSceneBoundingBox.AddPoint(meshProps.mBoundingBox.mMin);
                }
                else if (data.EnvironmentData != null)
                {
                    var data2 = data.EnvironmentData;
                    bool useExr = data2.FlipImageX;
                    var rot = data2.Rotation.DefaultValue;
                    var texData = data2.EnvironmentTextureData;
                }
            }

            // Progress is reported after the node is built and before its children. For example,
            // the 3rd visited node out of 10 reports 0.3.
            progressReportDelegate(++nodeIndex / (float)nodeCount, string.Format("Exporting node '{0}'", node.NodeId.Name));
            foreach (var child in node.Children)
            {
                TraverseNode(child, newNode, sceneProvider, progressReportDelegate, ref nodeIndex, nodeCount);
            }
        }


        /// <summary>
        /// For each queued configuration node, creates a named GltfConfiguration, makes it current,
        /// stores its override records keyed by the scene node they map to, and walks the whole
        /// tree again so new roots land in that configuration. Records whose mapped node cannot be
        /// found are dropped. mCurrentConfig is left on the last configuration processed.
        /// </summary>
        private void ProcessConfigurations(ProgressReportDelegate progressReportDelegate)
        {
            foreach (var configNode in mConfigurationsToProcess)
            {
                var data = mScene.mSceneProvider.FetchData(configNode);
                if (data != null && data.ConfigurationData != null)
                {
                    var config = data.ConfigurationData;
                    var newConfig = new GltfConfiguration();
                    newConfig.mName = GetUniqueName(config.Name);
                    mScene.mConfigurations.Add(newConfig);

                    // Must be set before the walk, because TraverseNode reads overrides from
                    // mCurrentConfig and adds roots to it.
                    mScene.mCurrentConfig = newConfig;

                    foreach (var record in config.Records.Data)
                    {
                        var geomNode = SceneNodeFromID(record.MappedGeometryNode.Name);
                        if (geomNode != null)
                        {
                            newConfig.mOverrides.Add(geomNode, record);
                        }
                    }

                    var provider = mScene.mSceneProvider;
                    var rootNode = provider.FetchTree();
                    // The counter restarts at zero, so progress runs from the start again for
                    // every configuration.
                    int nodeId = 0;
                    TraverseNode(rootNode, null, provider, progressReportDelegate, ref nodeId, rootNode.GetDescendantCount() + 1);
                }
            }
        }

        /// <summary>
        /// Filled during the default walk, read after it, and emptied by Clear.
        /// </summary>
        private List<SceneNode> mDecalsToProcess = new List<SceneNode>();
        private List<SceneNode> mConfigurationsToProcess = new List<SceneNode>();
        /// <summary>
        /// Iterated in ProcessAnimations, where the key's Name is used to find the target scene
        /// node again.
        /// </summary>
        private Dictionary<SceneNodeId, AnimationData> mAnimationsToProcess = new Dictionary<SceneNodeId, AnimationData>();

        /// <summary>
        /// For each queued decal, collects the mapped geometry nodes that exist and have data. It
        /// then builds a decal mesh and a root glTF node for it. Decals with no mapped nodes are
        /// skipped. Only the pie-chart procedural mapping produces a mesh here, and other mappings
        /// leave decalMesh null and add nothing.
        /// </summary>
        private void ProcessDecals()
        {
            foreach (var node in mDecalsToProcess)
            {
                var data = mScene.mSceneProvider.FetchData(node);
                if (data != null && data.DecalData != null)
                {
                    var ids = data.DecalData.MappedGeometryNodes;
                    if (ids.Count > 0)
                    {
                        List<KeyValuePair<SceneNode, SceneNodeData>> nodes = new List<KeyValuePair<SceneNode, SceneNodeData>>();
                        for (int i = 0; i < ids.Count; ++i)
                        {
                            var id = ids[i].Name;
                            var child = SceneNodeFromID(id);
                            var childData = mScene.mSceneProvider.FetchData(child);
                            if (child != null && childData != null)
                            {
                                nodes.Add(new KeyValuePair<SceneNode, SceneNodeData>(child, childData));
                            }
                        }

                        var parentSizes = mScene.mSceneBoundingBox.mSizesSorted;
                        var parentMinNotZero = mScene.mSceneBoundingBox.mMinSizeNotZero;
                        for (int i = 0; i < 3; ++i)
                        {
                            if (GltfUtility.IsSameValue(parentSizes[i], 0.0f) == false)
                            {
                                if ((parentMinNotZero / parentSizes[i]) < 0.01f)
                                {
                                    parentMinNotZero = parentSizes[i];
                                }
                                else if (parentSizes[i] < parentMinNotZero)
                                {
                                    parentMinNotZero = parentSizes[i];
                                }
                            }
                        }

                        // experimental
                        Decals.Decal decalMesh = null;

                        if (data.DecalData.ProceduralMapping == TextureData.ProceduralMappingType.PieChart)
                        {
                            decalMesh = Decals.DecalGenerator.createDecal(nodes, data.DecalData, mScene.mSceneProvider, 0.0001f);
                        }
                        else
                        {
                            var meshType = data.DecalData.ProceduralMapping;
                        }
                        
                        if (decalMesh != null)
                        {
                            // The decal becomes a parentless root of the current configuration and
                            // takes the next node id, the same way nodes built in TraverseNode do.
                            // The scene node is mapped only if no mapping exists for it yet.
                            GltfNode decalNode = new GltfNode();
                            decalNode.mParent = null;
                            this.mScene.mCurrentConfig.mRoots.Add(decalNode);

                            if (this.mScene.mSceneNode2GltfNode.ContainsKey(node) == false)
                            {
                                this.mScene.mSceneNode2GltfNode.Add(node, decalNode);
                            }
                            decalNode.mName = GetUniqueName(node.Name);

                            var nodeID = this.mScene.mNodes.Count;
                            decalNode.mID = nodeID;
                            mScene.mNodes[nodeID] = decalNode;

                            // The material is created first because the mesh is built with its id.
                            var matID = mScene.CreateDecalMaterial(data.DecalData);
                            var meshID = decalMesh.CreateMesh(data.DecalData.Name, mScene, matID);

                            decalNode.mMeshID = meshID;
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// Counters used by GetUniqueName, keyed by the requested name. The value is the next
        /// suffix number.
        /// </summary>
        private Dictionary<string, int> mUniqueNames = new Dictionary<string, int>();

        /// <summary>
        /// Turns the queued animations into glTF animations whose targets are the glTF nodes mapped
        /// during the default walk, and drops any animation whose target cannot be resolved. With
        /// mCollapseAnimations set, all resolved pairs form one GltfAnimation, which is created
        /// even when none resolve as long as any were queued. Otherwise each animation becomes its
        /// own GltfAnimation. Ids are the animation count before the insert.
        /// </summary>
        private void ProcessAnimations()
        {
            if (GltfOptions.mCollapseAnimations)
            {
                if (mAnimationsToProcess.Count > 0)
                {
                    List<KeyValuePair<AnimationData, GltfNode>> animNodes = new List<KeyValuePair<AnimationData, GltfNode>>();
                    foreach (var anim in mAnimationsToProcess)
                    {
                        var targetID = anim.Key.Name;
                        var targetNode = SceneNodeFromID(targetID);
                        GltfNode targetGltfNode = null;
                        if (mScene.mSceneNode2GltfNode.ContainsKey(targetNode))
                        {
                            targetGltfNode = mScene.mSceneNode2GltfNode[targetNode];
                        }

                        if (targetGltfNode != null)
                        {
                            var data = anim.Value;
                            KeyValuePair<AnimationData, GltfNode> pair = new KeyValuePair<AnimationData, GltfNode>(data, targetGltfNode);
                            animNodes.Add(pair);
                        }
                    }

                    GltfAnimation gltfAnimation = new GltfAnimation(animNodes, mScene);
                    if (gltfAnimation != null)
                    {
                        gltfAnimation.mId = this.mScene.mAnimations.Count;
                        this.mScene.mAnimations.Add(gltfAnimation.mId, gltfAnimation);
                    }
                }
            }
            else
            {
                foreach (var anim in mAnimationsToProcess)
                {
                    var targetID = anim.Key.Name;
                    var targetNode = SceneNodeFromID(targetID);
                    GltfNode targetGltfNode = null;
                    if (mScene.mSceneNode2GltfNode.ContainsKey(targetNode))
                    {
                        targetGltfNode = mScene.mSceneNode2GltfNode[targetNode];
                    }

                    if(targetGltfNode != null)
                    {
                        var data = anim.Value;
                        GltfAnimation gltfAnimation = new GltfAnimation(data, targetGltfNode, mScene);
                        if (gltfAnimation != null)
                        {
                            gltfAnimation.mId = this.mScene.mAnimations.Count;
                            this.mScene.mAnimations.Add(gltfAnimation.mId, gltfAnimation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a GltfCamera, returns its id, and writes a look-at matrix built from the eye, the
        /// center of interest and the up vector into tm. The aspect ratio is X/Y, so 16 by 9 gives
        /// about 1.78. For orthographic cameras ymag is twice the stored height and xmag is ymag
        /// times the aspect ratio: height 5 at 16:9 gives ymag 10 and xmag about 17.8.
        /// </summary>
        private int ProcessCamera(SceneNode node, SceneNodeData data, ref Matrix34 tm)
        {
            var camera = data.CameraData;
            var fov = camera.VerticalFieldOfView;
            bool isOrtho = camera.IsOrthographic;
            float orthoHeight = camera.OrthographicHeight;

            var newCamera = new GltfCamera();
            newCamera.mID = this.mScene.mCameras.Count;
            mScene.mCameras[newCamera.mID] = newCamera;
            int id = newCamera.mID;

            newCamera.mAspectRatio = camera.AspectRatio.X / camera.AspectRatio.Y;
            newCamera.mVertFOV = camera.VerticalFieldOfView.DefaultValue;
            newCamera.mIsPerspective = !isOrtho;

            if (isOrtho)
            {
                newCamera.mYmag = orthoHeight * 2;
                newCamera.mXmag = newCamera.mYmag * newCamera.mAspectRatio;
            }

            Float3 center2eye = camera.CenterOfInterestPoint;
            tm = Matrix34.LookAt(camera.EyePoint, center2eye, camera.UpVector);

            return id;
        }

        /// <summary>
        /// Handles only directional, point and spot lights, and any other type returns -1 with tm
        /// unchanged. Each handled light registers KHR_lights_punctual once, gets a unique name and
        /// takes the next light id.
        /// </summary>
        private int ProcessLight(SceneNode node, SceneNodeData data, ref Matrix34 tm)
        {
            int lightID = -1;

            var light = data.LightData;

            if (light.Type == LightData.LightType.Directional || light.Type == LightData.LightType.Point || light.Type == LightData.LightType.Spot)
            {
                Float3 position = light.LightPosition.DefaultValue;
                Float3 direction = light.LightDirection.DefaultValue;
                Float4 intensity = light.LightIntensity.DefaultValue;

                var newLight = new GltfLight();
                lightID = this.mScene.mLights.Count;
                newLight.mID = lightID;
                mScene.mLights[newLight.mID] = newLight;

                if (!mScene.mUsedExtensions.Contains("KHR_lights_punctual"))
                    mScene.mUsedExtensions.Add("KHR_lights_punctual");

                newLight.mName = GetUniqueName(node.Name);
                // Intensity comes from the raw RGB and color from the normalized RGB, so (2,2,2)
                // and (0.5,0.5,0.5) give the same color but different intensity.
                newLight.mIntensity = GltfUtility.ColorLuminance(intensity.XYZ);
                // The color is normalized only when intensity is positive, so a black light keeps
                // (0,0,0) instead of a normalized zero vector.
                newLight.mColor = newLight.mIntensity > 0 ? intensity.XYZ.Normalized() : intensity.XYZ;
                newLight.mEnabled = light.Active;

                switch (light.Type)
                {
                    case LightData.LightType.Directional:
                        {
                            newLight.mLightType = GltfLight.ELightType.Light_Directional;
                            // Directional and spot lights aim from the position along the
                            // direction with world Y as up. Point lights have no direction, so
                            // they only need a translation.
                            tm = Matrix34.LookAt(position, position + direction, new Float3(0, 1, 0));
                        }
                        break;
                    case LightData.LightType.Point:
                        {
                            newLight.mLightType = GltfLight.ELightType.Light_Point;
                            tm = Matrix34.BuildTranslationMatrix(position);
                        }
                        break;
                    case LightData.LightType.Spot:
                        {
                            newLight.mLightType = GltfLight.ELightType.Light_Spot;
                            // The inner cone comes from the minimum spot angle and the outer cone
                            // from the maximum.
                            newLight.mInnerConeAngle = light.SpotAngleMin.DefaultValue;
                            newLight.mOuterConeAngle = light.SpotAngleMax.DefaultValue;
                            tm = Matrix34.LookAt(position, position + direction, new Float3(0, 1, 0));
                        }
                        break;
                }
            }

            return lightID;
        }
    }
}
