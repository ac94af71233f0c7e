/*
 * Turns an open SolidWorks part or assembly into Visualize part instances, materials, decals and a
 * floor. Initialize must run before Build: it captures the root document, its active configuration
 * and the grouping mode, and resets the builders and the shared BuildPartsCache. Build walks the
 * document, directly for a part and through the feature tree for an assembly. On the way it
 * records appearance and decal assignments per SolidWorks entity and hands each face or graphics
 * body to BuildMesh, which accumulates meshes in the cache. AddVisualizeParts then turns those
 * cached meshes into parts with built materials, attaches decals to the parts made for their
 * faces, and adds the scene floor.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Import.Builders;
using Daldarix.Common.Import.Processors;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.SolidWorksUtils;
using Daldarix.LocalizationResources.CommonResources;
using SolidWorks.Visualize.Implementation.Utils;
using SolidWorks.Visualize.Implementation.Wrappers;
using SolidWorks.Visualize.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Float3 = Daldarix.Exchange.Common.Types.Float3;
using Matrix34 = Daldarix.Common.Base.Types.Matrix34;

namespace SolidWorks.Visualize.Implementation.Build;

/// <summary>
/// Per-run state lives in the properties and fields below and in _cache, and Initialize resets
/// them, so each Build works on the document given to the preceding Initialize.
/// </summary>
public class BuildParts
{
    /// <summary>
    /// Compared with IBody2.GetType() in TraverseSwPartBodies; a match sends the body to the
    /// facet-based TraverseSwGraphicsBody instead of per-face traversal.
    /// </summary>
    private const int GraphicsBodyType = 7;
    /// <summary>
    /// UpdateTextureDictionary fetches a SolidWorks Texture only for appearances with this or the
    /// bitmap mapping type; any other mapping type gets no texture entry.
    /// </summary>
    private const int ProjectionMappingType = 2;
    private const int BitmapMappingType = 3;

    private readonly IObjectNameManager _objectNameManager;
    private readonly IProjectPackageDataStoreProvider _projectDataStoreProvider;
    private readonly IUndoRedoDataProvider _undoRedoDataProvider;
    private readonly IUndoRedoManager _undoRedoManager;
    private readonly BuildMesh _meshBuilder;
    private readonly BuildMaterial _materialBuilder;
    private readonly BuildDecal _decalBuilder;
    /// <summary>
    /// Shared by every traversal step and passed into BuildMesh: entity-to-material ids, render
    /// materials, textures, tree-node groups, decal/face maps and the mesh caches that
    /// AddVisPartsAndMaterials later consumes.
    /// </summary>
    private readonly BuildPartsCache _cache;
    private SolidWorks.Interop.sldworks.ModelDoc2 SwModel { get; set; }
    private SolidWorks.Interop.sldworks.Configuration SwModelConfig { get; set; }
    /// <summary>
    /// Component being traversed; it selects component bodies, maps faces and features into
    /// assembly context, and supplies names. Only Initialize (null) and TraverseComponent set it,
    /// so after the first component it keeps the last one visited.
    /// </summary>
    private SolidWorks.Interop.sldworks.Component2 CurrentComponent { get; set; }
    private PartGroupingMode_e PartGroupingMode { get; set; }
    /// <summary>
    /// Model that AddVisPart adds each new part to; set by Build.
    /// </summary>
    private IModelInstanceDataModel _vizModel;
    /// <summary>
    /// Root of the assembly tree; it wraps no SolidWorks object, which is how TraverseTreeRecursive
    /// recognises top-level nodes.
    /// </summary>
    private TreeNodeSW _rootNode;

    public BuildParts(IObjectNameManager objectNameManager,
        IProjectPackageDataStoreProvider projectDataStoreProvider,
        IUndoRedoDataProvider undoRedoDataProvider,
        IUndoRedoManager undoRedoManager,
        BuildMesh meshBuilder,
        BuildMaterial materialBuilder,
        BuildDecal decalBuilder)
    {
        _objectNameManager = objectNameManager;
        _projectDataStoreProvider = projectDataStoreProvider;
        _undoRedoDataProvider = undoRedoDataProvider;
        _undoRedoManager = undoRedoManager;
        _meshBuilder = meshBuilder;
        _materialBuilder = materialBuilder;
        _decalBuilder = decalBuilder;
        // Each BuildParts owns its cache; Initialize clears it for the next run.
        _cache = new BuildPartsCache();
    }

    public void Initialize(SolidWorks.Interop.sldworks.ModelDoc2 swModel, PartGroupingMode_e partGroupingMode)
    {
        SwModel = swModel;
        // Captured once from the root document; UpdateTextureDictionary passes this configuration
        // name for every texture lookup, including component and face textures.
        SwModelConfig = swModel.ConfigurationManager.ActiveConfiguration;
        PartGroupingMode = partGroupingMode;

        // Must start as null so a part document takes the no-component path in TraverseSwBodies
        // and its faces and features are stored without assembly translation.
        CurrentComponent = null;

        _materialBuilder.Initialize();
        _meshBuilder.Initialize(swModel, partGroupingMode);
        _cache.Initialize();
    }

    /// <summary>
    /// Requires Initialize to have been called first; traversal builds into vizModel through
    /// AddVisPart.
    /// </summary>
    public void Build(IModelInstanceDataModel vizModel)
    {
        _vizModel = vizModel;
        TraverseSwModel();
    }

    private void TraverseSwModel()
    {
        Log.Info("TraverseSwModel");

        // Gather some model level properties
        if (_cache.EntitiesToMaterialId.TryGetValue(SwModel, out uint materialId))
        {
            UpdateTextureDictionary(materialId, SwModel.Extension.GetTexture);
        }

        // Root-level decals are collected before traversal so the face/decal maps exist when faces
        // are meshed and flagged for decals.
        BuildModDocDecalList(SwModel);

        if (SwHelpers.IsPartModel(SwModel))
        {

            // Appearances must be mapped to entities before TraversePart looks up part, body, face
            // and feature material ids; CurrentComponent is null here, so entities are stored
            // untranslated.
            BuildModDocAppearanceList(SwModel, null);
            // A part document is placed at the identity transform with no component override
            // (material id 0) and not hidden; the title serves as the component name.
            TraversePart(SwModel, 0, Matrix34.Identity, false, SwModel.GetTitle());
        }
        else if (SwHelpers.IsAssemblyModel(SwModel))
        {
            // Every component has to be loaded if there is an assembly feature
            // It also ensures that the components are resolved.
            // lightweight components doesnt have the bodies info
            ((SolidWorks.Interop.sldworks.AssemblyDoc)SwModel).ResolveAllLightWeightComponents(true);

            //Traverse the model tree
            SolidWorks.Interop.sldworks.TreeControlItem item = SwModel.FeatureManager.GetFeatureTreeRootItem2(0);
            // Root node with no SolidWorks object; its direct children become top-level groups in
            // hierarchical mode.
            _rootNode = new TreeNodeSW(null, null);
            BuildModDocAppearanceList(SwModel, _rootNode);
            // Component traversal and group creation happen during this walk, and
            // AddVisualizeParts then builds parts from what was cached.
            TraverseTreeRecursive(item, _rootNode);
        }
        
        // create the visualize part and material instances for the meshes and decals in the cache
        AddVisualizeParts();
    }

    /// <summary>
    /// Depth-first walk of the feature tree. Only kept items get a TreeNodeSW; the others pass
    /// their parent node down, so their children attach to the nearest kept ancestor.
    /// </summary>
    private void TraverseTreeRecursive(SolidWorks.Interop.sldworks.TreeControlItem item, TreeNodeSW parentNode)
    {
        if (item == null)
        {
            return;
        }
        var swObj = item.Object;

        // History folder entries are skipped together with their children; the parent's
        // GetFirstChild/GetNext loop carries on with the next sibling.
        if (swObj is SolidWorks.Interop.sldworks.Feature { } featObj
            && featObj.GetTypeName2() == "HistoryFolder")
        {
            return;
        }

        // Kept items are unsuppressed components, documents, and unsuppressed features whose type
        // name is listed in SwHelpers.TypesToCheck.
        var addNode = false;
        if ((swObj is SolidWorks.Interop.sldworks.Component2 compSw && !compSw.IsSuppressed()) ||
            swObj is SolidWorks.Interop.sldworks.AssemblyDoc ||
            swObj is SolidWorks.Interop.sldworks.PartDoc ||
            swObj is SolidWorks.Interop.sldworks.ModelDoc2)
        {
            addNode = true;
        }
        else if (swObj is SolidWorks.Interop.sldworks.Feature { } feature)
        {
            // Suppression state comes back as an array; only its first entry is checked.
            bool[] isSup = feature.IsSuppressed2(1, null);
            var ftype = feature.GetTypeName2();

            if (!isSup[0] && SwHelpers.TypesToCheck.Contains(ftype))
            {
                addNode = true;
            }
        }
        
        // Defaults to the parent so skipped items stay transparent in the node hierarchy.
        var treeNode = parentNode;
        if (addNode)
        {
            treeNode = new TreeNodeSW(swObj, parentNode);
            
            // Create a part group if it doesnt already exist
            if (!_cache.TreeNodeToPartGroupDictionary.TryGetValue(treeNode, out _))
            {
                Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel parent = null;
                
                // A parent without a SolidWorks object is the root node, so the group is made
                // without an owner.
                if (treeNode.Parent.SolidWorksObject == null)
                {
                    // If it has no component parent
                    parent = AddGroup(treeNode, null);
                }
                else if (_cache.TreeNodeToPartGroupDictionary.TryGetValue(parentNode, out var partParent))
                {
                    // It has a parent node. Use its part instance data model as parent
                    parent = AddGroup(treeNode, partParent);
                }
                else
                {
                    // Parent node has no recorded group, so the group is made at the top level.
                    parent = AddGroup(treeNode, null);
                }
                // In non-hierarchical modes AddGroup returns null, so the node is still recorded
                // but with a null group.
                _cache.TreeNodeToPartGroupDictionary[treeNode] = parent;
            }
            // Keyed by full component path, which GetCompTreeNodeAndParent later matches against
            // mesh cache model names; a later node with the same path replaces the earlier one.
            _cache.PartGroupingDictionary[treeNode.FullComponentPath] = treeNode;

            // A component's bodies are traversed when its node is created, before its children in
            // the tree are visited.
            if (swObj is SolidWorks.Interop.sldworks.Component2)
            {
                TraverseComponent(treeNode);
            }
        }

        // Sibling iteration through GetFirstChild/GetNext; each child recurses with this node as
        // its parent.
        var nodeItem = item.GetFirstChild();
        while (nodeItem != null)
        {
            TraverseTreeRecursive(nodeItem, treeNode);
            nodeItem = nodeItem.GetNext();
        }

    }

    /// <summary>
    /// Prepares one assembly component for meshing: applies its referenced configuration, gathers
    /// its appearances and decals, resolves its override material, transform and hidden state, then
    /// traverses its bodies.
    /// </summary>
    private void TraverseComponent(TreeNodeSW compTreeNode)
    {
        var component = compTreeNode.SolidWorksObject as SolidWorks.Interop.sldworks.Component2;

        // Components with a suppression state of 0 are skipped before CurrentComponent is changed.
        if (component.GetSuppression2() == 0)
        {
            return;
        }

        // Current component for returning geomety based on configurations
        CurrentComponent = component;

        // Without a loaded model document there is nothing to mesh, though CurrentComponent has
        // already been switched to this component.
        SolidWorks.Interop.sldworks.ModelDoc2 model = component.GetModelDoc2();
        if (model == null)
        {
            return;
        }
        var childCompConfig = component.ReferencedConfiguration;
        var activeConfig = model.ConfigurationManager.ActiveConfiguration.Name;
        // Switches the component's document to the configuration the assembly references when it
        // differs from the active one (case-insensitive), so the bodies read next match what the
        // assembly shows.
        if (!string.Equals(childCompConfig, activeConfig, StringComparison.OrdinalIgnoreCase))
        {
            model.ShowConfiguration2(childCompConfig);
        }

        // Get the appearance overrides at the root level
        BuildModDocAppearanceList(CurrentComponent, compTreeNode);
        // Appearances are built with CurrentComponent set, so face and feature keys are the
        // component's assembly-context entities that the body traversal later enumerates.
        BuildModDocDecalList(model);

        // Get the appearance override for the component
        uint materialId = GetCompApperanceOverrideId(component, compTreeNode);

        // The component bodies are read only to compute the component's placement here;
        // TraversePart reads them again.
        object[] bodyInfo = (object[])component.GetBodies3(-1, out _);
        Matrix34 pos = BuilderHelpers.GetComponentTransform(component, bodyInfo);
        // Non-hierarchical modes have no group parts to carry parent visibility, so an inherited
        // hide counts: a visible part under a hidden subassembly is passed as hidden. In
        // hierarchical mode only the node's own flag counts, because the hidden group above
        // already hides it.
        bool isHiddenComp = PartGroupingMode != PartGroupingMode_e.Hierarchical ? compTreeNode.IsHidden || compTreeNode.ParentHidden : compTreeNode.IsHidden;

        TraverseSwComponent(component, materialId, pos, isHiddenComp);
    }

    /// <summary>
    /// Create a template group for everything except for non-hierarchical mode where a group for materials will be created at the end
    /// </summary>
    /// <param name="treeNode"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    private Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel AddGroup(TreeNodeSW treeNode, Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel parent)
    {
        if (PartGroupingMode == PartGroupingMode_e.Hierarchical)
        {
            // Group part with no mesh or material; its visibility comes from the node's own hidden
            // flag.
            return AddVisPart(treeNode.Name, parent, treeNode.IsHidden, null, null, null, null, null);
        }
        // Callers store this null group, and AddVisualizeParts later supplies the merged root
        // group instead.
        return null;
    }

    /// <summary>
    /// Returns 0 unless the node has a component override. The outermost ancestor with a material
    /// wins, because the loop keeps overwriting while it climbs. Example: bolt (id 5) in sub (id 9)
    /// in top (id 12) gives 12; if only the bolt has an id, the result is 5.
    /// </summary>
    private uint GetCompApperanceOverrideId(SolidWorks.Interop.sldworks.Component2 swComp, TreeNodeSW treeNode)
    {
        if (treeNode.HasComponentOverride)
        {
            // A missing entry leaves materialId at 0, which skips the texture update.
            _ = _cache.EntitiesToMaterialId.TryGetValue(swComp, out uint materialId);
            if (materialId != 0)
            {
                UpdateTextureDictionary(materialId, swComp.GetTexture);
            }
            
            // Walks up through parent components; each hit also records that ancestor's texture.
            SolidWorks.Interop.sldworks.Component2 parentComp = swComp.GetParent();
            while (parentComp != null)
            {
                if (_cache.EntitiesToMaterialId.TryGetValue(parentComp, out uint parentMaterialId))
                {
                    materialId = parentMaterialId;
                    UpdateTextureDictionary(materialId, parentComp.GetTexture);
                }
                parentComp = parentComp.GetParent();
            }
            return materialId;
        }
        return 0;
    }

    /// <summary>
    /// Traverse a child SolidWorks component
    /// </summary>
    /// <param name="swChildComp"></param>
    /// <param name="compAppearanceId"></param>
    /// <param name="position"></param>
    /// <param name="isHiddenComp"></param>
    private void TraverseSwComponent(SolidWorks.Interop.sldworks.Component2 swChildComp, uint compAppearanceId, Matrix34 position, bool isHiddenComp)
    {
        // Same suppression-state check as TraverseComponent, so this method can be called on its
        // own.
        if (swChildComp.GetSuppression2() == 0)
        {
            return;
        }

        // Only part documents produce geometry; a subassembly's parts are reached through their
        // own tree nodes.
        SolidWorks.Interop.sldworks.ModelDoc2 swChildCompModelDoc = swChildComp.GetModelDoc2();

        // Only parts are rendered...
        if (SwHelpers.IsPartModel(swChildCompModelDoc))
        {
            TraversePart(swChildCompModelDoc, compAppearanceId, position, isHiddenComp, SwHelpers.GetComponentName(swChildComp.Name2, true));
        }
    }
    /// <summary>
    /// Traverse a part in a SolidWorks assembly
    /// </summary>
    /// <param name="model">Part document</param>
    /// <param name="isHiddenComp">Indicates if the component is hidden entirely</param>
    private void TraversePart(SolidWorks.Interop.sldworks.ModelDoc2 model, uint compAppearanceID, Matrix34 position, bool isHiddenComp, string compName)
    {
        // Anything that is not a part document yields nothing.
        SolidWorks.Interop.sldworks.PartDoc swPart = model as SolidWorks.Interop.sldworks.PartDoc;
        if (swPart == null)
        {
            return;
        }
        // Falls back to the document title when no component name is given.
        if (string.IsNullOrEmpty(compName))
        {
            compName = model.GetTitle();
        }

        // A part without an assigned appearance gets a default one, registered under both the
        // material map and the part, so later bodies and faces always have a non-zero fallback id.
        if (!_cache.EntitiesToMaterialId.TryGetValue(swPart, out var partAppearanceID))
        {
            SwRenderMaterial mat = SwHelpers.CreateDefaultSwPartAppearance(model);
            partAppearanceID = mat.MaterialId;
            _cache.MaterialIdToSwRenderMaterial[mat.MaterialId] = mat;
            _cache.EntitiesToMaterialId[swPart] = mat.MaterialId;
        }

        // Part bodies come from the part document itself; component bodies exist only when a
        // component is current.
        object partBodies = swPart.GetBodies2(-1, false);
        object componentBodies = CurrentComponent?.GetBodies3(-1, out object _);
        // TraverseSwBodies decides which of the two body arrays is used.
        TraverseSwBodies((Array)partBodies, (Array)componentBodies, compAppearanceID, partAppearanceID, position, isHiddenComp, model, compName);
    }

    /// <summary>
    /// Depending on if a CurrentComponent is available and componentBodies are provided traverse either those or the entire model
    /// </summary>
    /// <param name="partBodies"></param>
    /// <param name="componentBodies"></param>
    /// <param name="componentMaterialId"></param>
    /// <param name="partMaterialId"></param>
    /// <param name="position"></param>
    /// <param name="isHiddenComp"></param>
    /// <param name="model"></param>
    /// <param name="compName"></param>
    private void TraverseSwBodies(Array partBodies, Array componentBodies, uint componentMaterialId, uint partMaterialId, Matrix34 position, bool isHiddenComp, SolidWorks.Interop.sldworks.ModelDoc2 model, string compName)
    {
        // A current component with no component bodies is treated as a subassembly.
        bool isSubAssembly = CurrentComponent != null && componentBodies == null;
        // Part bodies are used for a standalone part (no component) or the subassembly case;
        // otherwise component bodies are used when present, and if neither applies nothing is
        // traversed.
        if ((CurrentComponent == null && partBodies != null) || isSubAssembly)
        {
            if (isSubAssembly)
            {
                // The placement is recomputed from the part bodies because there are no component
                // bodies to derive it from.
                position = BuilderHelpers.GetComponentTransform(CurrentComponent, (object[])partBodies);
            }
            TraverseSwPartBodies(partBodies, componentMaterialId, partMaterialId, position, isHiddenComp, model, compName);
        }
        else if (componentBodies != null)
        {
            // If there is a component passed together with componentBodies then it is a component level traversal.
            // Get the graphics bodies for the components
            TraverseSwComponentBodies(componentBodies, componentMaterialId, partMaterialId, position, isHiddenComp, model, compName);
        }
    }

    /// <summary>
    /// Traverse the SolidWorks body
    /// </summary>
    /// <param name="componentBodies">component bodies</param>
    /// <param name="componentMaterialId">Material override dependent on the component or section it belongs to in the feature tree</param>
    /// <param name="partMaterialId"></param>
    /// <param name="position"></param>
    /// <param name="isHiddenComp"></param>
    private void TraverseSwComponentBodies(Array componentBodies, uint componentMaterialId, uint partMaterialId, Matrix34 position, bool isHiddenComp, SolidWorks.Interop.sldworks.ModelDoc2 model, string compName)
    {
        // An empty or missing body array produces no meshes.
        if (componentBodies == null || componentBodies.Length == 0)
        {
            return;
        }

        // Component bodies all go through per-face traversal; the graphics-body check is made only
        // for part bodies.
        foreach (SolidWorks.Interop.sldworks.Body2 swGrBody in componentBodies)
        {
            // Body overrides come from BuildModDocAppearanceList; a missing entry leaves 0,
            // meaning no override.
            _cache.EntitiesToMaterialId.TryGetValue(swGrBody, out uint bodyMaterialId);
            
            // If the body didnt have any material override, use the part materialId
            var materialIdToUse = bodyMaterialId == 0 ? partMaterialId : bodyMaterialId;
            // Records the texture for whichever material (body or part) applies to the body.
            UpdateTextureDictionary(materialIdToUse, swGrBody.GetTexture);

            // An invisible body marks its faces hidden, on top of any component-level hide.
            TraverseSwFaces(swGrBody, componentMaterialId, bodyMaterialId == 0 ? partMaterialId : bodyMaterialId, position, isHiddenComp, !swGrBody.Visible, model, compName);
        }
    }

    /// <summary>
    /// Traverse the SolidWorks bodies in the part
    /// </summary>
    /// <param name="partBodies">Part bodies</param>
    /// <param name="componentMaterialId">Material override dependent on the component or section it belongs to in the feature tree</param>
    /// <param name="partMaterialId"></param>
    /// <param name="position"></param>
    /// <param name="isHiddenComp"></param>
    private void TraverseSwPartBodies(Array partBodies, uint componentMaterialId, uint partMaterialId, Matrix34 position, bool isHiddenComp, SolidWorks.Interop.sldworks.ModelDoc2 model, string compName)
    {
        // An empty or missing body array produces no meshes.
        if (partBodies == null || partBodies.Length == 0)
        {
            return;
        }

        for (int partIndex = 0; partIndex < partBodies.Length; partIndex++)
        {
            // Indexed access on the untyped Array; each element is cast to Body2.
            SolidWorks.Interop.sldworks.Body2 body = (SolidWorks.Interop.sldworks.Body2)partBodies.GetValue(partIndex);

            // Get Material override from model feature tree
            _cache.EntitiesToMaterialId.TryGetValue(body, out uint bodyMaterialId);

            // If the body didnt have any material override, use the part materialId
            var materialIdToUse = bodyMaterialId == 0 ? partMaterialId : bodyMaterialId;
            UpdateTextureDictionary(materialIdToUse, body.GetTexture);

            // Graphics bodies carry facets rather than B-rep faces, so they are meshed as a whole;
            // they get no hidden flag.
            if (((SolidWorks.Interop.sldworks.IBody2)body).GetType() == GraphicsBodyType)
            {
                // The component override still wins over the body or part material here.
                TraverseSwGraphicsBody(model, body, componentMaterialId, materialIdToUse, position);
            }
            else
            {
                TraverseSwFaces(body, componentMaterialId, materialIdToUse, position, isHiddenComp, !body.Visible, model, compName);
            }
        }
    }

    /// <summary>
    /// Traverse the SolidWorks Graphics Body
    /// </summary>
    /// <param name="model"></param>
    /// <param name="partBody"></param>
    /// <param name="componentMaterialId"></param>
    /// <param name="bodyOrPartMaterialId"></param>
    /// <param name="position"></param>
    private void TraverseSwGraphicsBody(SolidWorks.Interop.sldworks.ModelDoc2 model, SolidWorks.Interop.sldworks.Body2 partBody, uint componentMaterialId, uint bodyOrPartMaterialId, Matrix34 position)
    {

        // With no face, the result is the component id when non-zero, otherwise the body or part
        // id.
        uint materialIdToUse = GetMaterialIdTouse(null, componentMaterialId, bodyOrPartMaterialId);

        // Get Information about the body
        var swBody = (SolidWorks.Interop.sldworks.GraphicsBody)partBody.GetGraphicsBody();
        var faceCount = swBody.GetFacetCount();

        // Retrieve the faces array
        var faceSet = (Array)swBody.GetFacets();

        // Build meshes
        _meshBuilder.Build(faceSet, model, CurrentComponent, materialIdToUse, position, _cache);
    }

    /// <summary>
    /// Traverse the SolidWorks part faces
    /// </summary>
    /// <param name="body"></param>
    /// <param name="componentMaterialId">Material override dependent on the component or section it belongs to in the feature tree</param>
    /// <param name="bodyOrPartMaterialId"></param>
    /// <param name="position"></param>
    /// <param name="isHiddenComp"></param>
    private void TraverseSwFaces(SolidWorks.Interop.sldworks.Body2 body, uint componentMaterialId, uint bodyOrPartMaterialId, Matrix34 position, bool isHiddenComp, bool isHiddenBody, SolidWorks.Interop.sldworks.ModelDoc2 model, string compName)
    {
        // Each face is resolved and meshed separately, so faces of one body can end up under
        // different materials.
        foreach (SolidWorks.Interop.sldworks.Face2 face in ((object[])body?.GetFaces()).Cast<SolidWorks.Interop.sldworks.Face2>())
        {
            // Face-level resolution lets a face or feature appearance beat the body or part
            // material, but never a non-zero component override.
            uint materialIdToUse = GetMaterialIdTouse(face, componentMaterialId, bodyOrPartMaterialId);

            if (componentMaterialId == 0 && !string.IsNullOrEmpty(compName) && PartGroupingMode == PartGroupingMode_e.Auto)
            {
                compName = compName.Split('/').Last();
                var lastIndex = compName.LastIndexOf('-');
                compName = (lastIndex >= 0) ? compName.Substring(0, lastIndex) : compName;
            }
            // Texture for the resolved material is fetched through the face, so face-specific
            // texture placement is used.
            UpdateTextureDictionary(materialIdToUse, face.GetTexture);

            // Face plus component name is the key used by the decal maps, matching how
            // PopulateDecalLists builds its keys; the lookup only succeeds when both face and name
            // agree.
            FaceInstance currentFace = new FaceInstance { Face = face, Name = GetCurrentComponentName(model) };

            // If the face has decals set mustAddFace to true
            bool mustAddFace = _cache.FaceToPartDecals.ContainsKey(currentFace) || _cache.FaceToCompDecals.ContainsKey(currentFace);

            // The hidden flag combines the component-level and body-level hides.
            _meshBuilder.Build(model, CurrentComponent, face, materialIdToUse, position, isHiddenComp || isHiddenBody, mustAddFace, _cache, GetCurrentComponentName(model));
        }
    }

    /// <summary>
    /// Precedence: non-zero component id, then the face's own entry, then its feature's entry, then
    /// bodyOrPartMaterialId. Example: component 0, face 0, feature 7, body 3 gives 7; component 4
    /// gives 4 regardless of the rest.
    /// </summary>
    private uint GetMaterialIdTouse(SolidWorks.Interop.sldworks.Face2 face, uint componentMaterialId, uint bodyOrPartMaterialId)
    {

        //Get Material override
        uint surfaceMaterialId = componentMaterialId;

        // If there is no specific component appearance information then try to get it from the face
        if (surfaceMaterialId == 0)
        {
            if (face == null)
            {
                // A null face (graphics body) has no face or feature entries to check.
                surfaceMaterialId = 0;
            }
            else
            {
                // A missing entry sets surfaceMaterialId to 0, which falls through to the feature
                // check.
                _ = _cache.EntitiesToMaterialId.TryGetValue(face, out surfaceMaterialId);
            }
            if (surfaceMaterialId == 0)
            {
                // Check if the face belongs to a feature
                var feature = face == null ? null : face.GetFeature() as SolidWorks.Interop.sldworks.Feature;
                if (feature != null)
                {
                    _cache.EntitiesToMaterialId.TryGetValue(feature, out surfaceMaterialId);
                    if (surfaceMaterialId != 0)
                    {
                        UpdateTextureDictionary(surfaceMaterialId, feature.GetTexture);
                    }
                }
            }

            // If the face didnt have any material override, use the containing body material or containing part material
            if (surfaceMaterialId == 0)
            {
                // Final fallback, so a non-zero body or part id is never lost.
                surfaceMaterialId = bodyOrPartMaterialId;
            }
        }

        return surfaceMaterialId;
    }


    /// <summary>
    /// Reads the appearances on a model or component and fills the material and entity maps. Both
    /// maps keep the first value registered for a key, so earlier calls (root-level first, then
    /// components in tree order) take precedence over later ones.
    /// </summary>
    private void BuildModDocAppearanceList(object modelOrComponent, TreeNodeSW treeNode)
    {
        if (modelOrComponent == null)
        {
            return;
        }
        // A null appearance array (checked below) means nothing to register.
        Array appearanceSetting = (Array)SwHelpers.GetModelOrComponentAppearances(modelOrComponent, treeNode);
        // For a component, settings are read against its own model document.
        SolidWorks.Interop.sldworks.ModelDoc2 model = modelOrComponent as SolidWorks.Interop.sldworks.ModelDoc2 ?? (modelOrComponent as SolidWorks.Interop.sldworks.Component2).GetModelDoc2();

        if (appearanceSetting == null)
        {
            return;
        }

        foreach (object appearance in appearanceSetting)
        {
            if (appearance is SolidWorks.Interop.sldworks.RenderMaterial swMaterial)
            {
                Array appliedToEntities = (Array)swMaterial.GetEntities() ;
                var settings = SwHelpers.GetAppearanceSetting(model, appliedToEntities);
                var vizAppearance = new SwRenderMaterial(swMaterial, settings);
                // Only the first SwRenderMaterial per material id is kept.
                if (!_cache.MaterialIdToSwRenderMaterial.ContainsKey(vizAppearance.MaterialId))
                {
                    _cache.MaterialIdToSwRenderMaterial[vizAppearance.MaterialId] = vizAppearance;
                }

                if (appliedToEntities == null)
                {
                    // Appearances with no target entities are only logged; their material stays
                    // registered.
                    Log.Info("Visualize Add In - No entites attached to appearance " + Path.GetFileName(swMaterial.FileName) + " : Component/Model " + GetCurrentComponentName(model));
                }
                else
                {
                    foreach (object entity in appliedToEntities)
                    {
                        var matEntity = entity;

                        // Was the appearance attached to base(assy/part) entity or component entity
                        if (entity is SolidWorks.Interop.sldworks.Component2 compTest)
                        {
                            // Appearances attached to components with a suppression state of 0 are
                            // ignored.
                            if (compTest.GetSuppression2() == 0)
                            {
                                continue;
                            }
                        }
                        else if (entity is SolidWorks.Interop.sldworks.Face2)
                        {
                            if (CurrentComponent != null)
                            {
                                // Faces are mapped into the current component's assembly context
                                // so they match the faces TraverseSwFaces later reads from
                                // component bodies.
                                matEntity = CurrentComponent.GetCorrespondingEntity(entity);
                            }
                        }
                        else if (entity is SolidWorks.Interop.sldworks.Feature)
                        {
                            if (CurrentComponent != null)
                            {
                                // Features are mapped the same way so that the feature lookup in
                                // GetMaterialIdTouse matches.
                                matEntity = CurrentComponent.GetCorresponding(entity);
                            }
                        }

                        // A translation that returns null is dropped, and an entity already mapped
                        // keeps its first material.
                        if (matEntity != null && !_cache.EntitiesToMaterialId.TryGetValue(matEntity, out _))
                        {
                            _cache.EntitiesToMaterialId.Add(matEntity, vizAppearance.MaterialId);
                        }
                    }
                }
            }
        }
    }

    private void BuildModDocDecalList(SolidWorks.Interop.sldworks.ModelDoc2 swModel)
    {
        // Documents without decals skip the enumeration entirely.
        if (swModel.Extension.GetDecalsCount() == 0)
        {
            return;
        }

        foreach (object decalObj in swModel.Extension.GetDecals())
        {
            var decal = decalObj as SolidWorks.Interop.sldworks.Decal;
            // The decal is read as a render material to get the entities it is applied to; decals
            // without entities are skipped.
            SolidWorks.Interop.sldworks.IRenderMaterial renderMaterial = (SolidWorks.Interop.sldworks.IRenderMaterial)decal;

            var entities = (Array)renderMaterial.GetEntities();
            if (entities == null)
            {
                continue;
            }

            foreach (object obj in entities)
            {
                switch (obj)
                {
                    case SolidWorks.Interop.sldworks.Face2 face2:
                        // Face, feature and body targets are all broken down to faces in the part
                        // decal maps, named after the current component or the document title.
                        PopulateDecalLists(_cache.PartDecalToFaces, _cache.FaceToPartDecals, decal, face2,
                            GetCurrentComponentName(swModel));
                        break;

                    case SolidWorks.Interop.sldworks.Feature feature:
                    {
                        foreach (SolidWorks.Interop.sldworks.Face2 face2 in ((Array)feature.GetFaces()).Cast<SolidWorks.Interop.sldworks.Face2>())
                        {
                            PopulateDecalLists(_cache.PartDecalToFaces, _cache.FaceToPartDecals, decal, face2,
                                GetCurrentComponentName(swModel));
                        }
                        break;
                    }

                    case SolidWorks.Interop.sldworks.Body2 body2:
                    {
                        foreach (SolidWorks.Interop.sldworks.Face2 face2 in ((Array)body2.GetFaces()).Cast<SolidWorks.Interop.sldworks.Face2>())
                        {
                            PopulateDecalLists(_cache.PartDecalToFaces, _cache.FaceToPartDecals, decal, face2,
                                GetCurrentComponentName(swModel));
                        }
                        break;
                    }

                    case SolidWorks.Interop.sldworks.Component2 component:
                    {
                        // Component targets go to the separate component decal maps, keyed under
                        // that component's own name rather than the current component's name.
                        dynamic bodies = component.GetBodies3(-1, out object _);
                        if (bodies != null)
                        {
                            foreach (SolidWorks.Interop.sldworks.Body2 body2 in ((Array)bodies).Cast<SolidWorks.Interop.sldworks.Body2>())
                            {
                                foreach (SolidWorks.Interop.sldworks.Face2 face2 in ((Array)body2.GetFaces()).Cast<SolidWorks.Interop.sldworks.Face2>())
                                {
                                    PopulateDecalLists(_cache.CompDecalToFaces, _cache.FaceToCompDecals, decal, face2,
                                        SwHelpers.GetComponentName(component.Name2, true));
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Matches an assembly decal to its per-face properties by texture file name only, ignoring
    /// folders and case; the first match wins. Example: a decal texture at one folder's logo.png
    /// matches properties whose texture is LOGO.PNG elsewhere. Returns null for no properties or no
    /// match.
    /// </summary>
    private SolidWorks.Interop.sldworks.FaceDecalProperties FindFaceDecalPropsForCompDecal(SolidWorks.Interop.sldworks.IDecal decal, object[] assyFaceDecalProps)
    {
        if (assyFaceDecalProps == null)
        {
            return null;
        }

        foreach (SolidWorks.Interop.sldworks.FaceDecalProperties p in assyFaceDecalProps.Cast<SolidWorks.Interop.sldworks.FaceDecalProperties>())
        {
            string decalFileName = Path.GetFileName(((SolidWorks.Interop.sldworks.IRenderMaterial)decal).TextureFilename);
            if (string.Equals(Path.GetFileName(p.TextureFilename), decalFileName, StringComparison.OrdinalIgnoreCase))
            {
                return p;
            }
        }

        return null;
    }

    private void PopulateDecalLists(IDictionary<SolidWorks.Interop.sldworks.IDecal, HashSet<FaceInstance>> decalToFaces, IDictionary<FaceInstance, HashSet<SolidWorks.Interop.sldworks.IDecal>> faceToDecals, SolidWorks.Interop.sldworks.IDecal decal, SolidWorks.Interop.sldworks.Face2 face, string faceName)
    {
        // The face is translated into the current component's context when there is one, so the
        // key matches the face later read from component bodies during meshing.
        var faceInstance = new FaceInstance{
            Face = CurrentComponent != null ? CurrentComponent.GetCorrespondingEntity(face) as SolidWorks.Interop.sldworks.Face2 : face,
            Name = faceName
        };

        // Two-way index: decal to faces and face to decals. The hash sets drop duplicates when a
        // face is reached through several entities (face, feature, body) of one decal.
        if (!decalToFaces.TryGetValue(decal, out var faceList))
        {
            faceList = new HashSet<FaceInstance>();
            decalToFaces[decal] = faceList;
        }
        faceList.Add(faceInstance);

        if (!faceToDecals.TryGetValue(faceInstance, out var decalList))
        {
            decalList = new HashSet<SolidWorks.Interop.sldworks.IDecal>();
            faceToDecals[faceInstance] = decalList;
        }
        decalList.Add(decal);
    }

    /// <summary>
    /// Name used in face keys and logs: the component name when a component is current, otherwise
    /// the document title.
    /// </summary>
    private string GetCurrentComponentName(SolidWorks.Interop.sldworks.ModelDoc2 swModel)
    {
        if (CurrentComponent == null)
        {
            return swModel.GetTitle();
        }

        return SwHelpers.GetComponentName(CurrentComponent.Name2, true);
    }

    private void AddVisualizeParts()
    {
        // Stays null for a hierarchical assembly, where parts are parented to their tree-node
        // groups instead.
        Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel partGroup = null;
        // Create a template group that surround all component, materials and decals graphics
        if (SwHelpers.IsPartModel(SwModel) || PartGroupingMode != PartGroupingMode_e.Hierarchical)
        {
            // Part documents, and every non-hierarchical mode, put all generated parts under one
            // merged group.
            partGroup = AddVisPart(CommonResource.C_MergedParts, null);
        }

        // Parts must be built before decals, because AddVisPartHandler fills the face-to-part map
        // that AddVisDecals reads.
        AddVisPartsAndMaterials(partGroup);
        AddVisDecals();
        AddVisFloor(partGroup);
    }

    /// <summary>
    /// Adding the Visualize part for the floor.
    /// </summary>
    /// <param name="rootGroup"></param>
    private void AddVisFloor(IPartInstanceDataModel rootGroup)
    {
        // Get the scene
        SolidWorks.Interop.sldworks.SWScene swIScene = ((SolidWorks.Interop.sldworks.Configuration)SwModel.GetActiveConfiguration()).GetScene();

        // Get the floor appearance
        SolidWorks.Interop.sldworks.IRenderMaterial swIFloorRenderMat = swIScene.GetFloorAppearance();
        // No floor appearance means no floor part.
        if (swIFloorRenderMat == null)
        {
            return;
        }
        SwRenderMaterial floorRenderMat = new SwRenderMaterial(swIFloorRenderMat, null);

        // Get floor extents
        float swFloorRotation = (float)swIScene.FloorRotation;
        // The floor size is kept as half the scene's floor width for the mesh helper.
        float swFloorHalfWidth = (float)swIScene.FloorWidth / 2.0f;
        SolidWorks.Interop.sldworks.MathPoint swIFloorOrigin = null;
        SolidWorks.Interop.sldworks.MathVector swIFloorNormal = null;
        // Fills the floor origin through the ref arguments; only the origin is used below.
        swIScene.GetFloorNormal(ref swIFloorOrigin, ref swIFloorNormal);

        // Convert to exchange types
        var exchangePos = new Float3((float)swIFloorOrigin.ArrayData[0], (float)swIFloorOrigin.ArrayData[1], (float)swIFloorOrigin.ArrayData[2]);

        // Find the name of the texture, and change it to be relative to the root if we can
        string textureFileName = floorRenderMat.FileName;
        string swInstallDir = SwHelpers.GetSwInstallDir();
        string dataLocation = Path.Combine(swInstallDir, "data");
        // Strips the install data folder prefix when present (culture-aware, case-insensitive).
        // Example: install folder X gives X\data; a texture at X\data\images\wood.png becomes
        // \images\wood.png, and the material name below is wood.
        if (!string.IsNullOrEmpty(swInstallDir) &&
            !string.IsNullOrEmpty(textureFileName) &&
            textureFileName.StartsWith(dataLocation, StringComparison.CurrentCultureIgnoreCase))
        { 
            textureFileName = textureFileName.Substring(dataLocation.Length);
        }
        // The floor mesh's material name is the texture file name without folder or extension.
        string floorMaterialName = System.IO.Path.GetFileNameWithoutExtension(textureFileName);

        // Build material
        var builtMaterial = _materialBuilder.Build(SwModel, floorRenderMat, _cache.MaterialIdToTexture);
        // The builder returns a tuple: the material data model and the exchange material data used
        // for texture mapping and the floor mesh.
        var vizFloorMaterial = builtMaterial.Item1;
        var exchangeFloorMaterialData = builtMaterial.Item2;
        var vizFloorTextureMapping = DataModelSetBuilder.BuildTextureMappingFromTextureData(exchangeFloorMaterialData);

        // Build Mesh
        var exchFloorEnvMesh = Daldarix.Exchange.SolidWorksUtils.EnvironmentUtils.CreateEnvFloorMesh(swFloorRotation, exchangePos, swFloorHalfWidth, exchangeFloorMaterialData);
        // The floor mesh is built from the exchange mesh and named after the floor material.
        var vizMesh = GeometryImportDataProcessor.BuildMeshFromFacesWithMaterial(exchFloorEnvMesh, floorMaterialName, 0);

        // Add floor mesh to the scene
        _ = AddVisPart("floor", rootGroup, false, vizMesh, vizFloorMaterial, vizFloorTextureMapping);
    }

    private void AddVisDecals()
    {
        // Create the decals from the decal cache
        foreach (var kvp in _cache.PartDecalToFaces.Reverse())
        {
            // Part decals are visited in the reverse of the cache's enumeration order; each decal
            // restarts with no data model and an empty face name.
            DecalDataModel dataModel = null;
            var ieDecal = (SolidWorks.Interop.sldworks.IRenderMaterial)kvp.Key;
            // Name of the face that last started a decal data model for this decal.
            string faceName = string.Empty;
            foreach (var face in kvp.Value)
            {
                Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel faceGroup;
                // Faces with no recorded part (not meshed as a decal face) are skipped.
                if (_cache.DecalFaceToPartInstanceDataModel.TryGetValue(face, out faceGroup))
                {
                    // If the decal is using (Unified or Unstrectched) and it is set to EntireModel
                    if (dataModel != null && 
                        DecalUtils.ConvertTextureMappingMode(ieDecal.MappingType) != default(TextureData.ProceduralMappingType) &&
                         face.Name.Equals(faceName)) 
                    {
                        // A later face joins the existing decal only when the decal's mapping
                        // converts to a non-default procedural type and the face belongs to the
                        // same named component as the face that started it.
                        _decalBuilder.AddPartToDecal(dataModel, faceGroup);
                    }
                    else 
                    {
                        // Otherwise this face starts a new decal; the name is updated even if no
                        // properties are found.
                        faceName = face.Name;
                        SolidWorks.Interop.sldworks.FaceDecalProperties fdp = null;
                        face.Face.IGetDecalProperties((SolidWorks.Interop.sldworks.Decal)kvp.Key , ref fdp);
                        if (fdp != null)
                        {
                            // dataModel is replaced, so following faces attach to this newest
                            // decal.
                            dataModel = _decalBuilder.Build(SwModel, fdp, (SolidWorks.Interop.sldworks.Decal)kvp.Key, faceGroup);
                        }
                    }
                }

            }
        }

        // Create assembly decals from cache
        foreach (var kvp in _cache.CompDecalToFaces.Reverse())
        {
            // Assembly decals: the first face with properties builds the decal and every later
            // face with a part is added to it, with no mapping or name check.
            DecalDataModel dataModel = null;
            foreach (var face in kvp.Value)
            {
                Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel faceGroup;
                if (_cache.DecalFaceToPartInstanceDataModel.TryGetValue(face, out faceGroup))
                {
                    if (dataModel != null)
                    {
                        _decalBuilder.AddPartToDecal(dataModel, faceGroup);
                    }
                    else
                    {
                        // Per-face assembly decal properties are matched to this decal by texture
                        // file name.
                        object[] componentDecals = face.Face.GetAllAssemblyDecalProperties();
                        SolidWorks.Interop.sldworks.FaceDecalProperties fdp = FindFaceDecalPropsForCompDecal(kvp.Key, componentDecals);
                        if (fdp != null)
                        {
                            dataModel = _decalBuilder.Build(SwModel, fdp, (SolidWorks.Interop.sldworks.Decal)kvp.Key, faceGroup);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Depending on PartGroupingMode, this method process the mesh graphics for the materials by creating the materials and parts/components in Visualize
    /// </summary>
    /// <param name="rootGroup"></param>
    private void AddVisPartsAndMaterials(Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel rootGroup)
    {
        // Every mesh part goes under this group; when it is null, AddVisPart falls back to the
        // tree node's group.
        Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel parentInstance = rootGroup;

        // Based on grouping mode, AppearanceGroupingToMesh only acts a modifier for the mesh
        var materialCacheCollection = PartGroupingMode == PartGroupingMode_e.Hierarchical
            ? _cache.PartGroupingToMeshCacheContainer.Select(kvp => (kvp.Key.Item1, kvp.Key.Item2, kvp.Value))
            : _cache.AppearanceGroupingToMeshCacheContainer.Select(kvp => (kvp.Key, string.Empty, kvp.Value));

        // Hierarchical mode keys meshes by material id and model name; other modes key by material
        // id alone with an empty name, so tree-node matching never succeeds for them.
        foreach (var (materialId, modelName, meshCache) in materialCacheCollection)
        {
            // Mesh caches whose material id has no render material produce no parts.
            if (!_cache.MaterialIdToSwRenderMaterial.TryGetValue(materialId, out var renderMaterial))
            {
                continue;
            }

            // Each material is built once and reused by every group that shares its id.
            if (!_cache.MaterialIdToMaterialDataModel.TryGetValue(materialId, out var inventoryMaterialData))
            {
                inventoryMaterialData = _materialBuilder.Build(SwModel, renderMaterial, _cache.MaterialIdToTexture);
                _cache.MaterialIdToMaterialDataModel[materialId] = inventoryMaterialData;
            }
            // A fresh texture mapping is built from the exchange material data for each group.
            var vizTextureMapping = DataModelSetBuilder.BuildTextureMappingFromTextureData(inventoryMaterialData.Item2);

            (var matchedTreeNode, var matchedParentTreeNode) = GetCompTreeNodeAndParent(materialId, modelName);

            // Graphics, hidden and visible meshes of one group all become separate parts sharing
            // one material.
            AddMeshIfNotNull(meshCache.GraphicsMesh, matchedTreeNode, parentInstance, inventoryMaterialData.Item1, vizTextureMapping);
            AddMeshIfNotNull(meshCache.HiddenMesh, matchedTreeNode, parentInstance, inventoryMaterialData.Item1, vizTextureMapping, true);
            AddMeshIfNotNull(meshCache.VisibleMesh, matchedTreeNode, parentInstance, inventoryMaterialData.Item1, vizTextureMapping);

            if (meshCache.VisibleDecalMeshes != null)
            {
                foreach (var dm in meshCache.VisibleDecalMeshes)
                {
                    AddMeshIfNotNull(dm, matchedTreeNode, parentInstance, inventoryMaterialData.Item1, vizTextureMapping);
                }
            }
            if (meshCache.HiddenDecalMeshes != null)
            {
                foreach (var dm in meshCache.HiddenDecalMeshes)
                {
                    AddMeshIfNotNull(dm, matchedTreeNode, parentInstance, inventoryMaterialData.Item1, vizTextureMapping, true);
                }
            }
        }

    }

    /// <summary>
    /// The mesh is passed as a MeshCacheBase, so a non-null value must be of that type.
    /// </summary>
    private void AddMeshIfNotNull(object mesh, TreeNodeSW node, Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel parent, Daldarix.Common.DataModel.DataModels.IInventoryMaterialDataModel material, TextureCoordinateMapping textureMapping, bool hidden = false)
    {
        if (mesh != null)
        {
            // Only null meshes are skipped here.
            AddVisPartHandler(node, mesh as MeshCacheBase, parent, material, textureMapping, hidden);
        }
    }
    /// <summary>
    /// Finds the tree node and group for a mesh cache's model name, but only for a hierarchical
    /// assembly with a non-empty name that resolves to a node with a recorded group; otherwise both
    /// results are null.
    /// </summary>
    private (TreeNodeSW, IPartInstanceDataModel) GetCompTreeNodeAndParent(uint materialId, string modelName)
    {
        if (SwHelpers.IsAssemblyModel(SwModel) && PartGroupingMode == PartGroupingMode_e.Hierarchical &&
            !string.IsNullOrEmpty(modelName) && 
            _cache.PartGroupingDictionary.TryGetValue(modelName, out var treeNode) &&
            _cache.TreeNodeToPartGroupDictionary.TryGetValue(treeNode, out var partParent))
        {
            return (treeNode, partParent);
        }
        return (null, null);
    }

    private void AddVisPartHandler(TreeNodeSW treeNode, MeshCacheBase meshCache, Daldarix.Common.DataModel.DataModels.IPartInstanceDataModel rootGroup, Daldarix.Common.DataModel.DataModels.IInventoryMaterialDataModel inventoryMaterial, TextureCoordinateMapping textureMapping, bool isHidden)
    {
        // Example: a node named Bracket gives a part named "Bracket - Part"; with no node the
        // node-name part falls back to the generic part label.
        var partName = $"{treeNode?.Name ?? CommonResource.C_Part} - {CommonResource.C_Part}";
        var partDataModel = AddVisPart(partName, rootGroup, isHidden, meshCache.Mesh, inventoryMaterial, textureMapping, meshCache.MeshOffset, treeNode);
        // Decal meshes record their decal-carrying faces against the new part, so AddVisDecals can
        // attach decals to it.
        if (meshCache.IsDecalMesh)
        {
            var faces = meshCache.GetFaces();

            // Store the face and data model for when we add the decal
            foreach (var f in faces)
            {
                // Only faces present in either decal map are recorded.
                if (_cache.FaceToPartDecals.ContainsKey(f) || _cache.FaceToCompDecals.ContainsKey(f))
                {
                    _cache.DecalFaceToPartInstanceDataModel[f] = partDataModel;
                }
            }
        }
    }

    /// <summary>
    /// Creates one Visualize part: a group when no mesh is given, or a meshed part with inventory
    /// and asset entries. It also resolves the owner, name and visibility, and adds the part to the
    /// model.
    /// </summary>
    public IPartInstanceDataModel AddVisPart(string name, IPositionableDataModel owner,
    bool isHidden = false, IMesh mesh = null,
    IInventoryMaterialDataModel material = null,
    TextureCoordinateMapping textureMapping = null,
    Matrix34? meshOffset = null,
    TreeNodeSW treeNode = null)
    {
        if (owner != null)
        {
            // A child named like its owner gets a suffix. Example: Bracket under Bracket becomes
            // "Bracket - Part" before the name manager sees it.
            if (string.Equals(name, owner.Name, StringComparison.OrdinalIgnoreCase))
            {
                name = $"{name} - {CommonResource.C_Part}";
            }
        }
        // The final name comes from the name manager, given the cache's collection of part nodes.
        var partName = _objectNameManager.CreateName(name, _cache.AllPartNodes);

        InventoryPartDataModel inventoryPartDataModel = null;
        // Inventory parts exist only for meshes with both faces and vertices; groups and empty
        // meshes have none.
        if (mesh != null && mesh.HasFaces && mesh.HasVertices)
        {
            inventoryPartDataModel = new InventoryPartDataModel()
            {
                Active = true, // Must be active, or the manip picker wont see it.
                AssetHandle = new Daldarix.Common.Asset.Asset.PackagedMeshHandle(),
                ModelDrawState = new ModelDrawState(),
                MeshSettings = new MeshSettings()            
            };

            if (textureMapping != null)
            {
                // The same mapping is applied to all texture coordinate channels.
                inventoryPartDataModel.MeshSettings.TextureCoordinateMappingSet.AddMappingToAllChannels(textureMapping, true);
            }

            IMeshWrapper wrapper = new Daldarix.Common.Asset.Direct3DWrapper.MeshWrapper();
            wrapper.InitializeDirectMesh(mesh);

            var meshInstanceInfo = new Daldarix.Common.Graphics.Geometry.MeshInstanceInfo(wrapper.Mesh);

            // The mesh is wrapped for Direct3D and registered in the project's asset and wrapper
            // stores under the inventory part.
            _projectDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(inventoryPartDataModel.AssetHandle, meshInstanceInfo);
            _projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(inventoryPartDataModel, wrapper);

        }

        // The mesh cache offset becomes the part's Position, and MeshOffset stays identity.
        Matrix34 viz_mesh_offset = meshOffset ?? Matrix34.Identity;

        // An explicit owner wins; the tree node's group is only a fallback.
        if (owner == null && treeNode != null)
        {
            // In the case we don't have an owner, we need to parent to our tree node
            if (_cache.TreeNodeToPartGroupDictionary.TryGetValue(treeNode, out var node))
            {
                owner = node;
            }
        }

        var isVisible = !isHidden;
        // A hidden part under an already hidden PartInstanceDataModel is made visible, so only the
        // topmost hidden level carries Visible = false and the parent's state alone controls it.
        if (isHidden)
        {
            // In the case that we are hidding something that also has visibilities hidden by the parent, we can still make it visible

            // If we are checking and the parent is a part instance datamodel and the parent is hidden, make the child visible
            if (owner is PartInstanceDataModel parent &&
                !parent.Visible)
            {
                isVisible = true;
            }
        }
        // Parent links the part into the hierarchy, and Material is null for groups.
        var part = new PartInstanceDataModel()
        {
            Name = partName,
            Model = _vizModel,
            InventoryPart = inventoryPartDataModel,

            Parent = owner,
            MeshOffset = Matrix34.Identity,
            Position = viz_mesh_offset,
            Visible = isVisible,
            Material = material
        };
        // The part is added only when the target model is a ModelInstanceDataModel.
        var partDataModel = (IPartInstanceDataModel)part;

        (_vizModel as ModelInstanceDataModel)?.AddPart(partDataModel);
        // Only meshed parts are referenced in the project inventory through the undo/redo changer;
        // groups are not.
        if (_undoRedoDataProvider?.Project?.Inventory != null && inventoryPartDataModel != null)
        {
            ((IChanger)_undoRedoManager).AddReference(_undoRedoDataProvider.Project.Inventory, "Parts", inventoryPartDataModel);
        }
        return partDataModel;
    }

    /// <summary>
    /// If we use textures and they are a solid projection or bitmap, we check whther we need to get the texture.
    /// </summary>
    /// <param name="materialId"></param>
    /// <param name="getTexture"></param>
    private void UpdateTextureDictionary(uint materialId, Func<string, SolidWorks.Interop.sldworks.Texture> getTexture)
    {
        // Materials not yet registered, or not using textures, are ignored.
        if (_cache.MaterialIdToSwRenderMaterial.TryGetValue(materialId, out var partApperance) && partApperance.UsesTextures)
        {
            if (partApperance.MappingType == ProjectionMappingType ||
                partApperance.MappingType == BitmapMappingType)
            {
                // Texture is looked up on the passed entity for the root configuration name; a
                // null result leaves any existing entry untouched.
                SolidWorks.Interop.sldworks.Texture texture = getTexture(SwModelConfig.Name);
                if (texture != null)
                {
                    // Later calls for the same material id replace earlier textures, so the last
                    // entity visited decides it.
                    _cache.MaterialIdToTexture[materialId] = texture;
                }
            }
        }
    }

    private void DebugPrintIDecalProperties(SolidWorks.Interop.sldworks.IDecal decal)
    {
        SolidWorks.Interop.sldworks.IRenderMaterial renderMaterial = (SolidWorks.Interop.sldworks.IRenderMaterial)decal;
    }

    private void DebugPrintFaceDecalProperties(SolidWorks.Interop.sldworks.FaceDecalProperties fdp)
    {

    }
}
