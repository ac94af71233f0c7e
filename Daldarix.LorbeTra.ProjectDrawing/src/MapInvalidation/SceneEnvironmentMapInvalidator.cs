/*
 * Keeps cached environment maps and ground-shadow maps in step with the project data by
 * invalidating or flushing the entries that depend on a changed data model. Each time the document
 * context changes, it subscribes to that context's animation change events and the project's
 * Initialized event, and stores the data provider used to search the project tree. Property
 * changes on model instances, parts, scenes, backgrounds and materials go through
 * HandleNodeChanged, which finds the affected scenes and model sets. It then matches them against
 * three ID mappings to get storage keys. Removed references flush their maps outright, and project
 * initialization flushes both storages entirely.
 */
using System;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.LorbeTra.ProjectDrawing.MapInvalidation
{
  public class SceneEnvironmentMapInvalidator : ISceneEnvironmentMapInvalidator
  {
    private readonly IProjectDocumentContextProvider documentContextProvider;
    private readonly IEnvironmentMapStorage environmentMapStorage;
    private readonly EnvironmentShadowMapStorage environmentShadowMapStorage;
    private readonly SceneIDMapping sceneIDMapping;
    private readonly ModelSceneIDMapping modelSceneIDMapping;
    private readonly ModelGroundShadowIDMapping modelGroundShadowIDMapping;
    /// <summary>
    /// Set only in the DocumentContextChanged handler, so the project lookups in HandleNodeChanged
    /// and HandleModelChanged need a document context to have been supplied first.
    /// </summary>
    private IDataProvider currentDataProvider;

    public SceneEnvironmentMapInvalidator(IProjectDocumentContextProvider documentContextProvider, IEnvironmentMapStorage environmentMapStorage, SceneIDMapping sceneIDMapping, ModelSceneIDMapping modelSceneIDMapping, EnvironmentShadowMapStorage environmentShadowMapStorage, ModelGroundShadowIDMapping modelGroundShadowIDMapping)
    {
      this.environmentMapStorage = environmentMapStorage;
      this.modelGroundShadowIDMapping = modelGroundShadowIDMapping;
      this.environmentShadowMapStorage = environmentShadowMapStorage;
      this.modelSceneIDMapping = modelSceneIDMapping;
      this.sceneIDMapping = sceneIDMapping;

      this.documentContextProvider = documentContextProvider;
      // Subscribing here means the per-document subscriptions below are made for every document
      // context the provider later supplies.
      this.documentContextProvider.DocumentContextChanged += this.documentContextProvider_DocumentContextChanged;
    }

    void documentContextProvider_DocumentContextChanged(object sender, EventArgs e)
    {
      // The animation changes, project document and data provider are all read from the context
      // that is current when the event fires.
      var changes = this.documentContextProvider.DocumentContext.Get<IAnimationChanges>();
      changes.ReferenceAdded += this.changes_ReferenceAdded;
      changes.ReferenceRemoved += this.changes_ReferenceRemoved;
      changes.PropertyChanged += this.changes_PropertyChanged;

      var document = this.documentContextProvider.DocumentContext.Get<IProjectDocument>();
      document.Initialized += this.projectDocument_Initialized;

      var dataProvider = this.documentContextProvider.DocumentContext.Get<IAnimationDataProvider>();
      this.currentDataProvider = dataProvider;
    }

    void changes_ReferenceAdded(object sender, ReferenceAddedEventArgs e)
    {
      if (e.IsDataReference)
      {
        // Only a model instance flagged ReflectInOtherModels marks every scene environment map
        // stale; other referents leave the maps untouched.
        if (e.Referent is IModelInstanceDataModel && (e.Referent as IModelInstanceDataModel).ReflectInOtherModels)
          this.InvalidateSceneEnvironmentMaps();
      }
    }

    void changes_ReferenceRemoved(object sender, ReferenceRemovedEventArgs e)
    {
      if (e.IsDataReference)
      {
        if (e.Referent is IModelInstanceDataModel && (e.Referent as IModelInstanceDataModel).ReflectInOtherModels)
          this.InvalidateSceneEnvironmentMaps();
        // Runs for any removed data reference, flagged or not, so maps keyed on the removed object
        // are dropped rather than merely invalidated.
        FlushMapsBasedOnDataModel(e.Referent);
      }
    }

    void changes_PropertyChanged(object sender, DataModelPropertyChangedEventArgs e)
    {
      HandleNodeChanged(e.DataModel, e.PropertyName);
    }

    void projectDocument_Initialized(object sender, EventArgs e)
    {
      // A freshly initialized project discards every cached environment and shadow map from
      // before.
      this.environmentMapStorage.FlushAll();
      this.environmentShadowMapStorage.FlushAll();
    }

    private void HandleNodeChanged(IBaseDataModel dataModel, string propertyName)
    {
      if (dataModel == null) return;

      // Camera changes never invalidate any map.
      if (dataModel is ICameraDataModel)
        return;

      if (dataModel is IModelInstanceDataModel)
      {
        var model = dataModel as IModelInstanceDataModel;
        // Passing false means a direct change on the model itself, which uses the stricter
        // ground-shadow threshold in HandleModelChanged.
        this.HandleModelChanged(model, false);
        // Checking the property name as well means turning the flag off still invalidates the
        // scene maps, even though the flag now reads false.
        if ((dataModel as IModelInstanceDataModel).ReflectInOtherModels || propertyName == "ReflectInOtherModels")
          this.InvalidateSceneEnvironmentMaps();

      }
      else if (dataModel is IPartInstanceDataModel)
      {
        // A part change counts as a change of its owning model with internalChange set to true; a
        // part with no model is ignored.
        var model = (dataModel as IPartInstanceDataModel).Model;
        if (model != null)
        {
          this.HandleModelChanged(model, true);
          if (model.ReflectInOtherModels || propertyName == "ReflectInOtherModels")
            this.InvalidateSceneEnvironmentMaps();
        }
      }
      else if (dataModel is ISceneDataModel)
      {
        this.InvalidateMapsBasedOn(dataModel);
      }
      else if (dataModel is IBackgroundDataModel)
      {
        this.InvalidateMapsBasedOn(dataModel);
        // The background's own mapped entries are invalidated first, then those of the scene that
        // contains it, if any.
        var sceneOfBackground = currentDataProvider.Project.FindParentOf<ISceneDataModel>(dataModel);
        if (sceneOfBackground != null)
          InvalidateMapsBasedOn(sceneOfBackground);
      }
      else if (dataModel is IInventoryMaterialDataModel)
      {
        // Finds every model set in any world holding a model whose part uses this material;
        // Distinct means a set with several matching parts is handled once.
        var modelSetsWithMaterail = (from world in currentDataProvider.Project.Worlds
                                     from modelsets in world.ModelSets
                                     from model in modelsets.Models
                                     from part in model.Parts
                                     where part.Material == dataModel
                                     select modelsets).Distinct();

        // The same search over scene props, yielding each affected scene once.
        var scenesWithMaterial = (from world in currentDataProvider.Project.Worlds
                                  from scene in world.Scenes
                                  from model in scene.Props
                                  from part in model.Parts
                                  where part.Material == dataModel
                                  select scene).Distinct();

        foreach (var modelset in modelSetsWithMaterail)
        {
          // Within model sets only models with local lighting are refreshed, whereas affected
          // scenes go through the full mapping match.
          this.InvalidateLocalLitChildrenOf(modelset);
        }

        foreach (var scene in scenesWithMaterial)
        {
          this.InvalidateMapsBasedOn(scene);
        }
      }
    }

    private void InvalidateSceneEnvironmentMaps()
    {
      // Invalidates every known scene ID, regardless of which scene holds the model.
      foreach (var sceneMapping in this.sceneIDMapping.AllSceneIDs)
      {
        this.environmentMapStorage.InvalidateNode(sceneMapping.SceneID);
      }
    }

    private void HandleModelChanged(IBaseDataModel dataModel, bool internalChange)
    {
      var model = dataModel as IModelInstanceDataModel;

      // A part change uses threshold 1 and a direct model change threshold 2: quality 2
      // invalidates the shadow after a part change but only rechecks its orientation after a model
      // change, while quality 3 invalidates in both cases.
      if (model.GroundShadowQuality > (internalChange ? 1 : 2))
        this.InvalidateModelsGroundShadows((IModelInstanceDataModel)dataModel);
      else
        this.RecheckModelsGroundShadows((IModelInstanceDataModel)dataModel);

      // Both parents are looked up, but the model set is used only when the model has no enclosing
      // scene.
      var sceneWithModelinclded = currentDataProvider.Project.FindParentOf<ISceneDataModel>(dataModel);
      var modelSetOfmodel = currentDataProvider.Project.FindParentOf<IModelSetDataModel>(dataModel);

      if (sceneWithModelinclded != null)
      {
        this.InvalidateMapsBasedOn(sceneWithModelinclded);
      }
      else
      {
        if (modelSetOfmodel != null)
          this.InvalidateLocalLitChildrenOf(modelSetOfmodel);
      }
    }

    private void InvalidateLocalLitChildrenOf(IModelSetDataModel modelSet)
    {
      if (modelSet == null) return;

      // Only models with LocalLightingAndReflection set have their ground shadows and model-scene
      // environment maps invalidated.
      var modelsWithLocalLighting = modelSet.Models.Where(model => model.LocalLightingAndReflection);
      foreach (var model in modelsWithLocalLighting)
      {
        this.InvalidateModelsGroundShadows(model);
        this.InvalidateEnvironmentsOfModelNode(model);
      }
    }

    /// <summary>
    /// Matches scenes by Guid and invalidates each scene ID mapped to this scene.
    /// </summary>
    private void InvalidateEnvironmentsOfSceneNode(ISceneDataModel scene)
    {
      foreach (var sceneMapping in this.sceneIDMapping.AllSceneIDs)
      {
        if (sceneMapping.Scene == scene.Guid)
        {
          this.environmentMapStorage.InvalidateNode(sceneMapping.SceneID);
        }
      }
    }

    private void InvalidateEnvironmentsOfModelNode(IModelInstanceDataModel model)
    {
      // Compares the model object in each mapping rather than a Guid.
      foreach (var modelSceneMapping in this.modelSceneIDMapping.AllSceneIDs)
      {
        if (modelSceneMapping.Model == model)
        {
          this.environmentMapStorage.InvalidateNode(modelSceneMapping.ModelSceneID);
        }
      }
    }

    /// <summary>
    /// Scene mappings are compared by Guid, while model-scene and ground-shadow mappings compare
    /// the data model object itself against their model, scene and background.
    /// </summary>
    private void InvalidateMapsBasedOn(IBaseDataModel dataModel)
    {
      foreach (var sceneMapping in this.sceneIDMapping.AllSceneIDs)
      {
        if (sceneMapping.Scene == dataModel.Guid || sceneMapping.Background == dataModel.Guid)
        {
          this.environmentMapStorage.InvalidateNode(sceneMapping.SceneID);
        }
      }
      foreach (var modelSceneMapping in this.modelSceneIDMapping.AllSceneIDs)
      {
        if (modelSceneMapping.Model == dataModel || modelSceneMapping.Scene == dataModel || modelSceneMapping.Background == dataModel)
        {
          this.environmentMapStorage.InvalidateNode(modelSceneMapping.ModelSceneID);
        }
      }
      foreach (var modelGroundShadowMapping in this.modelGroundShadowIDMapping.AllSceneIDs)
      {
        if (modelGroundShadowMapping.Model == dataModel || modelGroundShadowMapping.Scene == dataModel || modelGroundShadowMapping.Background == dataModel)
        {
          // Even a matching ground shadow is invalidated only when its mapped model's quality is
          // above 2.
          if(modelGroundShadowMapping.Model.GroundShadowQuality > 2)
            this.environmentShadowMapStorage.InvalidateMap(modelGroundShadowMapping.ModelGroundShadowID);
        }
      }
    }

    private void InvalidateModelsGroundShadows(IModelInstanceDataModel model)
    {
      foreach (var modelGroundShadowMapping in this.modelGroundShadowIDMapping.AllSceneIDs)
      {
        if (modelGroundShadowMapping.Model == model)
        {
          // Unlike InvalidateMapsBasedOn, this invalidates the shadow map regardless of the
          // model's ground-shadow quality.
          this.environmentShadowMapStorage.InvalidateMap(modelGroundShadowMapping.ModelGroundShadowID);
        }
      }
    }

    private void RecheckModelsGroundShadows(IModelInstanceDataModel model)
    {
      foreach (var modelGroundShadowMapping in this.modelGroundShadowIDMapping.AllSceneIDs)
      {
        if (modelGroundShadowMapping.Model == model)
        {
          // Used for lower-quality shadows: the storage is asked to recheck the map's orientation
          // instead of invalidating it.
          this.environmentShadowMapStorage.RecheckMapOrientation(modelGroundShadowMapping.ModelGroundShadowID);
        }
      }
    }

    /// <summary>
    /// Uses the same three matches as InvalidateMapsBasedOn but flushes the entries, and flushes
    /// shadow maps whatever the model's ground-shadow quality.
    /// </summary>
    private void FlushMapsBasedOnDataModel(IBaseDataModel dataModel)
    {
      foreach (var sceneMapping in this.sceneIDMapping.AllSceneIDs)
      {
        if (sceneMapping.Scene == dataModel.Guid || sceneMapping.Background == dataModel.Guid)
        {
          this.environmentMapStorage.FlushMap(sceneMapping.SceneID);
        }
      }
      foreach (var modelSceneMapping in this.modelSceneIDMapping.AllSceneIDs)
      {
        if (modelSceneMapping.Model == dataModel || modelSceneMapping.Scene == dataModel || modelSceneMapping.Background == dataModel)
        {
          this.environmentMapStorage.FlushMap(modelSceneMapping.ModelSceneID);
        }
      }
      foreach (var modelGroundShadowMapping in this.modelGroundShadowIDMapping.AllSceneIDs)
      {
        if (modelGroundShadowMapping.Model == dataModel || modelGroundShadowMapping.Scene == dataModel || modelGroundShadowMapping.Background == dataModel)
        {
          this.environmentShadowMapStorage.FlushMap(modelGroundShadowMapping.ModelGroundShadowID);
        }
      }
    }
  }
}
