/*
 * Turns the nodes of a loaded file subtree, held in fileSubtree.NodeTable and keyed by Guid, into
 * runtime data models, and records each model in runtimeTable under the same Guid. Every
 * Convert*Node method returns null for an empty or unknown Guid and casts the node to the type it
 * expects. Most of them build a model only once and hand back the recorded one on later calls.
 * ConvertMaterialPackageFile and ConvertCameraPackageFile are entry points that use these methods
 * to assemble a whole material or camera, with its textures and animations. The material entry
 * point clears runtimeTable when it finishes.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Project.Nodes;
using Daldarix.Common.Project.Types;
using NodeDomain = Daldarix.Common.Project.Nodes;
using MaterialDomain = Daldarix.Common.Graphics.Material; 
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Daldarix.Common.DataModel.DataProvider
{
    public partial class FileToRuntimeConverter
    {
        /// <summary>
        /// Builds the runtime form of a multilayer material. The two blend lists are copied as they
        /// are, and each Guid in MaterialSequence is swapped for the matching converted material.
        /// The order and length of the sequence are kept.
        /// </summary>
        private MultiLayerRuntimeMaterial ConvertMultilayerMaterial(MultiLayerUserMaterial userMaterial, IEnumerable<InventoryMaterialDataModel> materials)
        {
            var runtimeMaterial = new MultiLayerRuntimeMaterial();

            runtimeMaterial.BlendSequence.AddRange(userMaterial.BlendSequence);
            runtimeMaterial.DestinationBlend.AddRange(userMaterial.DestinationBlend);
            // Each Guid maps to the first model in materials with that Guid, or to null if there
            // is none. For example, a sequence [A, B, X] with converted materials for A and B
            // becomes [modelA, modelB, null].
            runtimeMaterial.MaterialSequence.AddRange(userMaterial.MaterialSequence.Select((g, i) => materials.Where(m => m.Guid == g).FirstOrDefault()));

            return runtimeMaterial;
        }

        /// <summary>
        /// Converts a material package: it picks a package material, converts the inventory
        /// materials, and wires each one's texture maps. Animations and generic textures are
        /// collected on the package material. A second pass then resolves multilayer and generic
        /// MDL materials, and runtimeTable is cleared at the end.
        /// </summary>
        public IInventoryMaterialDataModel ConvertMaterialPackageFile()
        {
            // Takes the first InventoryMaterialNode in the table's enumeration order. First throws
            // if the subtree has no material node.
            var packageMaterialNode = fileSubtree.NodeTable.Values.Where((node) => node is InventoryMaterialNode).Select((node) => node as InventoryMaterialNode).First();
            var packageMaterial = ConvertMaterialNode(packageMaterialNode.Guid);

            var textures = ConvertInventoryTextures().ToList();
            
            // ToList fixes one set of instances. Both loops below and ConvertMultilayerMaterial
            // then work on the same objects rather than enumerating the sequence again.
            var materials = ConvertInventoryMaterials().ToList();
            
            foreach (var material in materials)
            {
                // Looks up the source node by the model's Guid and casts it back to
                // InventoryMaterialNode. The cast is what gives access to the map Guids and lists
                // that the model does not carry.
                var originalMaterial = ((InventoryMaterialNode) fileSubtree.NodeTable[material.Guid]);

                // ConvertTextureNode returns null for an empty or unknown Guid, so an unset map
                // slot becomes null. Maps that share a Guid get the same cached texture model.
                material.AnisotropicMap = ConvertTextureNode(originalMaterial.AnisotropicMapGuid);
                material.BumpMap = ConvertTextureNode(originalMaterial.BumpMapGuid);
                material.DiffuseMap = ConvertTextureNode(originalMaterial.DiffuseMapGuid);
                material.SpecularMap = ConvertTextureNode(originalMaterial.SpecularMapGuid);
                material.MetallicMap = ConvertTextureNode(originalMaterial.MetallicMapGuid);
                material.RoughnessMap = ConvertTextureNode(originalMaterial.RoughnessMapGuid);
                material.TransparencyMap = ConvertTextureNode(originalMaterial.TransparencyMapGuid);

                foreach (var animationNodeGuid in originalMaterial.AnimationNodeGuidList)
                {
                    var animationNode = ConvertAnimationNode(animationNodeGuid);

                    // Animations and generic textures from every material are added to
                    // packageMaterial, not to the material being walked, so they all gather on the
                    // package material.
                    packageMaterial.AddAnimation(animationNode);
                }

                foreach (var textureNodeGuid in originalMaterial.GenericTexturesGuidList)
                {
                    // An empty or unknown Guid gives null here, and that null is added to Textures
                    // as it is.
                    var textureNode = ConvertTextureNode(textureNodeGuid);
                    packageMaterial.Textures.Add(textureNode);

                }
            }

            // This second pass runs only after every material exists. That way a multilayer
            // sequence can point at any material in the list, including ones that come after it.
            foreach (var material in materials)
            {
                if (material.Material is MultiLayerUserMaterial multilayerMaterial)
                    material.Material = ConvertMultilayerMaterial(multilayerMaterial, materials);
                if (material.Material is GenericMdlMaterial simpleMaterial)
                {
                    // Rewrites the material's parameter values in place. The method's return value
                    // is always null and is ignored here.
                    ConvertSimpleTextureNodesToDM(simpleMaterial);
                }
                    
            }

            // Clearing the table means a later conversion starts with an empty cache and builds
            // fresh objects. The models already built keep the references they were given.
            runtimeTable.Clear();

            // The result is the first converted inventory material, which need not be the same
            // object as packageMaterial converted above. An empty list throws.
            return materials.First();
        }

        #region File to Runtime Conversion

        /// <summary>
        /// Treats the subtree root as the camera; the cast throws if the root is some other node
        /// type. The camera is converted first, and then each animation Guid is converted and
        /// attached in list order.
        /// </summary>
        public ICameraDataModel ConvertCameraPackageFile()
        {
            var cameraNode = (CameraNode) fileSubtree.RootNode;
            var cameraDataModel = ConvertCameraNode(cameraNode.Guid);

            foreach (var animationNodeGuid in cameraNode.AnimationNodeGuidList)
            {
                var animationNode = ConvertAnimationNode(animationNodeGuid);
                cameraDataModel.AddAnimation(animationNode);
            }

            return cameraDataModel;
        }

        /// <summary>
        /// Builds a ProjectDataModel from the project node's flags. Unlike the world, part and
        /// material converters, it does not check runtimeTable first. Each call therefore builds a
        /// new model and adds it under the node's Guid.
        /// </summary>
        internal ProjectDataModel ConvertProjectNode(Guid projectNodeId)
        {
            // Verify Project Node Id exists
            if (projectNodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(projectNodeId))
            {
                // The cast assumes the Guid names a ProjectNode; any other node type throws an
                // InvalidCastException.
                var projectNode = (ProjectNode) fileSubtree.NodeTable[projectNodeId];

                // Instantiate Runtime Project Node
                var runtimeProjectNode = new ProjectDataModel
                {
                    Active = projectNode.Active,
                    Guid   = projectNode.Guid,
                    Name   = projectNode.Name,
                    LastExportedHypershotFile = projectNode.LastExportedHypershotFile,
                    EnableArchitecturalSampling = projectNode.EnableArchitecturalSampling,
                    EnableCausticSampling = projectNode.EnableCausticSampling,
                    EnableRefractBackplate = projectNode.EnableRefractBackplate
                };

                // Add to runtimeTable
                runtimeTable.Add(projectNode.Guid, runtimeProjectNode);

                return runtimeProjectNode;
            }

            // Reached when the Guid is empty or not in the file; callers must handle null.
            return null;
        }

        /// <summary>
        /// Returns the WorldDataModel for a world node. It is built on the first call and then
        /// served from runtimeTable, so repeated calls give the same instance.
        /// </summary>
        internal WorldDataModel ConvertWorldNode(Guid worldNodeId)
        {
            // Verify World Node Id exists
            if (worldNodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(worldNodeId))
            {
                var worldNode = (WorldNode) fileSubtree.NodeTable[worldNodeId];

                // Convert World Node
                if (!runtimeTable.ContainsKey(worldNodeId))
                {
                    // Instantiate Runtime World Node
                    var runtimeWorldNode = new WorldDataModel
                    {
                        Active = worldNode.Active,
                        Guid = worldNode.Guid,
                        Name = worldNode.Name
                    };

                    // Add to runtimeTable
                    runtimeTable.Add(worldNodeId, runtimeWorldNode);
                }

                // The model is read back from the table rather than from the local variable, so
                // the first call and every later call take the same path. The as cast gives null
                // if another type is recorded under this Guid.
                return runtimeTable[worldNodeId] as WorldDataModel;
            }

            return null;
        }

        /// <summary>
        /// Maps a configuration node to a ConfigurationDataModel, copying its Configure* switches
        /// and Locked flag. Like the world converter, it builds the model once per Guid and returns
        /// the recorded instance afterwards.
        /// </summary>
        internal ConfigurationDataModel ConvertConfigurationNode(Guid configurationNodeId)
        {
            // Verify Configuration Node Id exists
            if (configurationNodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(configurationNodeId))
            {
                var configurationNode = (ConfigurationNode) fileSubtree.NodeTable[configurationNodeId];

                // Convert Configuration Node
                if (!runtimeTable.ContainsKey(configurationNodeId))
                {
                    // Instantiate Runtime Configuration Node
                    var runtimeConfigurationNode = new ConfigurationDataModel
                    {
                        Active               = configurationNode.Active,
                        Guid                 = configurationNode.Guid,
                        Name                 = configurationNode.Name,
                        ConfigureBackground  = configurationNode.ConfigureBackground,
                        ConfigureBackgroundPlate = configurationNode.ConfigureBackgroundPlate,
                        ConfigureCamera      = configurationNode.ConfigureCamera,
                        ConfigureForegroundPlate = configurationNode.ConfigureForegroundPlate,
                        ConfigureModelSet    = configurationNode.ConfigureModelSet,
                        ConfigureScene       = configurationNode.ConfigureScene,
                        Locked               = configurationNode.Locked
                    };

                    // Add to runtimeTable
                    runtimeTable.Add(configurationNodeId, runtimeConfigurationNode);
                }

                // Same read-back pattern as the world converter. An entry of another type under
                // this Guid yields null.
                return runtimeTable[configurationNodeId] as ConfigurationDataModel;
            }

            return null;
        }

        /// <summary>
        /// Builds an InventoryDataModel. Like ConvertProjectNode, it adds to runtimeTable without
        /// checking first, so it is not served from the cache on repeat calls.
        /// </summary>
        internal InventoryDataModel ConvertInventoryNode(Guid inventoryNodeId)
        {
            // Verify Inventory Node Id exists
            if (inventoryNodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(inventoryNodeId))
            {
                var inventoryNode = (InventoryNode) fileSubtree.NodeTable[inventoryNodeId];

                // Instantiate Runtime Inventory Node
                var runtimeInventoryNode = new InventoryDataModel
                {
                    Active  = inventoryNode.Active,
                    Enabled = inventoryNode.Enabled,
                    Guid    = inventoryNode.Guid,
                    Name    = inventoryNode.Name
                };

                // Add to runtimeTable
                runtimeTable.Add(inventoryNode.Guid, runtimeInventoryNode);

                return runtimeInventoryNode;
            }

            return null;
        }

        /// <summary>
        /// Converts an inventory part. The node's MeshHandle becomes the model's AssetHandle, and
        /// the mesh construction info, operations, settings and draw state are assigned across. One
        /// model is built per Guid.
        /// </summary>
        internal InventoryPartDataModel ConvertPartNode(Guid nodeId)
        {
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                var partNode = (InventoryPartNode) fileSubtree.NodeTable[nodeId];
                
                if (!runtimeTable.ContainsKey((nodeId)))
                {
                    var runtimePartNode = new InventoryPartDataModel
                    {
                        Active              = partNode.Active,
                        Enabled             = partNode.Enabled,
                        Guid                = partNode.Guid,
                        Name                = partNode.Name,
                        MeshConstructionInfo = partNode.MeshConstructionInfo,
                        AssetHandle         = partNode.MeshHandle,
                        MeshOperations = partNode.MeshOperations,
                        MeshSettings = partNode.MeshSettings,
                        ModelDrawState      = partNode.ModelDrawState,
                    };

                    // Add to runtimeTable
                    runtimeTable.Add(partNode.Guid, runtimePartNode);
                }

                return runtimeTable[nodeId] as InventoryPartDataModel;
            }

            return null;
        }

        /// <summary>
        /// Converts an inventory material node. The material's texture map slots are left unset
        /// here; ConvertMaterialPackageFile fills them from the node's map Guids afterwards.
        /// </summary>
        internal InventoryMaterialDataModel ConvertMaterialNode(Guid nodeId)
        {
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                var materialNode = (InventoryMaterialNode) fileSubtree.NodeTable[nodeId];

                if (!runtimeTable.ContainsKey((nodeId)))
                {
                    // Material is a clone of the node's material, or null when the node has none,
                    // thanks to the null-conditional call. TextureOperationsList is a new list, so
                    // adding to or removing from the model's list leaves the node's list alone.
                    // MdlHandle becomes AssetHandle.
                    var runtimeInventoryMaterialNode = new InventoryMaterialDataModel
                    {
                        Active      = materialNode.Active,
                        Guid        = materialNode.Guid,
                        Name        = materialNode.Name,
                        Material    = (UserMaterial)materialNode.Material?.Clone(),
                        TextureOperationsList = new List<TextureOperations>(materialNode.TextureOperationsList),
                        AnisotropicTextureOperations = materialNode.AnisotropicTextureOperations,
                        BumpTextureOperations = materialNode.BumpTextureOperations,
                        DiffuseTextureOperations = materialNode.DiffuseTextureOperations,
                        SpecularTextureOperations = materialNode.SpecularTextureOperations,
                        TransparencyTextureOperations = materialNode.TransparencyTextureOperations,
                        MetallicTextureOperations = materialNode.MetallicTextureOperations,
                        RoughnessTextureOperations = materialNode.RoughnessTextureOperations,
                        LinkTiling = materialNode.LinkTiling,
                        LinkAlphaToDiffuse = materialNode.LinkAlphaToDiffuse,
                        BumpAsDisplacement = materialNode.BumpAsDisplacement,
                        CanBeLiveUpdated = materialNode.CanBeLiveUpdated,
                        AssetHandle = materialNode.MdlHandle
                    };

                    // Add to runtimeTable
                    runtimeTable.Add(materialNode.Guid, runtimeInventoryMaterialNode);
                }

                return runtimeTable[nodeId] as InventoryMaterialDataModel;
            }

            return null;
        }

        /// <summary>
        /// Converts a render job node into a RenderJobDm. Job settings and name go into
        /// VizJobInfoDm, and progress and timing go into a nested VizProcessorStatusDm. The output
        /// files are collected into a RenderOutputDm carrying the node's checksum. The result is
        /// recorded once per Guid.
        /// </summary>
        internal RenderJobDm ConvertRenderJobNode(Guid nodeId)
        {
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                var renderJobNode = (RenderJobNode) fileSubtree.NodeTable[nodeId];

                if (!runtimeTable.ContainsKey((nodeId)))
                {
                    var runtimeRenderJobNode = new RenderJobDm
                    {
                        Guid = renderJobNode.Guid,
                        JobInfoDm = new VizJobInfoDm
                        {

                            RenderOutputSettings = renderJobNode.RenderOutputSettings,
                            DeviceConfiguration = renderJobNode.DeviceConfiguration,
                            OriginalSubmissionDate = renderJobNode.OriginalSubmissionDate,
                            JobName = renderJobNode.JobName,
                            ProcessorStatus = new VizProcessorStatusDm
                            {
                                Progress = renderJobNode.Progress,
                                JobStatus = renderJobNode.JobStatus,
                                ElapsedTime = renderJobNode.ElapsedTime,
                                TimeRemaining = renderJobNode.TimeRemaining,
                                FramesRendered = renderJobNode.FramesRendered,
                                AnimationFramesCompleted = renderJobNode.AnimationFramesCompleted,
                            }
                        },
                    };

                    var renderOutputDm = new RenderOutputDm
                    {
                        Checksum = renderJobNode.Checksum
                    };

                    // Each recorded output file is checked on disk. A file that still exists is
                    // built from its path plus the stored checksum. A file that is gone is rebuilt
                    // from the stored name, size, extension, time and folder, so it still appears
                    // in the output list.
                    foreach (var fileInfo in renderJobNode.FileList)
                    {
                        if (File.Exists(fileInfo.FullName))
                        {
                            renderOutputDm.Add(new OutputItemDm(fileInfo.FullName) { Checksum = fileInfo.Checksum });
                        }
                        else
                        {
                            renderOutputDm.Add(new OutputItemDm
                            {
                                Name = fileInfo.Name,
                                FullName = fileInfo.FullName,
                                Length = fileInfo.Length,
                                Extension = fileInfo.Extension,
                                LastWriteTime = fileInfo.LastWriteTime,
                                DirectoryName = fileInfo.DirectoryName,
                                Checksum = fileInfo.Checksum
                            });
                        }
                    }

                    // Attached only after the loop, so the job model is not given a partly filled
                    // output list.
                    runtimeRenderJobNode.RenderOutputDm = renderOutputDm;

                    // Add to runtimeTable
                    runtimeTable.Add(renderJobNode.Guid, runtimeRenderJobNode);
                }

                return runtimeTable[nodeId] as RenderJobDm;
            }

            return null;
        }

        /// <summary>
        /// Replaces file-side parameter values of a generic MDL material in place. A
        /// SimpleTextureInfoNode becomes a SimpleTextureInfo with the same image, Guid, referenced
        /// inventory texture and modulated parameter. A FunctionNode becomes a SimpleFunction with
        /// the same declaration. Being static, it does not touch runtimeTable.
        /// </summary>
        public static SimpleTextureInfo ConvertSimpleTextureNodesToDM(GenericMdlMaterial materialDataModel)
        {
            foreach (var param in materialDataModel.MaterialParameterItemList)
            {
                if(param.ParameterValue is SimpleTextureInfoNode textureInfoNode)
                {
                    param.ParameterValue = new SimpleTextureInfo()
                    {
                        Image = textureInfoNode.Image,
                        Guid = textureInfoNode.Guid,
                        RefInventoryTextureGuid = textureInfoNode.RefInventoryTextureGuid,
                        ModulatedParameter= textureInfoNode.ModulatedParameter
                    };
                }
                if(param.ParameterValue is FunctionNode functionNode)
                {
                    param.ParameterValue = new SimpleFunction()
                    {
                        FunctionDecl = functionNode.FunctionDecl,
                    };
                }
            }
            // Always returns null; callers get the result through the mutated parameter list.
            return null;
        }
        /// <summary>
        /// Converts a texture node once per Guid. The handle, operations and settings come from the
        /// node's TextureConstructionInfo, which must not be null. Several material map slots can
        /// resolve to this one cached model.
        /// </summary>
        internal InventoryTextureDataModel ConvertTextureNode(Guid nodeId)
        {
            // Verify Texture Node Id exists
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                var textureNode = (InventoryTextureNode) fileSubtree.NodeTable[nodeId];

                if (!runtimeTable.ContainsKey(nodeId))
                {
                    var textureDataModel = new InventoryTextureDataModel
                    {
                        Active           = textureNode.Active,
                        Guid             = textureNode.Guid,
                        Name             = textureNode.Name,
                        AssetHandle      = textureNode.TextureConstructionInfo.ImageHandle,
                        TextureUsage     = textureNode.TextureUsage,
                        TextureOperations = textureNode.TextureConstructionInfo.TextureOperations,
                        TextureSettings = textureNode.TextureConstructionInfo.TextureSettings
                    };

                    // Add to runtimeTable
                    runtimeTable.Add(textureNode.Guid, textureDataModel);
                }

                // return texture as InventoryTextureDataModel
                return runtimeTable[nodeId] as InventoryTextureDataModel;
            }

            return null;
        }

        /// <summary>
        /// Builds a ModelSetDataModel, keeping CurrentAnimationSetGuid as a raw Guid rather than
        /// resolving it to a model. One instance is built per Guid.
        /// </summary>
        internal ModelSetDataModel ConvertModelSetNode(Guid nodeId)
        {
            // Verify model set node guid
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                var setNode = (ModelSetNode) fileSubtree.NodeTable[nodeId];

                if (!runtimeTable.ContainsKey(nodeId))
                {
                    var modelSetModel = new ModelSetDataModel
                    {
                        Active = setNode.Active,
                        Guid   = setNode.Guid,
                        Name = setNode.Name,
                        CurrentAnimationSetGuid = setNode.CurrentAnimationSetGuid
                    };

                    // Add to runtimeTable
                    runtimeTable.Add(nodeId, modelSetModel);
                }

                // return model set as ModelSetDataModel
                return runtimeTable[nodeId] as ModelSetDataModel;
            }

            return null;
        }

        /// <summary>
        /// Copies a model instance's placement, shadow, physics, turntable and display settings
        /// into a ModelInstanceDataModel. TurntableParentGuid is copied as a Guid and not resolved
        /// here. The model is built once per Guid and then returned from runtimeTable.
        /// </summary>
        internal ModelInstanceDataModel ConvertModelInstanceNode(Guid nodeId)
        {
            // Verify model instance node guid
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                var instanceNode = (ModelInstanceNode) fileSubtree.NodeTable[nodeId];

                if (!runtimeTable.ContainsKey(nodeId))
                {
                    var instanceModel = new ModelInstanceDataModel
                    {
                        Active                    = instanceNode.Active,
                        Enabled                   = instanceNode.Enabled,
                        Guid                      = instanceNode.Guid,
                        GroundShadowIntensity     = instanceNode.GroundShadowIntensity,
                        GroundShadowQuality       = instanceNode.GroundShadowQuality,
                        GroundShadowScale         = instanceNode.GroundShadowScale,
                        InstantaneousRotation     = instanceNode.InstantaneousRotation,
                        InstantaneousVelocity     = instanceNode.InstantaneousVelocity,
                        IsBeingSimulated          = instanceNode.IsBeingSimulated,
                        IsLocked                  = instanceNode.IsLocked,
                        IsTurntable               = instanceNode.IsTurntable,
                        TurntableParentGuid       = instanceNode.TurntableParentGuid,
                        LocalLightingAndReflection= instanceNode.LocalLightingAndReflection,
                        ReflectInOtherModels      = instanceNode.ReflectInOtherModels,
                        MeshOffset                = instanceNode.MeshOffset,
                        ModelDrawState            = instanceNode.ModelDrawState,
                        Name                      = instanceNode.Name,
                        ParentTransformType       = instanceNode.ParentTransformType,
                        Position                  = instanceNode.Position,
                        DefaultPhysSimStateCarPos = instanceNode.DefaultPhysSimStateCarPos,
                        ShowInEnvironmentPassesOnly=instanceNode.ShowInEnvironmentPassesOnly,
                        UserPhysics=instanceNode.UserPhysics,
                        ImportSettings = instanceNode.ImportSettings,
                        Opacity = instanceNode.Opacity,
                    };

                    // Add to runtimeTable
                    runtimeTable.Add(nodeId, instanceModel);
                }

                // return model instance as ModelInstanceDataModel
                return runtimeTable[nodeId] as ModelInstanceDataModel;
            }

            // Null signals an empty Guid or a node that is not in the file.
            return null;
        }

        #endregion
    }
}
