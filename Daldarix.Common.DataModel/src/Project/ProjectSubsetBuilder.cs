/*
 * Builds a new project data model that holds copies of only the parts of a project reached from
 * the current selections and from the caller's chosen GUID lists. BuildSubsetReferencedByCurrents
 * makes empty project, world, scene and inventory shells. It fills a ProjectSubsetBuildingContext
 * with the source configurations, model sets, animation sets, cameras, backgrounds and plates to
 * keep, then clones those into the shells. Parts, materials and textures come last because they
 * are found by walking the model sets already chosen and the new subset itself. UseCurrentData
 * adds the objects named by the currents to the context, skipping nulls and duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System;

namespace Daldarix.Common.DataModel.Project
{
    public static class ProjectSubsetBuilder
    {
        /// <summary>
        /// Preconditions: CurrentWorld must be set or an ApplicationException is thrown, and
        /// CurrentScene and project.Inventory are read without a null check further down. A null or
        /// empty GUID list means nothing was chosen for that category, and the method falls back to
        /// what the currents put into the building context.
        /// </summary>
        public static IProjectDataModel BuildSubsetReferencedByCurrents(IProjectDataModel project, ISimpleCurrents projectCurrents, IEnumerable<Guid> configurations, IEnumerable<Guid> modelSets, IEnumerable<Guid> cameras, IEnumerable<Guid> animationSets)
        {
            if (projectCurrents.CurrentWorld == null)
            {
                throw new ApplicationException("Current world must be set");
            }
            // One dictionary is passed by ref to every DeepClone call in this method, so each call
            // sees whatever entries the earlier calls left in it; it must not be recreated between
            // calls.
            var aliasMap = new Dictionary<IBaseDataModel, IBaseDataModel>();
            // No subsets are inherently assumed to be sufficient; the subset expands given the current selections
            // We have to build a whole new object model to traverse in order to reliably determine all dependencies for saving a project subset
            var projectSubset = new ProjectDataModel
            {
                Active = true,
                Name = project.Name,
                Guid = Guid.NewGuid(),
                EnableArchitecturalSampling = project.EnableArchitecturalSampling,
                EnableCausticSampling = project.EnableCausticSampling,
                EnableRefractBackplate = project.EnableRefractBackplate,
            };
            // The world keeps the current world's Guid and name but starts empty, unlike the
            // project, which gets a fresh Guid; only what later steps add ends up in it.
            var world = new WorldDataModel
            {
                Active = true,
                Name = projectCurrents.CurrentWorld.Name,
                Guid = projectCurrents.CurrentWorld.Guid
            };
            // The world is attached before anything is cloned into it, so the Traverse of
            // projectSubset near the end reaches everything added to it.
            projectSubset.AddWorld(world);
            // The subsets for world and scene are always locked to current only
            var buildingContext = new ProjectSubsetBuildingContext();
            //IF any configurations are chosen, we add the current context & all chosen contexts
            if (configurations != null && configurations.Any() && project.Configurations.Any())
            {
                // With chosen configurations but no current configuration, the loop below can
                // never match the current one. This call still adds the current model set,
                // animation set, scene, backgrounds, plates and camera to the context.
                if (projectCurrents.CurrentConfiguration == null)
                {
                    UseCurrentData(projectCurrents, projectSubset, buildingContext);
                }
                //contexts will build their own sets of textures, materials, recs, parts, etc and get the union at the end
                foreach (IConfigurationDataModel config in project.Configurations.Where(c => configurations.Contains(c.Guid)))
                {
                    // Reference comparison against the source object; when the current
                    // configuration is among the chosen ones, UseCurrentData clones it and adds
                    // the currents, and continue keeps it from being cloned and added a second
                    // time.
                    if (config == projectCurrents.CurrentConfiguration)
                    {
                        UseCurrentData(projectCurrents, projectSubset, buildingContext);
                        continue;
                    }
                    // The clone goes into the subset while the context gets the original config,
                    // so the context always tracks source objects, not clones.
                    var configClone = (IConfigurationDataModel)config.Clone(false);
                    projectSubset.AddConfiguration(configClone);
                    buildingContext.AddConfiguration(config, projectCurrents);
                }
            }
            else
            {
                // Reached when no configurations were chosen or the project has none, so only the
                // current selections are used.
                UseCurrentData(projectCurrents, projectSubset, buildingContext);
            }

            // Only model sets of the current world whose Guid is in the list are added, on top of
            // whatever the currents already put into the context.
            if (modelSets != null && modelSets.Any())
            {
                //traverse all model sets in current world that are in the supplied list
                projectCurrents.CurrentWorld.ModelSets.Where(modelSet=>modelSets.Contains(modelSet.Guid)).ForEach(
                    msdm => buildingContext.AddModelSet(msdm));
            }
            
            // Clones every model set gathered so far, current and chosen; null entries are
            // skipped.
            foreach (var modelSet in buildingContext.IncludedModelSets)
            {
                if (modelSet != null)
                {
                    var modelSetClone = modelSet.DeepClone<IModelSetDataModel, Dictionary<IBaseDataModel, IBaseDataModel>>(false, ref aliasMap);
                    world.AddModelSet(modelSetClone);
                }
            }                        
            // When animation sets are chosen, only those of the current model set are used and the
            // context's IncludedAnimationSets are not cloned at all; with no current model set
            // nothing is added here.
            if (animationSets != null && animationSets.Any())
            {
                
                if (projectCurrents.CurrentModelSet != null)
                foreach (IAnimationSetDataModel a in projectCurrents.CurrentModelSet.AnimationSets.Where(a => animationSets.Contains(a.Guid)))
                {
                    // Cameras used as keyframes of camera sequence animations are recorded in the
                    // context, so the camera step below can add them to the world.
                    foreach (var camAnim in a.GetAllAnimationsRecursive().OfType<ICameraSequenceAnimationDataModel>())
                    {
                        foreach (var cam in camAnim.Keyframes.Select(k => k.Camera))
                        {
                            if (!buildingContext.IncludedCameras.Contains(cam))
                            {
                                buildingContext.IncludedCameras.Add(cam);
                            }
                        }
                    }
                    // The chosen animation set is cloned even if none of its animations are camera
                    // sequences.
                    world.AddAnimationSet(a.DeepClone<IAnimationSetDataModel, Dictionary<IBaseDataModel, IBaseDataModel>>(false, ref aliasMap));
                }
            }
            else
            {
                // Without chosen animation sets, only what UseCurrentData recorded, the current
                // animation set, is cloned.
                foreach (IAnimationSetDataModel animationSet in buildingContext.IncludedAnimationSets)
                {
                    if (animationSet != null)
                    {
                        var animationSetClone =
                            animationSet.DeepClone<IAnimationSetDataModel, Dictionary<IBaseDataModel, IBaseDataModel>
                            >(false, ref aliasMap);
                        world.AddAnimationSet(animationSetClone);
                    }
                }
            }
            

            // Chosen cameras come from the current world; then the current camera is added if
            // missing. Example: chosen A plus current camera C gives A then C. Context cameras,
            // including keyframe cameras, are added only when model sets were also chosen.
            if (cameras != null && cameras.Any())
            {
                foreach (ICameraDataModel c in projectCurrents.CurrentWorld.Cameras.Where(c => cameras.Contains(c.Guid)))
                {
                    var cameraClone = (ICameraDataModel)c.Clone(false);
                    world.AddCamera(cameraClone);
                }
                // Compared by Guid, not reference, because the world holds clones.
                if (projectCurrents.CurrentCamera != null && world.Cameras.All(c => c.Guid != projectCurrents.CurrentCamera.Guid))
                {
                    world.AddCamera((ICameraDataModel)projectCurrents.CurrentCamera.Clone(false));
                }
                //If model sets are also selected, add the cameras gathered so far that are still missing
                if (modelSets != null && modelSets.Any())
                {
                    foreach (var cameraSrc in buildingContext.IncludedCameras)
                    {
                        if (cameraSrc != null)
                        {
                            // The Guid check keeps a camera that is both chosen and referenced by
                            // an animation from being cloned twice.
                            if (!world.Cameras.Any(c => c.Guid == cameraSrc.Guid))
                            {
                                var c = (ICameraDataModel)cameraSrc.Clone(false);
                                world.AddCamera(c);
                            }
                        }
                    }
                }
            }
            else
            { 
                // Without chosen cameras, every context camera is cloned; duplicates are already
                // kept out by the Contains checks done when the context was filled.
                foreach (ICameraDataModel camera in buildingContext.IncludedCameras)
                {
                    if (camera != null)
                    {
                        var cameraClone = (ICameraDataModel)camera.Clone(false);
                        world.AddCamera(cameraClone);
                    }
                }
            }

            // The scene shell copies only the current scene's Guid and name; its contents are
            // added piece by piece below.
            var sceneClone = new SceneDataModel
            {
                Active = true,
                Guid = projectCurrents.CurrentScene.Guid,
                Name = projectCurrents.CurrentScene.Name
            };

            world.AddScene(sceneClone);

            // An inactive current light set is left out of the subset.
            if (projectCurrents.CurrentLightSet != null && projectCurrents.CurrentLightSet.Active)
            {
                var lightSetClone =
                    projectCurrents.CurrentLightSet.DeepClone<ILightSetDataModel,
                    Dictionary<IBaseDataModel, IBaseDataModel>>(false, ref aliasMap);
                sceneClone.AddLightSet(lightSetClone);
            }
            // Collects every texture the subset needs, keyed by Guid, so each is cloned exactly
            // once at the end, however many backgrounds, plates, materials or decals share it.
            var backgroundTextures = new Dictionary<Guid, IInventoryTextureDataModel>();
            foreach (var background in buildingContext.IncludedBackgrounds)
            {
                if (background != null)
                {
                    var backgroundClone = background.DeepClone<IBackgroundDataModel, Dictionary<IBaseDataModel, IBaseDataModel>>(false, ref aliasMap);
                    // The texture is taken from the clone, whereas material textures below come
                    // from the source inventory.
                    if (backgroundClone.Texture != null && !backgroundTextures.ContainsKey(backgroundClone.Texture.Guid))
                    {
                        //Get texture here.
                        backgroundTextures.Add(backgroundClone.Texture.Guid, backgroundClone.Texture);
                    }
                    sceneClone.AddBackground(backgroundClone);
                }
            }
            foreach (var backgroundPlate in buildingContext.IncludedBackgroundPlates)
            {
                if (backgroundPlate != null)
                {
                    var backgroundPlateClone = backgroundPlate.DeepClone<IBackgroundPlateDataModel, Dictionary<IBaseDataModel, IBaseDataModel>>(false, ref aliasMap);
                    if (backgroundPlateClone.Texture != null && !backgroundTextures.ContainsKey(backgroundPlateClone.Texture.Guid))
                    {
                        //Get texture here.
                        backgroundTextures.Add(backgroundPlateClone.Texture.Guid, backgroundPlateClone.Texture);
                    }
                    sceneClone.AddBackgroundPlate(backgroundPlateClone);
                }
            }
            foreach (var foregroundPlate in buildingContext.IncludedForegroundPlates)
            {
                if (foregroundPlate != null)
                {
                    var foregroundPlateClone = foregroundPlate.DeepClone<IForegroundPlateDataModel, Dictionary<IBaseDataModel, IBaseDataModel>>(false, ref aliasMap);
                    if (foregroundPlateClone.Texture != null && !backgroundTextures.ContainsKey(foregroundPlateClone.Texture.Guid))
                    {
                        //Get texture here.
                        backgroundTextures.Add(foregroundPlateClone.Texture.Guid, foregroundPlateClone.Texture);
                    }
                    sceneClone.AddForegroundPlate(foregroundPlateClone);
                }
            }

            // The inventory keeps the source Guid and name but starts empty.
            var inventoryClone = new InventoryDataModel
            {
                Active = true,
                Name = project.Inventory.Name,
                Guid = project.Inventory.Guid
            };
            projectSubset.Inventory = inventoryClone;
            // Used to keep only parts that are both in the project inventory and reached by
            // walking the included model sets.
            var includedParts = new HashSet<IInventoryPartDataModel>(project.Inventory.Parts);
            // Traverses the source model sets, not their clones; Distinct keeps a part used in
            // several model sets from being cloned twice, and inactive parts are dropped below.
            foreach (IInventoryPartDataModel part in buildingContext.IncludedModelSets.SelectMany(ms => ms.Traverse()).OfType<IInventoryPartDataModel>().Where(includedParts.Contains).Distinct())
            {
                if (part.Active)
                {
                    var partClone = part.DeepClone<IInventoryPartDataModel, Dictionary<IBaseDataModel, IBaseDataModel>>(false, ref aliasMap);
                    inventoryClone.AddPart(partClone);
                }
            }
            // The context chooses the materials from the source project. For each one, every
            // inventory texture for which material.WhoPointsAt yields anything is added to the
            // texture set.
            foreach (var material in buildingContext.DetermineMaterialsToInclude(project))
            {
                var materialClone = material.DeepClone<IInventoryMaterialDataModel, Dictionary<IBaseDataModel, IBaseDataModel>>(false, ref aliasMap);
                inventoryClone.AddMaterial(materialClone);
                foreach (var texture in project.Inventory.Textures.Where(texture => material.WhoPointsAt(texture).Any()))
                {
                    if (!backgroundTextures.ContainsKey(texture.Guid))
                        backgroundTextures.Add(texture.Guid, texture);
                }
            }
            // Walks the subset built so far, so it must run after the world, scene and inventory
            // are filled; decal colour and transparency textures join the texture set.
            foreach (var decal in projectSubset.Traverse().Where(node => node is IDecalDataModel).Select(node => (IDecalDataModel)node))
            {
                if (decal.Texture != null && !backgroundTextures.ContainsKey(decal.Texture.Guid))
                {
                    backgroundTextures.Add(decal.Texture.Guid, decal.Texture);
                }
                if (decal.TransparencyTexture != null && !backgroundTextures.ContainsKey(decal.TransparencyTexture.Guid))
                {
                    backgroundTextures.Add(decal.TransparencyTexture.Guid, decal.TransparencyTexture);
                }
            }
            // Textures are cloned last, once per Guid, after every source above has added to the
            // set.
            foreach (Guid guid in backgroundTextures.Keys)
            {
                var textureClone = backgroundTextures[guid].DeepClone<IInventoryTextureDataModel, Dictionary<IBaseDataModel, IBaseDataModel>>(false, ref aliasMap);
                inventoryClone.AddTexture(textureClone);
            }

            return projectSubset;
        }

        /// <summary>
        /// Clones the current configuration straight into the subset; every other current object
        /// goes only into the context, each added once and never as null.
        /// </summary>
        private static void UseCurrentData(ISimpleCurrents projectCurrents, ProjectDataModel projectSubset, ProjectSubsetBuildingContext buildingContext)
        {
            if (projectCurrents.CurrentConfiguration != null)
            {
                projectSubset.AddConfiguration((IConfigurationDataModel)projectCurrents.CurrentConfiguration.Clone(false));
                if (!buildingContext.IncludedConfigurations.Contains(projectCurrents.CurrentConfiguration))
                {
                    buildingContext.IncludedConfigurations.Add(projectCurrents.CurrentConfiguration);
                }
            }
            if (!buildingContext.IncludedModelSets.Contains(projectCurrents.CurrentModelSet) && projectCurrents.CurrentModelSet != null)
            {
                buildingContext.IncludedModelSets.Add(projectCurrents.CurrentModelSet);
            }
            if (!buildingContext.IncludedAnimationSets.Contains(projectCurrents.CurrentAnimationSet) && projectCurrents.CurrentAnimationSet != null)
            {
                buildingContext.IncludedAnimationSets.Add(projectCurrents.CurrentAnimationSet);
                // Keyframe cameras are gathered only when the current animation set is newly
                // added, so a repeated call does not walk its animations again.
                foreach (var camAnim in projectCurrents.CurrentAnimationSet.GetAllAnimationsRecursive().OfType<ICameraSequenceAnimationDataModel>())
                {
                    foreach (var cam in camAnim.Keyframes.Select((k) => k.Camera))
                    {
                        if (!buildingContext.IncludedCameras.Contains(cam))
                        {
                            buildingContext.IncludedCameras.Add(cam);
                        }
                    }
                }
            }
            if (!buildingContext.IncludedScenes.Contains(projectCurrents.CurrentScene) && projectCurrents.CurrentScene != null)
            {
                buildingContext.IncludedScenes.Add(projectCurrents.CurrentScene);
            }
            if (!buildingContext.IncludedBackgrounds.Contains(projectCurrents.CurrentBackground) && projectCurrents.CurrentBackground != null)
            {
                buildingContext.IncludedBackgrounds.Add(projectCurrents.CurrentBackground);
            }
            if (!buildingContext.IncludedBackgroundPlates.Contains(projectCurrents.CurrentBackgroundPlate) && projectCurrents.CurrentBackgroundPlate != null)
            {
                buildingContext.IncludedBackgroundPlates.Add(projectCurrents.CurrentBackgroundPlate);
            }
            if (!buildingContext.IncludedForegroundPlates.Contains(projectCurrents.CurrentForegroundPlate) && projectCurrents.CurrentForegroundPlate != null)
            {
                buildingContext.IncludedForegroundPlates.Add(projectCurrents.CurrentForegroundPlate);
            }
            // The current camera is kept, so it reaches the world in the branch without chosen
            // cameras.
            if (!buildingContext.IncludedCameras.Contains(projectCurrents.CurrentCamera) && projectCurrents.CurrentCamera != null)
            {
                buildingContext.IncludedCameras.Add(projectCurrents.CurrentCamera);
            }
        }
        
    }
}
