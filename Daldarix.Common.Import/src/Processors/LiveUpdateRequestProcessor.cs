/*
 * Re-imports a model's source file, builds a fresh scene from it, and matches the new scene's
 * parts to the existing model's parts by scene node id. ProcessRequest loads the file into the
 * import data store and asks the import session for a new data model set. CompareGeometry and its
 * helpers then fill four instance dictionaries, reusing existing parts or attaching new ones under
 * existing parents found by name path. A parallel loop builds a combined mesh for each matched
 * part, and the same dictionaries are returned in the results. Each call replaces the
 * dictionaries, so results from an earlier call keep their own instances.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Scene;
using Daldarix.LocalizationResources.ImportResources;

namespace Daldarix.Common.Import.Processors
{
  public class LiveUpdateRequestProcessor : ImportDataStoreDependentProcessor<ImportRequestLiveUpdate, LiveUpdateRequestResults>
  {
    /// <summary>
    /// Existing model's scene node ids that come from the source file, each mapped to the first
    /// existing part that carried it. Found is set when the new scene also has that id.
    /// </summary>
    private Dictionary<SceneNodeId, CheckedPartNode> _existingSceneNodes;
    /// <summary>
    /// Every existing part carrying each scene node id, in visiting order. The first entry is the
    /// same node stored in _existingSceneNodes.
    /// </summary>
    private Dictionary<SceneNodeId, List<CheckedPartNode>> _dupPartNodes;
    /// <summary>
    /// Existing or newly attached containing parts, mapped to the position of the new-scene parent
    /// that reattached parts hung under before their Parent was replaced. The position is recorded
    /// only the first time a key is seen.
    /// </summary>
    private Dictionary<IPositionableDataModel, Matrix34> _existingPartToPositionMappings;
    /// <summary>
    /// Keyed by an existing part when it is reused, or by the new-scene part itself when it is
    /// added. Entries with null SceneNodeIds are ancestor parts added only to rebuild the
    /// hierarchy, and they get no mesh.
    /// </summary>
    private Dictionary<IPartInstanceDataModel, FoundPartNode> _newParts;
    private static readonly ILog Log = LogManager.GetLogger();
    /// <summary>
    /// Uri of the file being re-imported. CompareGeometry ignores existing scene node ids from any
    /// other Uri.
    /// </summary>
    private Uri _sourceFileUri;

    #region Construction and Destruction

    public LiveUpdateRequestProcessor(IUserWarnings userWarnings, IImportDataSourceManager importDataSourceManager) :
      base(importDataSourceManager)
    {
    }

    #endregion

    #region IImportRequestProcessor Members

    public override LiveUpdateRequestResults ProcessRequest(ImportRequestLiveUpdate request, IImportDataStore dataStore,
      IImportMappingApplicator importMappingApplicator, IProgressState progressState)
    {
      if (request.Model.ImportSettings == null)
      {
        throw new ApplicationException("LiveUpdate cannot be run on older models.");
      }

      // Must be set before CompareGeometry, which filters by it.
      _sourceFileUri = request.Uri;

      // Reuses the settings of the first existing part that has them, so the new import is
      // processed like the old one.
      var importDataProcessorSettings = GenerateImportDataProcessorSettings(request);

      ImportSettings importSettings;
      DataModelSet newScene;
      using (var importDataStoreTask = progressState.CreateTask(0.3f, ImportResource.LiveUpdateRequestProcessor_Loading_model_ProgressState))
      {
        // The first update loads the file. If it fails, the method returns null instead of a
        // results object.
        if (
          !UpdateImportDataStore(dataStore, new List<Uri> { request.Uri }, null, importDataProcessorSettings, importMappingApplicator,
            progressState))
        {
          return null;
        }

        // Defaults are generated from the store that was just loaded, keeping the model's mapping
        // and decal choice. The store is then updated again with them.
        importSettings = ImportSettingsGenerator.GenerateDefaultImportSettings(dataStore,
          request.Model.ImportSettings.ImportMapping, importDataProcessorSettings?.MeshRefinementSettings, 0,
          request.Model.ImportSettings.ImportDecals);
        UpdateImportDataStore(dataStore, importSettings, importMappingApplicator, progressState);
      }

      using (var importModelTask = progressState.CreateTask(0.5f, ImportResource.LiveUpdateRequestProcessor_Mapping_scene_data_ProgressState))
      {
        newScene = request.ImportSession.ProcessRequest(new ImportRequestDataModelCollection {  ImportSettings = importSettings,  ImportSettingsViewModel = request.ImportSettingsViewModel }, progressState) as DataModelSet;
      }

      using (var compareTask = progressState.CreateTask(0.6f, ImportResource.LiveUpdateRequestProcessor_Comparing_models_ProgressState))
      {
        // Fills _existingSceneNodes, _dupPartNodes, _existingPartToPositionMappings and _newParts,
        // which the mesh loop and the results rely on.
        CompareGeometry(newScene, request.Model);
      }

      using (var combineMeshTask = progressState.CreateTask(0.8f, ImportResource.LiveUpdateRequestProcessor_Merging_geometry_ProgressState))
      {
        // Only parts with scene node ids get a mesh. Hierarchy-only ancestors have null
        // SceneNodeIds and are left out. The parts with the most ids come first in the partition
        // order.
        var foundParts = _newParts.Keys
          .Where(p => _newParts[p].SceneNodeIds != null)
          .OrderByDescending(p => _newParts[p].SceneNodeIds.Count).ToList();


        // Each worker reports to a job from a dummy manager, while overall progress goes through
        // combineMeshTask below.
        var dummyProgressManager = new DummyProgressManager();
        // Progress is weighted by scene node count. For example, parts with 3 and 1 ids give a
        // total of 4, so finishing the larger part first reports 0.75.
        var numWorkItemsTotal = foundParts.Sum(p => _newParts[p].SceneNodeIds.Count);
        var numWorkItemsDone = 0;
        // Each worker writes only to its own FoundPartNode. The shared counter is updated under a
        // lock.
        Parallel.ForEach(Partitioner.Create(foundParts), foundPartKey =>
        {
          var foundPart = _newParts[foundPartKey];

          using (var job = dummyProgressManager.CreateJob("Parallel geometry worker"))
          {
            try
            {
              // Returning inside try still runs the finally block, so disabled parts still count
              // toward progress.
              if (foundPartKey.Enabled == false)
              {
                return;
              }

              var inventoryPart = foundPart.NewPartNode.InventoryPart;
              if (inventoryPart == null)
              {
                // Exceptions thrown by workers surface from Parallel.ForEach as an
                // AggregateException after the loop ends. The finally block has already advanced
                // progress for that part.
                throw new Exception($"Part - {foundPart.NewPartNode.Name} has invalid InventoryPart");
              }

              var importedMesh = inventoryPart.AssetHandle as ImportedMeshHandle;
              if (importedMesh == null)
              {
                throw new Exception($"Part - {foundPart.NewPartNode.Name} has invalid ImportedMeshHandle");
              }

              // One combined mesh is requested for all scene node ids assigned to this part, using
              // the material, portion and processor settings of the new part's mesh handle.
              var mesh = request.ImportSession
                .ProcessRequest(new ImportRequestProcessedMesh
                {
                  MaterialGroupName = importedMesh.MaterialName,
                  Portion = importedMesh.Portion,
                  SceneNodeIds = foundPart.SceneNodeIds,
                  ImportDataProcessorSettings = importedMesh.ImportDataProcessorSettings,
                  UseCachedNURBS = false,
                  IsRunningInParallel = true
                }, job) as MeshInstanceInfo;

              // A null result leaves NewMesh unset and is only logged.
              if (mesh != null)
              {
                foundPart.NewMesh = mesh;
              }
              else
              {
                Log.DebugFormat("Combining mesh for Part - {0} returned NULL", foundPart.NewPartNode.Name);
              }
            }
            finally
            {
              // The task object is the lock, so counter updates and SetProgress calls from workers
              // do not interleave.
              lock (combineMeshTask)
              {
                numWorkItemsDone += foundPart.SceneNodeIds.Count;
                combineMeshTask.SetProgress((float)numWorkItemsDone / (float)numWorkItemsTotal);
              }
            }
          }
        });
      }

      // The results hold the same dictionary instances that CompareGeometry built. NewActiveScene
      // is null if the new scene has no scenes.
      return new LiveUpdateRequestResults
      {
        ExistingSceneNodes = _existingSceneNodes,
        DupSceneNodes = _dupPartNodes,
        ExistingPartsToPositionMappings = _existingPartToPositionMappings,
        NewParts = _newParts,
        Model = request.Model,
        Filename = request.Uri.LocalPath,
        NewActiveScene = newScene.Scenes.FirstOrDefault(),
        NewDecals = newScene.Decals,
        AnimationSetNameToAnimationsDictionary = newScene.AnimationSetNameToAnimationsDictionary,
        NewCameras = newScene.Cameras
      };
    }

    /// <summary>
    /// Works in two passes. The first indexes the existing model's scene node ids by part. The
    /// second walks each new-scene part's ids and either assigns them to a matching existing part
    /// or sends them through CreateNewPart.
    /// </summary>
    private void CompareGeometry(DataModelSet newScene, IModelInstanceDataModel existingModel)
    {
      // Only the first model instance of the new scene is compared.
      var newSceneModel = newScene.ModelInstances[0];
      _existingSceneNodes = new Dictionary<SceneNodeId, CheckedPartNode>();
      _dupPartNodes = new Dictionary<SceneNodeId, List<CheckedPartNode>>();
      _existingPartToPositionMappings = new Dictionary<IPositionableDataModel, Matrix34>();
      //Map of all mesh and scene node ids of the old model against the parts
      foreach (var part in existingModel.Parts)
      {
        // Parts without an imported mesh handle have no scene node ids to match and are skipped in
        // both passes.
        if (part.InventoryPart == null || part.InventoryPart.AssetHandle == null || part.InventoryPart.AssetHandle is ImportedMeshHandle == false)
        {
          continue;
        }

        var sceneNodeIds = (part.InventoryPart.AssetHandle as ImportedMeshHandle).SceneNodeIds;

        foreach (var sceneNodeId in sceneNodeIds)
        {
          //Dce file may contain a reference file from a different file. Skip these models.
          if (sceneNodeId.Uri != _sourceFileUri)
          {
            continue;
          }
          var currNode = new CheckedPartNode { PartInstance = part };
          // The first part seen for an id becomes the match. Later parts with the same id are
          // recorded only in the duplicate list.
          if (_existingSceneNodes.ContainsKey(sceneNodeId) == false)
          {
            _existingSceneNodes.Add(sceneNodeId, currNode);
            var dupList = new List<CheckedPartNode> { currNode };
            _dupPartNodes.Add(sceneNodeId, dupList);
          }
          else
          {
            //There are multiple nodes with the same scenenode id added to the list of existing scenenodes. Add the duplicates only if the node is a valid node in our live model. 
            var currPartNodes = _dupPartNodes[sceneNodeId];
            if (currPartNodes.Count > 0)
            {
              currPartNodes.Add(currNode);
            }
          }
        }
      }

      _newParts = new Dictionary<IPartInstanceDataModel, FoundPartNode>();
      foreach (var part in newSceneModel.Parts)
      {
        if (part.InventoryPart == null || part.InventoryPart.AssetHandle == null || part.InventoryPart.AssetHandle is ImportedMeshHandle == false)
        {
          continue;
        }

        var sceneNodeIds = (part.InventoryPart.AssetHandle as ImportedMeshHandle).SceneNodeIds;
        foreach (var sceneNodeId in sceneNodeIds)
        {
          // Example: old part P carries ids 1 and 2, and new part A carries both with the same
          // material. A claims P, and both ids end up in P's entry. If a different new part B also
          // carries id 1, P is already claimed by A, so B's id goes through CreateNewPart.
          if (_existingSceneNodes.ContainsKey(sceneNodeId))
          {
            //Found scenenode id
            var foundPart = _existingSceneNodes[sceneNodeId].PartInstance;
            if (_newParts.ContainsKey(foundPart))
            {
              if (_newParts[foundPart].NewPartNode == part)
              {
                _newParts[foundPart].SceneNodeIds.Add(sceneNodeId);
              }
              else
              {
                CreateNewPart(existingModel, part, sceneNodeId);
              }
            }
            else
            {
              // With the same material, the existing part is reused with the new part as its
              // source node.
              if (foundPart.Material != part.Material)
              {
                // Different material! Not allowed to reuse foundPart, but instead we create a duplicate instance using the new material on that instance:
                CreateNewPart(existingModel, part, sceneNodeId);
              }
              else
              {
                _newParts.Add(foundPart, new FoundPartNode { SceneNodeIds = new List<SceneNodeId> { sceneNodeId }, NewPartNode = part });
              }
            }

            // Set in every matching branch, so only ids missing from the new scene stay unfound.
            _existingSceneNodes[sceneNodeId].Found = true;
          }
          else
          {
            // Ids that the existing model never had are treated as new geometry.
            CreateNewPart(existingModel, part, sceneNodeId);
          }
        }
      }
    }

    /// <summary>
    /// Tries first to reuse an existing part whose full name path equals the new part's path.
    /// Otherwise it finds the nearest existing ancestor by name path and attaches the new part
    /// under it. Any missing new-scene ancestors are attached in between and given entries with
    /// null ids.
    /// </summary>
    private void CreateNewPart(IModelInstanceDataModel existingModel, IPartInstanceDataModel newPart, SceneNodeId sid)
    {
      var partsToAdd = new List<IPartInstanceDataModel>();
      // A match is by the names of the part and all its ancestors, not by scene node id.
      var existingPart = FindExistingPart(newPart, existingModel);
      if (existingPart == null)
      {
        var containingPart = FindContainingPart(newPart, existingModel, partsToAdd);
        // partsToAdd holds the missing ancestors ordered from the new part's parent upward. The
        // last one is the highest missing ancestor and goes directly under containingPart, or
        // becomes a root when containingPart is null.
        if (partsToAdd.Count > 0)
        {
          int count = partsToAdd.Count;
          if (containingPart != null && partsToAdd[count - 1].Parent != null && _existingPartToPositionMappings.ContainsKey(containingPart) == false)
          {
            _existingPartToPositionMappings.Add(containingPart, partsToAdd[count - 1].Parent.Position);
          }
          (partsToAdd[count - 1] as PartInstanceDataModel).Parent = containingPart;
          // Links each missing ancestor to the next one up, rebuilding the chain from the
          // containing part down.
          for (int i = 0; i < partsToAdd.Count - 1; i++)
          {
            (partsToAdd[i] as PartInstanceDataModel).Parent = partsToAdd[i + 1];
          }

          // Adds the ancestors from top to bottom. The new part's immediate parent, at index 0,
          // becomes the containing part for the new part itself.
          for (int i = partsToAdd.Count - 1; i >= 0; i--)
          {
            var partToAdd = partsToAdd[i];
            if (_newParts.ContainsKey(partToAdd) == false)
            {
              (partToAdd as PartInstanceDataModel).Model = existingModel;
              _newParts.Add(partToAdd, new FoundPartNode { SceneNodeIds = null, NewPartNode = partToAdd, IsNewPart = true });
            }

            if (i == 0)
            {
              containingPart = partsToAdd[i];
            }
          }
        }

        (newPart as PartInstanceDataModel).Model = existingModel;
        // containingPart is null here only when the new part has no parent, so it is added as a
        // root.
        if (containingPart != null)
        {
          if (_newParts.ContainsKey(newPart))
          {
            (_newParts[newPart].SceneNodeIds ?? (_newParts[newPart].SceneNodeIds = new List<SceneNodeId>())).Add(sid);
          }
          else
          {
            // The old parent's position is read before Parent is replaced on the next line.
            if (_existingPartToPositionMappings.ContainsKey(containingPart) == false)
            {
              _existingPartToPositionMappings.Add(containingPart, newPart.Parent.Position);
            }
            (newPart as PartInstanceDataModel).Parent = containingPart;
            _newParts.Add(newPart, new FoundPartNode { SceneNodeIds = new List<SceneNodeId> { sid }, NewPartNode = newPart, IsNewPart = true });
          }
        }
        else if (_newParts.ContainsKey(newPart))
        {
          (_newParts[newPart].SceneNodeIds ?? (_newParts[newPart].SceneNodeIds = new List<SceneNodeId>())).Add(sid);
        }
        else
        {
          (newPart as PartInstanceDataModel).Parent = null;
          _newParts.Add(newPart, new FoundPartNode { SceneNodeIds = new List<SceneNodeId> { sid }, NewPartNode = newPart, IsNewPart = true });
        }
      }
      else
      {
        // A reused existing part keeps its identity, with the new part as source node and
        // IsNewPart false.
        if (_newParts.ContainsKey(existingPart) == false)
        {
          _newParts.Add(existingPart, new FoundPartNode { SceneNodeIds = new List<SceneNodeId> { sid }, NewPartNode = newPart, IsNewPart = false });
        }
        else
        {
          _newParts[existingPart].SceneNodeIds.Add(sid);
        }
      }
    }

    /// <summary>
    /// Walks the name path from the root down. Example: for path World/Arm/Hand, the list is [Hand,
    /// Arm, World]. World is matched among existing roots, Arm among World's child joints, then
    /// Hand. The walk returns null at the first name with no match. The first sibling with a
    /// matching name is used.
    /// </summary>
    private IPartInstanceDataModel FindExistingPart(IPartInstanceDataModel newPart, IModelInstanceDataModel existingModel)
    {
      IPartInstanceDataModel foundPart = null;
      var parentStruct = GetTreeStructure(newPart, true);
      var level = parentStruct.Count - 1;
      var currLevelParts = existingModel.Parts.Where(p => p.Parent == null);
      while (level >= 0)
      {
        foundPart = currLevelParts.FirstOrDefault(c => c.Name == parentStruct[level].Name);

        if (foundPart != null)
        {
          currLevelParts = foundPart.GetChildJoints();
        }
        else
        {
          return null;
        }
        level--;
      }

      return foundPart;
    }

    /// <summary>
    /// Climbs from the new part until some ancestor's parent path exists in the existing model. It
    /// collects the climbed ancestors, excluding the new part, and attaches the highest one to the
    /// matched existing part. It returns null after reaching a root with no match.
    /// </summary>
    private IPartInstanceDataModel FindContainingPart(IPartInstanceDataModel newPart, IModelInstanceDataModel existingModel, List<IPartInstanceDataModel> partsToAdd)
    {
      var parent = newPart;
      IPartInstanceDataModel containingPart;
      while (true)
      {
        containingPart = FindContainingPart(parent, existingModel);
        if (containingPart != null)
        {
          break;
        }

        if (parent != newPart)
        {
          partsToAdd.Add(parent);
        }
        if (parent.Parent == null)
        {
          return containingPart;
        }
        parent = parent.Parent as IPartInstanceDataModel;
      }

      // The ancestor whose parent path matched is also missing, so it is collected too.
      if (parent != newPart)
      {
        partsToAdd.Add(parent);
      }

      if (partsToAdd.Count > 0)
      {
        // The position of that ancestor's current parent is recorded before it is reparented.
        if (partsToAdd[partsToAdd.Count - 1].Parent != null && _existingPartToPositionMappings.ContainsKey(containingPart) == false)
        {
          _existingPartToPositionMappings.Add(containingPart, partsToAdd[partsToAdd.Count - 1].Parent.Position);
        }

        (partsToAdd[partsToAdd.Count - 1] as PartInstanceDataModel).Parent = containingPart;
      }

      return containingPart;
    }

    /// <summary>
    /// Same walk as FindExistingPart, but without the part itself, so it returns the existing part
    /// matching the given part's parent. For a root part the list is empty and the result is null.
    /// </summary>
    private IPartInstanceDataModel FindContainingPart(IPartInstanceDataModel newPart, IModelInstanceDataModel existingModel)
    {
      IPartInstanceDataModel foundPart = null;

      // Create full parent structure:
      var parentStruct = GetTreeStructure(newPart, false);
      var level = parentStruct.Count - 1;

      // Now check if the top-level parent is available in the world:
      var currLevelParts = existingModel.Parts.Where(p => p.Parent == null);
      while (level >= 0)
      {
        foundPart = currLevelParts.FirstOrDefault(c => c.Name == parentStruct[level].Name);

        if (foundPart != null)
        {
          currLevelParts = foundPart.GetChildJoints();
        }
        else
        {
          return null;
        }
        level--;
      }

      return foundPart;
    }

    /// <summary>
    /// Returns the part (when fullStructure is true) followed by its ancestors, nearest first.
    /// Callers index from the end to walk from the root down.
    /// </summary>
    private List<IPartInstanceDataModel> GetTreeStructure(IPartInstanceDataModel newPart, bool fullStructure = false)
    {
      var parentStruct = new List<IPartInstanceDataModel>();
      if (fullStructure)
      {
        parentStruct.Add(newPart);
      }
      IPositionableDataModel parent = newPart.Parent;
      while (parent != null)
      {
        parentStruct.Add(parent as IPartInstanceDataModel);
        parent = parent.Parent;
      }

      return parentStruct;
    }

    /// <summary>
    /// Returns the processor settings of the first existing part that carries them. Otherwise it
    /// builds defaults named after the model set that contains the current model.
    /// </summary>
    private ImportDataProcessorSettings GenerateImportDataProcessorSettings(ImportRequestLiveUpdate request)
    {
      var currentModel = request.Model;
      var currentProject = request.DataProvider.Project;
      var modelSets = currentProject.Worlds.FirstOrDefault().ModelSets;
      var rootNodeName = "";
      // With several model sets, the first set's name is the fallback when no set contains the
      // model.
      if (modelSets.Count > 1)
      {
        rootNodeName = modelSets.FirstOrDefault().Name;
      }

      // The immediately invoked lambda lets one return leave both loops at the first model with a
      // matching Guid.
      new Action((() =>
      {
        foreach (var modelSet in modelSets)
        {
          foreach (var model in modelSet.Models)
          {
            if (model.Guid == currentModel.Guid)
            {
              rootNodeName = modelSet.Name;
              return;
            }
          }
        }
      }))();

      // Settings stored on a part take priority, so the root node name is used only by the default
      // settings below.
      foreach (var part in currentModel.Parts)
      {
        var inventoryModel = part.InventoryPart;
        if (inventoryModel != null && inventoryModel.AssetHandle is ImportedMeshHandle importedMeshHandle && importedMeshHandle.ImportDataProcessorSettings != null)
        {
          return importedMeshHandle.ImportDataProcessorSettings;
        }
      }

      // No part carries settings, so fall back to default settings:
      return ImportDataProcessorSettings.Create(rootNodeName);
    } 

    #endregion
  }
}
