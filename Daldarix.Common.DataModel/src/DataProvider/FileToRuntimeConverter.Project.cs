/*
 * Builds a complete project data model from a parsed file tree by converting its nodes in a fixed
 * order and then wiring up the cross-references between the resulting objects. Nodes are read from
 * fileSubtree.NodeTable by GUID. References are resolved either through the Convert*Node helpers
 * or directly through runtimeTable, a GUID-to-data-model table that this method shares with the
 * conversion helpers. The inventory textures, parts and materials come first, then the render
 * jobs, then each world with its animation sets, cameras, scenes and model sets. Configurations
 * come last, because they can point at objects from any world. Animation references are patched at
 * the end, and runtimeTable is emptied before the project model is returned.
 */
namespace Daldarix.Common.DataModel.DataProvider
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Schema;
    using Daldarix.Common.Asset;
    using Daldarix.Common.Project.Nodes;
    using DataModel.Interfaces;
    using DataModels;
    using DataModels.Interfaces;
    using Graphics.Material;
    using DataModel.RenderJob;

    public partial class FileToRuntimeConverter
    {
        /// <summary>
        /// Converts a project.
        /// </summary>
        /// <returns>The data model.</returns>
        public IProjectDataModel ConvertProject()
        {
            // Get a project node.
            var projectNode = fileSubtree.NodeTable.Values.Where(x => x is ProjectNode).Select(x => x as ProjectNode).Single();

            // Convert it to a project data model.
            var projectDataModel = ConvertProjectNode(projectNode.Guid);

            // Get an inventory node.
            var inventoryNode = fileSubtree.Find<InventoryNode>(fileSubtree.RootNode, typeof(InventoryNode), 99).FirstOrDefault();

            // Convert it to an inventory data model.
            projectDataModel.Inventory = ConvertInventoryNode(inventoryNode.Guid);

            // Convert the inventory textures and add them to the project inventory.
            foreach (var inventoryTexture in ConvertInventoryTextures())
            {
                // The project lookup above uses Single, which throws unless the node table holds
                // exactly one ProjectNode, and the inventory step needs Find to return an
                // inventory node. Textures and parts go into the inventory before materials, whose
                // map GUIDs are resolved next.
                projectDataModel.Inventory.AddTexture(inventoryTexture);
            }

            // Convert the inventory parts and add them to the project inventory.
            foreach (var inventoryPart in ConvertInventoryParts())
            {
                projectDataModel.Inventory.AddPart(inventoryPart);
            }

            // Convert the inventory materials and add them to the project inventory.
            var inventoryMaterials = ConvertInventoryMaterials();
            // In this first pass over the materials, each one gets its maps and generic textures
            // and is added to the inventory. This lets the second pass below work on the full set.
            foreach (var inventoryMaterial in inventoryMaterials)
            {
                // Set all the internal material textures.
                var materialNode = fileSubtree.NodeTable[inventoryMaterial.Guid] as InventoryMaterialNode;
                // Each named map is assigned whatever ConvertTextureNode returns, including null.
                // Only the generic textures below are filtered.
                inventoryMaterial.AnisotropicMap = ConvertTextureNode(materialNode.AnisotropicMapGuid);
                inventoryMaterial.BumpMap = ConvertTextureNode(materialNode.BumpMapGuid);
                inventoryMaterial.DiffuseMap = ConvertTextureNode(materialNode.DiffuseMapGuid);
                inventoryMaterial.SpecularMap = ConvertTextureNode(materialNode.SpecularMapGuid);
                inventoryMaterial.MetallicMap = ConvertTextureNode(materialNode.MetallicMapGuid);
                inventoryMaterial.RoughnessMap = ConvertTextureNode(materialNode.RoughnessMapGuid);
                inventoryMaterial.TransparencyMap = ConvertTextureNode(materialNode.TransparencyMapGuid);
                projectDataModel.Inventory.AddMaterial(inventoryMaterial);
                foreach (var genericTextureGuid in materialNode.GenericTexturesGuidList)
                {
                    // Generic texture GUIDs whose conversion yields null are dropped, so Textures
                    // can hold fewer entries than GenericTexturesGuidList.
                    var textureDataModel = ConvertTextureNode(genericTextureGuid);
                    if (textureDataModel != null)
                        inventoryMaterial.Textures.Add(textureDataModel);
                }
            }

            // Convert the material of the inventory materials again if necessary.
            foreach (var inventoryMaterial in inventoryMaterials)
            {
                // This second pass runs only after every material has its maps set. A multi-layer
                // material is replaced by the result of ConvertMultilayerMaterial, which receives
                // the whole inventoryMaterials list.
                if (inventoryMaterial.Material is MultiLayerUserMaterial multilayerMaterial)
                    inventoryMaterial.Material = ConvertMultilayerMaterial(multilayerMaterial, inventoryMaterials);
                // This check sees the material as it stands after any multi-layer replacement
                // above, so if ConvertMultilayerMaterial returns a GenericMdlMaterial, that
                // material is handled here as well.
                if (inventoryMaterial.Material is GenericMdlMaterial simpleMaterial)
                    ConvertSimpleTextureNodesToDM(simpleMaterial);
            }

            // Render jobs are converted after the inventory and before any world.
            foreach (var renderJob in ConvertRenderJobDms())
            {
                projectDataModel.RenderJobs.Add(renderJob);
            }

            // Loop through all worlds, convert them, and do their children.
            foreach (var worldDataModel in ConvertWorlds())
            {
                // Each world is processed in full, from its animation sets through to its light
                // parents, before AddWorld. runtimeTable keeps growing across worlds and is
                // cleared only at the end of the method.
                var worldNodeId = worldDataModel.Guid;

                // The model sets are converted here but are only filled in the loop further down,
                // after the scenes.
                var modelSets = ConvertModelSets(worldNodeId);

                // Animation sets come first because every linking loop below searches
                // worldDataModel.AnimationSets for animation GUIDs.
                foreach (var animationSet in ConvertAnimationSets(worldNodeId))
                {
                    worldDataModel.AddAnimationSet(animationSet);
                }

                // Link animations to materials.
                foreach (var inventoryMaterial in inventoryMaterials)
                {
                    // Inventory materials belong to the whole project, so this loop runs once per
                    // world, and a material collects matching animations from the animation sets
                    // of each world.
                    var materialNode = fileSubtree.NodeTable[inventoryMaterial.Guid] as InventoryMaterialNode;
                    foreach (var animationNodeGuid in materialNode.AnimationNodeGuidList)
                    {
                        // This pattern repeats for every animated object. For each animation GUID,
                        // the world's animation sets are searched in order; the first hit is added
                        // and break ends the search. GUIDs found in no set are skipped. For
                        // example, with sets A, B and C and the GUID in B, the animation from B is
                        // added and C is never checked.
                        foreach (var animationSet in worldDataModel.AnimationSets)
                        {
                            var animation = animationSet.FindByGuid(animationNodeGuid) as IAnimationDataModel;
                            if (animation != null)
                            {
                                inventoryMaterial.AddAnimation(animation);
                                break;
                            }
                        }
                    }
                }

                // cameras is kept in a variable because the camera parent-transform pass after the
                // model sets needs it again.
                var cameras = ConvertCameras(worldNodeId);
                foreach (var camera in cameras)
                {
                    var cameraNode = fileSubtree.NodeTable[camera.Guid] as CameraNode;
                    foreach (var animationNodeGuid in cameraNode.AnimationNodeGuidList)
                    {
                        foreach (var animationSet in worldDataModel.AnimationSets)
                        {
                            var animation = animationSet.FindByGuid(animationNodeGuid) as IAnimationDataModel;
                            if (animation != null)
                            {
                                camera.AddAnimation(animation);
                                break;
                            }
                        }
                    }

                    // Cameras get their animations and join the world here, but their aim and
                    // parent transforms are only set after the model sets.
                    worldDataModel.AddCamera(camera);
                }

                // Camera switch keyframes are resolved after this world's cameras were converted.
                // A keyframe whose camera GUID is not in runtimeTable keeps its current Camera.
                // runtimeTable is only cleared at the end, so a camera converted for an earlier
                // world can match too.
                foreach (var animationSet in worldDataModel.AnimationSets)
                {
                    foreach (var cameraSequenceAnimation in animationSet.Animations.OfType<ICameraSequenceAnimationDataModel>())
                    {
                        foreach (var cameraSwitchKeyframe in cameraSequenceAnimation.Keyframes.OfType<CameraSwitchKeyframeDm>())
                        {
                            var cameraSwitchKeyframeNode = fileSubtree.NodeTable[cameraSwitchKeyframe.Guid] as CameraSwitchKeyframeNode;
                            if (runtimeTable.ContainsKey(cameraSwitchKeyframeNode.CameraGuid))
                                cameraSwitchKeyframe.Camera = (ICameraDataModel)runtimeTable[cameraSwitchKeyframeNode.CameraGuid];
                        }
                    }
                }

                // The first light stored for a GUID is the one kept. This dictionary also drives
                // the single parent-transform pass for lights that runs after the model sets.
                var lightSetLightDictionary = new Dictionary<Guid, LightDataModel>(); // lightsets will refer to light datamodels that appear in scenes. Find by guid.
                var scenes = ConvertScenes(worldNodeId);
                foreach (var scene in scenes)
                {
                    var sceneNode = fileSubtree.NodeTable[scene.Guid] as SceneNode;

                    // A light set is filled light by light and added to the scene only once it is
                    // complete. If the same light GUID appears under several light sets, each of
                    // those sets still receives the light converted for it.
                    foreach (var lightSet in ConvertLightSets(sceneNode.Guid))
                    {
                        foreach (var light in ConvertLights(lightSet.Guid))
                        {
                            var lightNode = fileSubtree.NodeTable[light.Guid] as LightNode;

                            // The ContainsKey check keeps Add from throwing on a duplicate key
                            // when a light GUID repeats across light sets or scenes.
                            if (!lightSetLightDictionary.ContainsKey(light.Guid))
                                lightSetLightDictionary.Add(light.Guid, light);

                            foreach (var animationNodeGuid in lightNode.AnimationNodeGuidList)
                            {
                                foreach (var animationSet in worldDataModel.AnimationSets)
                                {
                                    var animation = animationSet.FindByGuid(animationNodeGuid) as IAnimationDataModel;
                                    if (animation != null)
                                    {
                                        light.AddAnimation(animation);
                                        break;
                                    }
                                }
                            }
                            lightSet.AddLight(light);
                        }

                        scene.AddLightSet(lightSet);
                    }

                    // Backgrounds get their texture, linked textures and animations before they
                    // are added to the scene.
                    foreach (var background in ConvertBackgrounds(sceneNode.Guid))
                    {
                        var backgroundNode = fileSubtree.NodeTable[background.Guid] as BackgroundNode;
                        background.Texture = ConvertTextureNode(backgroundNode.TextureNodeGuid);
                        // The setter copies the sequence with ToList, so ConvertTextureNode runs
                        // here, once, while runtimeTable still holds the inventory textures.
                        background.HdrlsLinkedTextures = backgroundNode.HdrlsReferencedTextures.Select(ConvertTextureNode);
                        foreach (var animationNodeGuid in backgroundNode.AnimationNodeGuidList)
                        {
                            foreach (var animationSet in worldDataModel.AnimationSets)
                            {
                                var animation = animationSet.FindByGuid(animationNodeGuid) as IAnimationDataModel;
                                if (animation != null)
                                {
                                    background.AddAnimation(animation);
                                    break;
                                }
                            }
                        }
                        scene.AddBackground(background);
                    }

                    foreach (var backgroundPlate in ConvertBackgroundPlates(sceneNode.Guid))
                    {
                        var backgroundPlateNode = fileSubtree.NodeTable[backgroundPlate.Guid] as BackgroundPlateNode;
                        backgroundPlate.Texture = ConvertTextureNode(backgroundPlateNode.TextureGuid);
                        // Background plates resolve both a texture and a camera. The camera is
                        // looked up after this world's cameras were converted. Foreground plates
                        // below carry only a texture.
                        backgroundPlate.Camera = ConvertCameraNode(backgroundPlateNode.CameraGuid);
                        scene.AddBackgroundPlate(backgroundPlate);
                    }

                    foreach (var foregroundPlate in ConvertForegroundPlates(sceneNode.Guid))
                    {
                        var foregroundPlateNode = fileSubtree.NodeTable[foregroundPlate.Guid] as ForegroundPlateNode;
                        foregroundPlate.Texture = ConvertTextureNode(foregroundPlateNode.TextureGuid);
                        scene.AddForegroundPlate(foregroundPlate);
                    }
                    // The scene joins the world only after its light sets, backgrounds and plates
                    // are attached.
                    worldDataModel.AddScene(scene);
                }


                foreach (var modelSet in modelSets) // same as the loop statement, but we already got that data.
                {
                    var modelSetId = modelSet.Guid;
                    // The set's model instances are handled first because the pattern loop below
                    // finds them with modelSet.FindByGuid.
                    foreach (var modelInstance in ConvertModelInstances(modelSetId))
                    {
                        var modelInstanceNode = fileSubtree.NodeTable[modelInstance.Guid] as ModelInstanceNode;

                        // Patterned instances get no parent transform here; the pattern loop below
                        // sets their Parent to the owning pattern instance. The part and model
                        // animation loops below skip them as well.
                        if (!(modelInstance is PatternedModelInstanceDm))
                        {
                            // Link up parent transform for visual model.
                            modelInstance.Parent = ConvertParentTransformNode(modelInstanceNode.ParentTransformGuid);
                        }

                        // Each part is linked to its inventory part, its owning model instance,
                        // its material, its parent transform and its baked maps before AddPart.
                        foreach (var part in ConvertPartInstances(modelInstanceNode.Guid))
                        {
                            var partInstanceVariantNode = fileSubtree.NodeTable[part.Guid] as PartInstanceVariantNode;
                            part.InventoryPart = ConvertPartNode(partInstanceVariantNode.InventoryPartGuid);
                            part.Model = modelInstance;
                            part.Material = ConvertMaterialNode(partInstanceVariantNode.MaterialGuid);
                            part.Parent = ConvertParentTransformNode(partInstanceVariantNode.ParentTransformGuid);

                            // Baked maps are resolved through ConvertTextureNode, the same way as
                            // the material maps.
                            part.BakedMapAO = ConvertTextureNode(partInstanceVariantNode.BakedMapAO);
                            part.BakedMapSH1 = ConvertTextureNode(partInstanceVariantNode.BakedMapSH1);
                            part.BakedMapSH2 = ConvertTextureNode(partInstanceVariantNode.BakedMapSH2);
                            part.BakedMapSH3 = ConvertTextureNode(partInstanceVariantNode.BakedMapSH3);
                            part.BakedMapSH4 = ConvertTextureNode(partInstanceVariantNode.BakedMapSH4);

                            if (!(modelInstance is PatternedModelInstanceDm))
                            {
                                foreach (var animationNodeGuid in partInstanceVariantNode.AnimationNodeGuidList)
                                {
                                    foreach (var animationSet in worldDataModel.AnimationSets)
                                    {
                                        var animation = animationSet.FindByGuid(animationNodeGuid) as IAnimationDataModel;
                                        if (animation != null)
                                        {
                                            part.AddAnimation(animation);
                                            break;
                                        }
                                    }
                                }
                            }

                            modelInstance.AddPart(part);
                        }

                        // Convert ModelInstance PhysicsPoints.
                        foreach (var physicsPoint in ConvertPhysicsPoints(modelInstanceNode.Guid))
                        {
                            // Physics points are attached after all parts of the instance.
                            modelInstance.AddPhysicsPoint(physicsPoint);
                        }

                        if (!(modelInstance is PatternedModelInstanceDm))
                        {
                            foreach (var animationNodeGuid in modelInstanceNode.AnimationNodeGuidList)
                            {
                                foreach (var animationSet in worldDataModel.AnimationSets)
                                {
                                    var animation = animationSet.FindByGuid(animationNodeGuid) as IAnimationDataModel;
                                    if (animation != null)
                                    {
                                        modelInstance.AddAnimation(animation);
                                        break;
                                    }
                                }
                            }
                        }
                        // The model instance joins the set once its parts, physics points and
                        // animations are attached, which puts it in place before the pattern
                        // lookups run.
                        modelSet.AddModel(modelInstance);
                    }

                    // Patterns run after the set's model instances were added, because both the
                    // source model and the patterned models are found with modelSet.FindByGuid.
                    foreach (var patternInstance in ConvertPatternInstances(modelSetId))
                    {
                        var patternInstanceNode = fileSubtree.NodeTable[patternInstance.Guid] as PatternInstanceNode;

                        // The as cast leaves SourceModelForPattern null when the GUID is not found
                        // or names something that is not a model instance.
                        patternInstance.SourceModelForPattern = modelSet.FindByGuid(patternInstanceNode.SourceModelForPatternGuid) as IModelInstanceDataModel;
                        foreach (var modelNodeGuid in patternInstanceNode.ModelNodeGuidList)
                        {
                            // The direct cast passes a null result through, so a missing GUID is
                            // skipped by the check below. An entry of a different type would throw
                            // InvalidCastException.
                            var patternedModelInstance = (PatternedModelInstanceDm)modelSet.FindByGuid(modelNodeGuid);
                            if (patternedModelInstance != null)
                            {
                                // This is where patterned instances receive the Parent that the
                                // model-instance loop left unset.
                                patternedModelInstance.Parent = patternInstance;
                                patternInstance.Models.Add(patternedModelInstance);
                            }
                        }

                        // Pattern animations use the same first-match search, but they are added
                        // through the Animations collection.
                        foreach (var animationNodeGuid in patternInstanceNode.AnimationNodeGuidList)
                        {
                            foreach (var animationSet in worldDataModel.AnimationSets)
                            {
                                var animation = animationSet.FindByGuid(animationNodeGuid) as IAnimationDataModel;
                                if (animation != null)
                                {
                                    patternInstance.Animations.Add(animation);
                                    break;
                                }
                            }
                        }

                        modelSet.Patterns.Add(patternInstance);
                    }

                    // Convert the ModelSet Decals.
                    foreach (var decal in ConvertDecals(modelSetId))
                    {
                        var decalNode = fileSubtree.NodeTable[decal.Guid] as DecalNode;

                        // The decal is added to the set before its animations are linked.
                        modelSet.AddDecal(decal);

                        foreach (var animationNodeGuid in decalNode.AnimationNodeGuidList)
                        {
                            foreach (var animationSet in worldDataModel.AnimationSets)
                            {
                                var animation = animationSet.FindByGuid(animationNodeGuid) as IAnimationDataModel;
                                if (animation != null)
                                {
                                    decal.AddAnimation(animation);
                                    break;
                                }
                            }
                        }
                    }

                    // Convert the ModelSet CutPlanes.
                    foreach (var cutPlane in ConvertCutPlanes(modelSetId))
                    {
                        modelSet.AddCutPlane(cutPlane);

                        var cutPlaneNode = fileSubtree.NodeTable[cutPlane.Guid] as CutPlaneNode;

                        // Unlike cameras and lights, cut planes resolve their parent transform
                        // inside the model-set loop, after the set's model instances and parts
                        // have been converted.
                        cutPlane.Parent = ConvertParentTransformNode(cutPlaneNode.ParentTransformGuid);

                        foreach (var animationNodeGuid in cutPlaneNode.AnimationNodeGuidList)
                        {
                            foreach (var animationSet in worldDataModel.AnimationSets)
                            {
                                var animation = animationSet.FindByGuid(animationNodeGuid) as IAnimationDataModel;
                                if (animation != null)
                                {
                                    cutPlane.AddAnimation(animation);
                                    break;
                                }
                            }
                        }
                    }

                    // The ModelSetNode is looked up again by GUID; First throws
                    // InvalidOperationException if no ModelSetNode has this GUID. Each listed
                    // animation set GUID is matched against this world's animation sets, and GUIDs
                    // with no match are ignored.
                    foreach (var animationSetNodeGuid in fileSubtree.NodeTable.Values
                                 .Where(x => x is ModelSetNode)
                                 .Select(x => x as ModelSetNode)
                                 .First(x => x.Guid == modelSetId)
                                 .AnimationSetNodeGuidList)
                    {
                        foreach (var animationSet in worldDataModel.AnimationSets)
                        {
                            if (animationSet.Guid == animationSetNodeGuid)
                            {
                                modelSet.AnimationSets.Add(animationSet);
                                break;
                            }
                        }

                    }
                    worldDataModel.AddModelSet(modelSet);
                }


                // Camera and light parent and aim transforms are set only after every model set of
                // this world has been converted, so this world's model instances, parts and cut
                // planes already exist by then.
                foreach (var camera in cameras)
                {
                    var cameraNode = fileSubtree.NodeTable[camera.Guid] as CameraNode;
                    camera.AimParentTransform = ConvertParentTransformNode(cameraNode.AimParentTransformGuid);
                    camera.Parent = ConvertParentTransformNode(cameraNode.ParentTransformGuid);
                }

                // Each light GUID is handled once through the dictionary, using the first light
                // object stored for it.
                foreach (var light in lightSetLightDictionary.Values)
                {
                    var lightNode = fileSubtree.NodeTable[light.Guid] as LightNode;
                    light.AimParentTransform = ConvertParentTransformNode(lightNode.AimParentTransformGuid);
                    light.Parent = ConvertParentTransformNode(lightNode.ParentTransformGuid);
                }

                projectDataModel.AddWorld(worldDataModel);
            }

            // Configurations are converted after all worlds, so their GUIDs can resolve through
            // runtimeTable to objects from any world.
            foreach (var config in ConvertConfigurations())
            {
                // Convert the config's links to other data models.
                var configNode = fileSubtree.NodeTable[config.Guid] as ConfigurationNode;

                // Each single reference is set only when its GUID is in runtimeTable; otherwise
                // the property keeps the value the converted configuration already had. The direct
                // casts throw InvalidCastException if the GUID names an object of another kind.
                if (runtimeTable.ContainsKey(configNode.ModelSetGuid))
                {
                    config.ModelSetDataModel = (IModelSetDataModel)runtimeTable[configNode.ModelSetGuid];
                }

                if (runtimeTable.ContainsKey(configNode.SceneGuid))
                {
                    config.SceneDataModel = (ISceneDataModel)runtimeTable[configNode.SceneGuid];
                }

                if (runtimeTable.ContainsKey(configNode.CameraGuid))
                {
                    config.CameraDataModel = (ICameraDataModel)runtimeTable[configNode.CameraGuid];
                }
                else
                {
                    // When the camera GUID does not resolve, the configuration falls back to the
                    // first CameraDataModel that runtimeTable enumerates. It is left without a
                    // camera only when the table holds no CameraDataModel at all.
                    var matchingCameraDM = runtimeTable.Values.Where(x => x is CameraDataModel).FirstOrDefault();
                    if (matchingCameraDM != null)
                    {
                        config.CameraDataModel = (ICameraDataModel)matchingCameraDM;
                    }
                }

                if (runtimeTable.ContainsKey(configNode.BackgroundGuid))
                {
                    config.BackgroundDataModel = (IBackgroundDataModel)runtimeTable[configNode.BackgroundGuid];
                }

                if (runtimeTable.ContainsKey(configNode.BackgroundPlateGuid))
                {
                    config.BackgroundPlateDataModel = (IBackgroundPlateDataModel)runtimeTable[configNode.BackgroundPlateGuid];
                }

                if (runtimeTable.ContainsKey(configNode.ForegroundPlateGuid))
                {
                    config.ForegroundPlateDataModel = (IForegroundPlateDataModel)runtimeTable[configNode.ForegroundPlateGuid];
                }

                // Convert the config's arrays of references to other data models.
                config.PartRecords = new List<ConfigurationDataModelPartRecord>();
                // Each record list is replaced by a new list, so a null list on the node yields an
                // empty list rather than null.
                if (configNode.PartRecords != null)
                {
                    foreach (var configPartRecordNode in configNode.PartRecords)
                    {
                        // Records whose part GUID is not in runtimeTable are dropped. The as cast
                        // gives a null PartDataModel if the GUID names something other than a part
                        // instance.
                        if (runtimeTable.ContainsKey(configPartRecordNode.PartGuid))
                        {
                            var partRecordDataModel = new ConfigurationDataModelPartRecord
                            {
                                PartDataModel = runtimeTable[configPartRecordNode.PartGuid] as IPartInstanceDataModel,
                                DoConfigureVisibility = configPartRecordNode.DoConfigureVisibility,
                                DoConfigureMaterial = configPartRecordNode.DoConfigureMaterial
                            };

                            // Visibility and shadow-catcher values are copied only when
                            // DoConfigureVisibility is set; otherwise they keep the values a new
                            // ConfigurationDataModelPartRecord starts with.
                            if (partRecordDataModel.DoConfigureVisibility)
                            {
                                partRecordDataModel.VisibleOpacity = configPartRecordNode.PartVisibleOpacity;
                                partRecordDataModel.Visible = configPartRecordNode.PartVisible;
                                partRecordDataModel.ShadowCatcherEnabled = configPartRecordNode.ShadowCatcherEnabled;
                                partRecordDataModel.ShadowCatcherIntensity = configPartRecordNode.ShadowCatcherIntensity;
                                partRecordDataModel.ShadowCatcherReflection = configPartRecordNode.ShadowCatcherReflection;
                                partRecordDataModel.ShadowCatcherRoughness = configPartRecordNode.ShadowCatcherRoughness;
                            }

                            // The material is set only when material configuration is on and the
                            // material GUID resolves, so a record can have DoConfigureMaterial
                            // true and still a null PartMaterial.
                            if (partRecordDataModel.DoConfigureMaterial
                                && runtimeTable.ContainsKey(configPartRecordNode.PartMaterial))
                            {
                                partRecordDataModel.PartMaterial = runtimeTable[configPartRecordNode.PartMaterial] as IInventoryMaterialDataModel;
                            }
                            config.PartRecords.Add(partRecordDataModel);
                        }
                    }
                }
                config.ModelRecords = new List<ConfigurationDataModelModelRecord>();
                if (configNode.ModelRecords != null)
                {
                    // The explicit element type in the foreach casts each record, so a record of
                    // another type would throw InvalidCastException. Unlike part records, model
                    // records always copy their opacity and visibility.
                    foreach (ConfigurationModelRecord configModelRecordNode in configNode.ModelRecords)
                    {
                        if (runtimeTable.ContainsKey(configModelRecordNode.ModelGuid))
                        {
                            var modelRecordDataModel = new ConfigurationDataModelModelRecord
                            {
                                ModelDataModel = runtimeTable[configModelRecordNode.ModelGuid] as IModelInstanceDataModel,
                                VisibleOpacity = configModelRecordNode.ModelVisibleOpacity,
                                Visible = configModelRecordNode.ModelVisible,
                            };
                            config.ModelRecords.Add(modelRecordDataModel);
                        }
                    }
                }

                config.CutPlaneRecords = new List<ConfigurationDataModelCutPlaneRecord>();
                if (configNode.CutPlaneRecords != null)
                {
                    foreach (ConfigurationCutPlaneRecord configCutPlaneRecordNode in configNode.CutPlaneRecords)
                    {
                        // Cut plane records follow the same rule: a record is kept only when its
                        // cut plane GUID resolves.
                        if (runtimeTable.ContainsKey(configCutPlaneRecordNode.CutPlaneGuid))
                        {
                            var cutPlaneRecordDataModel = new ConfigurationDataModelCutPlaneRecord
                            {
                                CutPlaneDataModel = runtimeTable[configCutPlaneRecordNode.CutPlaneGuid] as ICutPlaneDataModel,
                                Active = configCutPlaneRecordNode.Active
                            };
                            config.CutPlaneRecords.Add(cutPlaneRecordDataModel);
                        }
                    }
                }

                projectDataModel.AddConfiguration(config);
            }

            // Animation references are patched once everything is converted and attached, while
            // runtimeTable is still filled.
            PatchAnimationReferences(projectDataModel);

            // Clearing runtimeTable after the patching drops every GUID mapping built during this
            // conversion, so a later conversion on this converter starts from an empty table.
            runtimeTable.Clear();
            return projectDataModel;
        }
    }
}
