/*
 * Builds default import settings for an import data source: a model name, a material mapping, a
 * joint mapping and, when the source offers tessellatable or internally tessellated geometry, data
 * processor settings. For three grouping types the joint mapping comes from a private TreeNode
 * copy of each scene tree that is pruned, regrouped or collapsed and then turned into nested
 * mapping groups by MapTree. For every other grouping type GenerateDefaultJointMapping walks the
 * flat node list instead. GenerateDefaultMaterialMapping files each node under a material, group
 * and file key, rewrites the keys of nodes that decals map to, and then emits groups whose names
 * depend on the grouping type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Daldarix.Common.Asset.Import;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Project;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Common.Import.Processors
{
    public class ImportSettingsGenerator
    {
        /// <summary>
        /// Written to only by TreeNode.CollapseLeaves; MapTree logs through the separate Log type
        /// instead.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Returns null when the source has no scene node ids; otherwise the material grouping type
        /// chooses how the joint mapping is built, while tessSettings and hint are used only when
        /// the source offers tessellation.
        /// </summary>
        public static ImportSettings GenerateDefaultImportSettings(IImportDataSource dataSource, ImportMaterialMappingGroupingTypes materialGroupingType, IMeshRefinementData tessSettings, ImporterHint hint, bool importDecals)
        {
            IList<SceneNodeId> sceneNodeIds = dataSource.Info.GetSceneNodeIds();
            if (sceneNodeIds.Count == 0)
            {
                // We got a nothin'node here.  Sending a structure with only the root node would cause bad things to happen.
                return null;
            }

            ImportSettings settings = new ImportSettings();
            // The model name comes from the Uri of the first id in the list, so when several files
            // are loaded only that first id's file names the model.
            settings.ModelName = UriOperations.ExtractFilenameWithoutPathOrExtension(sceneNodeIds[0].Uri);

            // These three grouping types build the joint mapping from the scene trees; all other
            // types fall through to the per-transform joint mapping in the else branch.
            if (materialGroupingType == ImportMaterialMappingGroupingTypes.GroupAndMaterial ||
                materialGroupingType == ImportMaterialMappingGroupingTypes.OneLevelDown_Leaves ||
                materialGroupingType == ImportMaterialMappingGroupingTypes.Collection_OneLevelDown_Material_Leaves)
            {
                //grab the Scene Trees
                //build our tree based on the layer and group names - keep the geometry
                //apply the provided grouping 
                //flatten the tree down to a single tree
                //set the final tree as our mappings
                TreeNode innerTree = new TreeNode();
                // build tree with all nodes
                foreach (ITreeNode<SceneNodeId> root in dataSource.Info.GetSceneNodeIdTrees())
                {
                    // BuildTree copies the whole tree, and PruneEmpty then removes every subtree
                    // in which GetFirstContainedGeometry finds no geometry, so the regrouping
                    // below only sees children that hold some geometry.
                    TreeNode sceneTree = BuildTree(dataSource, root);
                    sceneTree.PruneEmpty();
                    if (materialGroupingType == ImportMaterialMappingGroupingTypes.GroupAndMaterial)
                    {
                        // GroupAndMaterial rebuilds the tree one level deep: each top-level child
                        // goes under a bucket named after the first group of its first geometry,
                        // and the lookup keeps one bucket per group name across all children of
                        // this tree.
                        TreeNode groupRoot = new TreeNode();
                        Dictionary<string, TreeNode> groupNodeLookup = new Dictionary<string, TreeNode>();

                        // one level down means that we go through our tree 
                        // of geometry to find the geometry and pop in
                        // the 'group' names from the layer 
                        foreach (TreeNode child in sceneTree.Children)
                        {
                            GeometryLayerData gld = child.GetFirstContainedGeometry();
                            if (gld != null)
                            {
                                // A child whose geometry has no named group stays at curNode =
                                // groupRoot, so it is added directly under the root beside the
                                // named buckets.
                                TreeNode curNode = groupRoot;
                                if (gld.Groups != null && gld.Groups.Data != null && gld.Groups.Data.Count > 0)
                                {
                                    string name = gld.Groups.Data[0].Name;
                                    if (name != null)
                                    {
                                        if (!groupNodeLookup.ContainsKey(name))
                                        {
                                            curNode = new TreeNode();
                                            curNode.Name = name;
                                            groupRoot.Children.Add(curNode);
                                            groupNodeLookup.Add(name, curNode);
                                        }
                                        else
                                        {
                                            curNode = groupNodeLookup[name];
                                        }
                                    }
                                }
                                curNode.Children.Add(child);
                            }
                        }
                        // groupRoot carries no SourceNodes, so the scene root's own data is not
                        // kept on this path; CollapseBeyond(1) then flattens each bucket, e.g.
                        // bucket "Walls" holding A with child B ends with SourceNodes [A, B] and
                        // no children.
                        sceneTree = groupRoot;
                        sceneTree.CollapseBeyond(1);
                    }
                    else if (materialGroupingType == ImportMaterialMappingGroupingTypes.OneLevelDown_Leaves)
                    {
                        // Leaf nodes are merged into their parents, so the mapping groups end at
                        // the layer above the geometry leaves.
                        sceneTree.CollapseLeaves();
                    }

                    // Each processed tree's root content is merged into innerTree, which has no
                    // Name, so MapTree creates no group for it and the trees' children become
                    // top-level groups.
                    innerTree.SourceNodes.AddRange(sceneTree.SourceNodes);
                    innerTree.Children.AddRange(sceneTree.Children);

                }

                // generate default material mapping
                settings.MaterialMapping = GenerateDefaultMaterialMapping(dataSource, materialGroupingType, importDecals);

                ImportMapping jointMapping = new ImportMapping();
                jointMapping.GroupingMode = materialGroupingType;
                // A null parent makes the first named nodes top-level groups in jointMapping.
                MapTree(jointMapping, innerTree, null);

                settings.JointMapping = jointMapping;
            }
            else
            {
                // generate default material mapping
                settings.MaterialMapping = GenerateDefaultMaterialMapping(dataSource, materialGroupingType, importDecals);

                // generate default joint mapping
                settings.JointMapping = GenerateDefaultJointMapping(dataSource);
            }

            // set tess data if it's available
            if (dataSource.Info.ProvidesTessellatableGeometryData || dataSource.Info.ProvidesInternalTessellation)
            {
                // The third argument is passed as an empty string here.
                settings.ImportDataProcessorSettings = ImportDataProcessorSettings.Create(tessSettings, hint, "");
            }

            // return
            return settings;
        }

        /// <summary>
        /// Recursively copies a scene node id tree into TreeNodes, naming each node with the id's
        /// PartialName, attaching its SceneNodeData only when GetData returns one, and keeping the
        /// child order of the source.
        /// </summary>
        private static TreeNode BuildTree(IImportDataSource dataSource, ITreeNode<SceneNodeId> source)
        {
            TreeNode target = new TreeNode();
            target.Name = source.Data.Name.PartialName;
            SceneNodeData data = dataSource.GetData(source.Data);
            if (data != null)
            {
                target.SourceNodes.Add(data);
            }

            foreach (ITreeNode<SceneNodeId> sourceChild in source.GetChildren())
            {
                target.Children.Add(BuildTree(dataSource, sourceChild));
            }
            return target;
        }

        /// <summary>
        /// Mutable working tree used only while building the joint mapping; a node with a null Name
        /// is passed through by MapTree without creating a group of its own.
        /// </summary>
        private class TreeNode
        {
            public string Name;
            public readonly List<SceneNodeData> SourceNodes = new List<SceneNodeData>();
            public readonly List<TreeNode> Children = new List<TreeNode>();
            /// <summary>
            /// Looks in this node's source nodes first and then searches the children depth-first
            /// in order, returning the first geometry layer found, or null when the subtree has
            /// none.
            /// </summary>
            public GeometryLayerData GetFirstContainedGeometry()
            {
                // FirstOrDefault takes the projection of the first source node only, so this step
                // yields that node's layer or null, and null hands the search on to the children.
                GeometryLayerData gld = SourceNodes.Select(n =>
                {
                    // The first mesh geometry layer is preferred, and the first NURBS surface
                    // layer is used only when the mesh has none; GenerateDefaultMaterialMapping
                    // chooses its layer in the same order.
                    GeometryLayerData curGld = (n.MeshData != null && n.MeshData.GeometryLayerData != null && n.MeshData.GeometryLayerData.Count > 0) ? n.MeshData.GeometryLayerData[0] : null;
                    if (curGld == null)
                    {
                        if (n.NurbsSurfaceData == null || n.NurbsSurfaceData.GeometryLayerData == null || n.NurbsSurfaceData.GeometryLayerData.Count <= 0)
                        {
                            return null;
                        }
                        curGld = n.NurbsSurfaceData.GeometryLayerData[0];
                    }
                    return curGld;
                }).FirstOrDefault();

                if (gld != null)
                {
                    return gld;
                }

                foreach (TreeNode node in Children)
                {
                    gld = node.GetFirstContainedGeometry();
                    if (gld != null)
                    {
                        return gld;
                    }
                }

                return null;
            }
            /// <summary>
            /// Collects source nodes in pre-order, this node's own first and then each child's
            /// subtree in turn, into a new list that the caller owns.
            /// </summary>
            public IEnumerable<SceneNodeData> GetAllSourceNodes()
            {
                List<SceneNodeData> results = new List<SceneNodeData>();

                results.AddRange(SourceNodes);
                foreach (TreeNode node in Children)
                {
                    results.AddRange(node.GetAllSourceNodes());
                }

                return results;
            }

            /// <summary>
            /// Post-order, so each child's subtree is pruned before the child itself is tested; the
            /// node it is called on is never removed, only its children.
            /// </summary>
            public void PruneEmpty()
            {
                foreach (TreeNode child in Children)
                {
                    child.PruneEmpty();
                }

                // RemoveAll runs after the loop because a List cannot be changed while a foreach
                // is enumerating it.
                Children.RemoveAll(x => x.GetFirstContainedGeometry() == null);

            }

            /// <summary>
            /// True for a node with no children and no source nodes; used by CollapseLeaves to drop
            /// the leaves it has emptied.
            /// </summary>
            private bool IsEmpty() { return Children.Count == 0 && SourceNodes.Count == 0; }

            // used to collapse our joint tree into a material to joint mapping.  It makes the layer 
            // our joints.
            public void CollapseLeaves()
            {
                // Leaf children hand their source nodes up to this node, and other children
                // recurse first; e.g. A with leaf B(b) and C with leaf D(d) ends as A(b) with
                // child C(d), because C is tested before its own recursion makes it a leaf.
                foreach (TreeNode child in Children)
                {
                    if (child.Children.Count == 0)
                    {
                        ImportSettingsGenerator.log.DebugFormat("Collapsing {0}", child.Name);
                        if (child.SourceNodes.Count > 0)
                        {
                            this.SourceNodes.AddRange(child.SourceNodes);
                            child.SourceNodes.Clear();
                        }
                    }
                    else
                    {
                        child.CollapseLeaves();
                    }
                }

                // This drops the leaves emptied above as well as leaves that never had source
                // nodes; a child that still has source nodes after recursing is kept.
                Children.RemoveAll(x => x.IsEmpty());
            }

            public void CollapseBeyond(int afterDepth)
            {
                // Descends afterDepth levels and then replaces each node's subtree at that depth
                // with a flat list of all source nodes below it; with 0 the node it is called on
                // is flattened.
                if (afterDepth > 0)
                {
                    foreach (TreeNode child in Children)
                    {
                        child.CollapseBeyond(afterDepth - 1);
                    }
                }
                else
                {
                    // GetAllSourceNodes builds a new list, so this snapshot survives the two Clear
                    // calls that follow and is added back as the node's only content.
                    var allSource = GetAllSourceNodes();
                    Children.Clear();
                    SourceNodes.Clear();
                    SourceNodes.AddRange(allSource);
                }
            }

        }

        /// <summary>
        /// Recursively mirrors the tree as mapping groups: a named node creates a group under the
        /// parent group, and an unnamed node reuses the parent group so its children attach one
        /// level up.
        /// </summary>
        private static void MapTree(ImportMapping mapping, TreeNode source, IImportMappingGroup parent)
        {
            Log.Debug(source.Name);

            IImportMappingGroup mappingGroup = source.Name == null ? parent : mapping.CreateGroup(source.Name, parent);
            if (source.SourceNodes.Count > 0)
            {
                // Source nodes met before any group exists, such as those on the unnamed top node,
                // go into a top-level group named "*".
                if (mappingGroup == null) mappingGroup = mapping.CreateGroup("*", null);
                mappingGroup.AssignNodeIds(source.SourceNodes.Select(x => x.SceneNodeId));
            }

            if (source.Children.Count <= 0)
            {
                return;
            }

            // The braces in the debug log mark the nesting of the groups being created.
            Log.Debug("{");
            foreach (TreeNode sourceChild in source.Children)
            {
                MapTree(mapping, sourceChild, mappingGroup);
            }
            Log.Debug("}");
        }

        /// <summary>
        /// Starts with a "Default Material" group that holds every root id, then files each node in
        /// a table keyed by material name, group name and file Uri, and finally creates groups from
        /// that table according to the grouping type.
        /// </summary>
        private static ImportMapping GenerateDefaultMaterialMapping(IImportDataSource dataSource, ImportMaterialMappingGroupingTypes materialGroupingType, bool importDecals)
        {
            ImportMapping mapping = new ImportMapping();
            IImportMappingGroup defaultMaterialGroup = mapping.CreateGroup("Default Material");
            foreach (ITreeNode<SceneNodeId> rootid in dataSource.Info.GetSceneNodeIdTrees())
            {
                defaultMaterialGroup.AddRootNodeId(rootid.Data);
            }

            // combination of material name and layer name
            IList<SceneNodeId> sceneNodeIds = dataSource.Info.GetSceneNodeIds();
            // A node id can appear under several key triples: one per material and group pair on
            // its layer.
            IntersectionTableThreeKey<string, string, Uri, SceneNodeId> meshMaterialGeometryMap = new IntersectionTableThreeKey<string, string, Uri, SceneNodeId>();
            List<DecalData> decals = new List<DecalData>();
            foreach (SceneNodeId nodeId in sceneNodeIds)
            {
                SceneNodeData nodeData = dataSource.GetData(nodeId);
                GeometryLayerData layer = null;
                DecalData decal = nodeData.DecalData;
                // Only the first geometry layer is read, mesh before NURBS; a node with neither
                // falls to the default material and group.
                if (nodeData.MeshData != null && nodeData.MeshData.GeometryLayerData != null && nodeData.MeshData.GeometryLayerData.Count > 0)
                {
                    layer = nodeData.MeshData.GeometryLayerData[0];
                      
                }
                else if (nodeData.NurbsSurfaceData != null && nodeData.NurbsSurfaceData.GeometryLayerData != null && nodeData.NurbsSurfaceData.GeometryLayerData.Count > 0)
                {
                    layer = nodeData.NurbsSurfaceData.GeometryLayerData[0];
                }

                if (layer != null)
                {


                    // if we have materials
                    if (layer.Materials != null && layer.Materials.Data != null && layer.Materials.Data.Count > 0)
                    {
                        // loop through them
                        foreach (MaterialData curMaterialData in layer.Materials.Data)
                        {
                            // A node is added once for each material and group pair, e.g. 2
                            // materials and 3 groups give 6 entries for the same id; the Contains
                            // check stops repeated names from adding the same entry twice.
                            if (layer.Groups != null && layer.Groups.Data != null && layer.Groups.Data.Count > 0)
                            {
                                foreach (Daldarix.Exchange.Scene.Types.GroupData curGroup in layer.Groups.Data)
                                {
                                    // if we don't already have a mapping for this material/layer combination
                                    if (!meshMaterialGeometryMap.Contains(curMaterialData.Name, curGroup.Name, nodeId.Uri, nodeId))
                                    {
                                        // create a new material group
                                        meshMaterialGeometryMap.Add(curMaterialData.Name, curGroup.Name, nodeId.Uri, nodeId);
                                    }
                                }
                            }
                            else
                            {
                                if (!meshMaterialGeometryMap.Contains(curMaterialData.Name, "Default Group", nodeId.Uri, nodeId))
                                {
                                    // create a new material group
                                    meshMaterialGeometryMap.Add(curMaterialData.Name, "Default Group", nodeId.Uri, nodeId);
                                }
                            }

                        }
                    }
                    else // no material on this geometry use name as is  
                    {
                        // With no materials, the literal "Default Material" stands in as the
                        // material key, so such nodes join the group created at the top of this
                        // method when grouping by material.
                        if (layer.Groups != null && layer.Groups.Data != null && layer.Groups.Data.Count > 0)
                        {
                            foreach (Daldarix.Exchange.Scene.Types.GroupData curGroup in layer.Groups.Data)
                            {
                                // if we don't already have a mapping for this material/layer combination
                                if (!meshMaterialGeometryMap.Contains("Default Material", curGroup.Name, nodeId.Uri, nodeId))
                                {
                                    // create a new material group
                                    meshMaterialGeometryMap.Add("Default Material", curGroup.Name, nodeId.Uri, nodeId);
                                }
                            }
                        }
                        else
                        {
                            if (!meshMaterialGeometryMap.Contains("Default Material", "Default Group", nodeId.Uri, nodeId))
                            {
                                // create a new material group
                                meshMaterialGeometryMap.Add("Default Material", "Default Group", nodeId.Uri, nodeId);
                            }
                        }
                    }
                }
                else
                {
                    // Nodes with no geometry layer are still entered, under both default names, so
                    // every id from the source ends up in the table.
                    if (!meshMaterialGeometryMap.Contains("Default Material", "Default Group", nodeId.Uri, nodeId))
                    {
                        // create a new material group
                        meshMaterialGeometryMap.Add("Default Material", "Default Group", nodeId.Uri, nodeId);
                    }
                }
                

                // Decals are gathered here and applied after the loop, so every node is already in
                // the table when a decal looks up the nodes it maps to.
                if (decal != null)
                {
                    decals.Add(decal);
                }
            }

            foreach (DecalData decal in decals)
            {
                // Decal renaming happens only when decals are imported and the grouping type is
                // not Collection_OneLevelDown_Material_Leaves.
                if (importDecals && decal!=null && materialGroupingType != ImportMaterialMappingGroupingTypes.Collection_OneLevelDown_Material_Leaves)
                {

                    foreach (SceneNodeId sn in decal.MappedGeometryNodes)
                    {
                        // The check skips mapped nodes that are not in the table.
                        if (meshMaterialGeometryMap.GetAllValues().Contains(sn))
                        {
                            // All entries of the mapped node are removed and one is added back
                            // from the first entry's keys, so its other material and group pairs
                            // are dropped; e.g. material "Steel", decal "Logo" and full name
                            // "Body|Panel" give the material key "Steel : Logo : Body Panel".
                            IList<IntersectionTableThreeKey<string, string, Uri, SceneNodeId>.Entry<string, string, Uri>> result = meshMaterialGeometryMap.GetEntries(sn);
                            meshMaterialGeometryMap.Remove(sn);
                            sn.DecalPresent = true;
                             meshMaterialGeometryMap.Add(result[0].KeyA + " : " + decal.Name+ " : " + (sn.Name.FullName.Replace("|", " " )), result[0].KeyB, sn.Uri, sn);

                        }
                    }
                }
                

               

                
            }

            switch (materialGroupingType)
            {
                case ImportMaterialMappingGroupingTypes.Flatten:
                {
                    // Flatten puts every id in the table into a single group named "All".
                    IImportMappingGroup itemMaterialGroup = CreateOrGetGroup(mapping, "All");
                    itemMaterialGroup.AssignNodeIds(meshMaterialGeometryMap.GetAllValues());
                    break;
                }

                // These four types all group by material name here; the three tree types differ
                // only in the joint mapping built by the caller.
                case ImportMaterialMappingGroupingTypes.Material:
                case ImportMaterialMappingGroupingTypes.GroupAndMaterial:
                case ImportMaterialMappingGroupingTypes.Collection_OneLevelDown_Material_Leaves:
                case ImportMaterialMappingGroupingTypes.OneLevelDown_Leaves:
                {
                    // Create MaterialGroup for each grouping and add geometryNodeIds in question to the grouping
                    IList<string> materialNames = meshMaterialGeometryMap.GetKeysA();
                    foreach (string materialName in materialNames)
                    {
                        IImportMappingGroup itemMaterialGroup = CreateOrGetGroup(mapping, materialName);
                        itemMaterialGroup.AssignNodeIds(meshMaterialGeometryMap.GetValuesForKeyA(materialName));
                    }
                    break;
                }

                // Layer groups by the group-name key, which holds "Default Group" for layers
                // without groups.
                case ImportMaterialMappingGroupingTypes.Layer:
                {
                    // Create MaterialGroup for each grouping and add refNodes in question to the grouping
                    IList<string> layerNames = meshMaterialGeometryMap.GetKeysB();
                    foreach (string layerName in layerNames)
                    {
                        IImportMappingGroup itemMaterialGroup = CreateOrGetGroup(mapping, layerName);
                        itemMaterialGroup.AssignNodeIds(meshMaterialGeometryMap.GetValuesForKeyB(layerName));
                    }
                    break;
                }

                // Only keys with more than one distinct value appear in the group name, e.g.
                // materials {Steel, Glass} with the single layer "Walls" give "{0}" and names
                // "Steel" and "Glass", while two or more of each give names like "Steel:Walls".
                case ImportMaterialMappingGroupingTypes.MaterialAndLayer:
                {
                    IList<string> materialNames = meshMaterialGeometryMap.GetKeysA();
                    IList<string> layerNames = meshMaterialGeometryMap.GetKeysB();

                    StringBuilder groupNameFormat = new StringBuilder();
                    if (materialNames.Count > 1) groupNameFormat.Append("{0}");
                    if (layerNames.Count > 1)
                    {
                        if (groupNameFormat.Length > 0) groupNameFormat.Append(":");
                        groupNameFormat.Append("{1}");
                    }

                    foreach (string materialName in materialNames)
                    {
                        foreach (string layerName in layerNames)
                        {
                            IList<SceneNodeId> grouping = meshMaterialGeometryMap.GetValuesForKeysAB(materialName, layerName);
                            // Material and layer pairs that never occurred together are skipped,
                            // so no empty groups are created.
                            if (grouping.Count > 0)
                            {
                                IImportMappingGroup itemMaterialGroup = CreateOrGetGroup(mapping, string.Format(groupNameFormat.ToString(), materialName, layerName));
                                itemMaterialGroup.AssignNodeIds(grouping);
                            }
                        }
                    }
                    break;
                }

                // Same naming scheme as MaterialAndLayer with the file name as a third part, e.g.
                // two files and one material and layer give names like "frame" and "bracket".
                case ImportMaterialMappingGroupingTypes.Material_Layer_File:
                {
                    IList<string> materialNames = meshMaterialGeometryMap.GetKeysA();
                    IList<string> layerNames = meshMaterialGeometryMap.GetKeysB();
                    IList<Uri> fileURIs = meshMaterialGeometryMap.GetKeysC();

                    StringBuilder groupNameFormat = new StringBuilder();
                    if (materialNames.Count > 1) groupNameFormat.Append("{0}");
                    if (layerNames.Count > 1)
                    {
                        if (groupNameFormat.Length > 0) groupNameFormat.Append(":");
                        groupNameFormat.Append("{1}");
                    }
                    if (fileURIs.Count > 1)
                    {
                        if (groupNameFormat.Length > 0) groupNameFormat.Append(":");
                        groupNameFormat.Append("{2}");
                    }

                    // incase the user chose group by file, but there is just 1 file in the model
                    if(groupNameFormat.Length == 0)
                    {
                        groupNameFormat.Append("{0}");
                    }

                    foreach (string materialName in materialNames)
                    {
                        foreach (string layerName in layerNames)
                        {
                            foreach (Uri uri in fileURIs)
                            {
                                IList<SceneNodeId> nodeIDs = meshMaterialGeometryMap.GetValues(materialName, layerName, uri);
                                if (nodeIDs.Count > 0)
                                {
                                    IImportMappingGroup itemMaterialGroup = CreateOrGetGroup(mapping, string.Format(groupNameFormat.ToString(), materialName, layerName, GetGroupNameFromUri(uri)));
                                    itemMaterialGroup.AssignNodeIds(nodeIDs);
                                }
                            }
                        }
                    }
                    break;
                }

                // Any grouping type not listed above stops the import with an exception.
                default:
                    throw new ApplicationException("Unexpected ImportMaterialMappingGroupingTypes flags");
            }

            return mapping;
        }

        private static string GetGroupNameFromUri(Uri uri)
        {
            return System.IO.Path.GetFileNameWithoutExtension(uri.LocalPath);
        }

        /// <summary>
        /// Returns the existing group when the name is taken, so pairs that format to the same name
        /// share one group; a material named "Default Material" reuses the group created first,
        /// which also holds the root ids.
        /// </summary>
        private static IImportMappingGroup CreateOrGetGroup(IImportMapping mapping, string groupName)
        {
            if (mapping.ContainsGroup(groupName))
            {
                return mapping.GetGroup(groupName);
            }
            return mapping.CreateGroup(groupName);
        }
        /// <summary>
        /// Builds one group per scene node that has a transform (animated, unless all transforms
        /// are kept) or animated opacity, nested under the group of its nearest parent; every other
        /// node is assigned to its parent's group or the top-level group.
        /// </summary>
        private static ImportMapping GenerateDefaultJointMapping(IImportDataSource dataSource)
        {
            // create 1 joint mapping group per scene node with a transformation - name that group after the scene node...
            IList<SceneNodeId> sceneNodeIds = dataSource.Info.GetSceneNodeIds();

            ImportMapping importMapping = new ImportMapping();
            // The caller returns before reaching here when the id list is empty, so index 0
            // exists; the first id's PartialName names the top-level group.
            IImportMappingGroup topLevelJointGroup = importMapping.CreateGroup(sceneNodeIds[0].Name.PartialName);

            foreach (SceneNodeId sceneNodeId in sceneNodeIds)
            {
                IImportMappingGroup jointMappingGroupForParent = topLevelJointGroup;
                SceneNodeId parentId = dataSource.Info.FindParentSceneNodeIdOf(sceneNodeId);
                if (parentId == null && !sceneNodeId.IsRoot)
                {
                    // the following code makes top-level scene nodes parented by a root node
                    parentId = sceneNodeId.CreateParentId();
                }
                if (parentId != null)
                {
                    // The parent's group is found only if the parent was assigned earlier in this
                    // loop, so it relies on parents preceding their children in the id list;
                    // otherwise the top-level group is used.
                    IList<IImportMappingGroup> jointMappingGroupsForParent = importMapping.GetGroups(parentId);
                    jointMappingGroupForParent = (jointMappingGroupsForParent == null || jointMappingGroupsForParent.Count == 0) ? topLevelJointGroup : jointMappingGroupsForParent[0];
                }

                IImportMappingGroup jointMappingGroupForNode = jointMappingGroupForParent;
                SceneNodeData nodeData = dataSource.GetData(sceneNodeId);

                //only test for local transforms when the transform has animation or when we preserve node transforms
                bool shouldCreateMappingGroup = nodeData.LocalTransformationData != null;
                if (!dataSource.Info.CreateAllTransformData && shouldCreateMappingGroup)
                {
                    shouldCreateMappingGroup = nodeData.LocalTransformationData.ContainsAnimationData;
                }
                shouldCreateMappingGroup = shouldCreateMappingGroup || ((AnimatableProperty)nodeData.Opacity).ContainsAnimationData;

                if (shouldCreateMappingGroup)
                {
                    string proposedName = sceneNodeId.Name.PartialName;
                    if (string.IsNullOrEmpty(proposedName))
                    {
                        proposedName = "Root";
                    }
                    // Duplicate names get a counter starting at 2, e.g. three nodes named "Arm"
                    // give groups "Arm", "Arm 2" and "Arm 3"; an empty name becomes "Root" first.
                    string rootProposedName = proposedName;
                    int count = 2;
                    while (importMapping.ContainsGroup(proposedName))
                    {
                        proposedName = string.Format("{0} {1}", rootProposedName, count++);
                    }
                    jointMappingGroupForNode = importMapping.CreateGroup(proposedName, jointMappingGroupForParent);
                }

                // A node without its own group is assigned to its parent's group, which folds
                // static children into the nearest ancestor group.
                jointMappingGroupForNode.AssignNodeId(sceneNodeId);
            }
            return importMapping;
        }
    }
    }
