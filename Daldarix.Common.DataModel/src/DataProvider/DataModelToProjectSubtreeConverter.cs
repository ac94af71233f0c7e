/*
 * Builds a ProjectSubtree of project nodes from a tree of data models, starting at one root model.
 * Every model goes through the private Convert, which skips nulls and models whose Guid already
 * has a node, then picks a handler by the model's exact runtime type. Handlers create a node, copy
 * fields, add it under the given parent and recurse into owned children, while references to other
 * models are mostly stored only as Guids. The inventory node passed down every call controls
 * placement: when set, textures, materials and parts go under it and most referenced items are
 * left to their owners, and when null they are converted inline under the node that refers to
 * them.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Project.Animation;
using Daldarix.Common.Project.Base;
using Daldarix.Common.Project.Nodes;
using Daldarix.Common.Project.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.DataModel.DataProvider
{
    /// <summary>
    /// Holds no per-call state: the subtree being filled is passed through every call, and the only
    /// static data is the type-to-handler table, which is filled once by the static constructor and
    /// only read afterwards.
    /// </summary>
    public static class DataModelToProjectSubtreeConverter
    {

        /// <summary>
        /// Public entry point. A null root returns an empty subtree, because the private Convert
        /// ignores null models and nothing gets added.
        /// </summary>
        public static ProjectSubtree Convert(IBaseDataModel rootDataModel)
        {
            ProjectSubtree projectSubtree = new ProjectSubtree();

            // The root is added with a null parent node. The inventory node starts as null, so a
            // root that is not a project model has its referenced textures, materials, animations
            // and cameras converted inline beneath whatever refers to them.
            Convert(rootDataModel, projectSubtree, null, null);
            return projectSubtree;
        }

        /// <summary>
        /// Shared signature of every handler in the table: the model to convert, the subtree being
        /// filled, the node the new node goes under, and the inventory node (null when there is
        /// none).
        /// </summary>
        private delegate void ConversionDelegate(IBaseDataModel dataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode);

        /// <summary>
        /// Maps a concrete data model class to its handler. The private Convert looks up keys with
        /// GetType(), so only exact classes match here, not interfaces or base classes.
        /// </summary>
        private static readonly Dictionary<Type, ConversionDelegate> dataModelTypeToConversionDelegateDictionary;

        /// <summary>
        /// Fills the dispatch table once, before the class is first used. Dictionary.Add throws on
        /// a repeated key, so registering a type twice fails during type initialization and makes
        /// every later use of the class fail.
        /// </summary>
        static DataModelToProjectSubtreeConverter()
        {
            dataModelTypeToConversionDelegateDictionary = new Dictionary<Type, ConversionDelegate>();

            dataModelTypeToConversionDelegateDictionary.Add(typeof(ProjectDataModel),
                ConvertProjectDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(InventoryDataModel),
                ConvertInventoryDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(WorldDataModel),
                ConvertWorldDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(ConfigurationDataModel),
                ConvertConfigurationDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(InventoryTextureDataModel),
                ConvertInventoryTextureDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(InventoryMaterialDataModel),
                ConvertInventoryMaterialDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(InventoryPartDataModel),
                ConvertInventoryPartDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(SceneDataModel),
                ConvertSceneDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(BackgroundDataModel),
                ConvertBackgroundDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(BackgroundPlateDataModel),
                ConvertBackgroundPlateDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(ForegroundPlateDataModel),
                ConvertForegroundPlateDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(CameraDataModel),
                ConvertCameraDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(ModelSetDataModel),
                ConvertModelSetDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(ModelInstanceDataModel),
                ConvertModelInstanceDataModel);
            // Pattern types are registered, but the handlers here never call Convert on them
            // directly, so they are reached only when they appear inside a collection that does
            // get converted, such as a model set.
            dataModelTypeToConversionDelegateDictionary.Add(typeof(PatternInstanceDm),
                ConvertPatternInstanceDm);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(PatternedModelInstanceDm),
                ConvertPatternedModelInstanceDm);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(PropInstanceDataModel),
                ConvertPropInstanceDataModel);
            // PartInstanceDataModel is handled by the method that builds a
            // PartInstanceVariantNode.
            dataModelTypeToConversionDelegateDictionary.Add(typeof(PartInstanceDataModel),
                ConvertPartInstanceVariantDataModel);
            // The handler for physics points reads the model through IPartInstanceDataModel, so
            // this class must implement that interface for the cast inside it to succeed.
            dataModelTypeToConversionDelegateDictionary.Add(typeof(PhysicsPointDataModel),
                ConvertPhysicsPointDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(LightSetDataModel),
                ConvertLightSetDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(LightDataModel),
                ConvertLightDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(DecalDataModel),
                ConvertDecalDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(CutPlaneDataModel),
                ConvertCutPlaneDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(AnimationSetDataModel),
                ConvertAnimationSetDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(BakedAnimationDataModel),
                ConvertBakedAnimationDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(RotationAnimationDataModel),
                ConvertRotationAnimationDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(VideoTextureAnimationDataModel),
                ConvertVideoTextureAnimationDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(KeyframedAnimationDataModel),
                ConvertKeyframedAnimationDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(CameraSequenceAnimationDataModel),
                ConvertCameraSequenceAnimationDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(MaterialSequenceAnimationDataModel),
                ConvertMaterialSequenceAnimationDataModel);
            dataModelTypeToConversionDelegateDictionary.Add(typeof(GroupedAnimationDm),
                ConvertGroupedAnimationDataModel);
            // Both keyframe kinds registered here are reached only through a grouped animation's
            // Keyframes. Keyframes of a keyframed animation skip the table and go through
            // ConvertAnimationKeyframe instead.
            dataModelTypeToConversionDelegateDictionary.Add(typeof(CameraSwitchKeyframeDm),
                ConvertCameraSwitchKeyframeDm);
            // AnimationKeyframeDataModel maps to the short handler that copies only Guid, Name and
            // Time, not the channel data that ConvertAnimationKeyframe copies.
            dataModelTypeToConversionDelegateDictionary.Add(typeof(AnimationKeyframeDataModel),
                ConvertGroupedAnimationKeyframeDm);
        }

        /// <summary>
        /// Central dispatcher that every handler calls for child and referenced models, so the null
        /// check and the Guid check below apply to all recursion.
        /// </summary>
        private static void Convert(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {
            if (null != baseDataModel)
            {
                // Deduplicates by Guid. A model reachable by several paths, such as one texture
                // used by two materials, becomes a single node under whichever parent reaches it
                // first, and later visits return without touching the tree. The order of calls in
                // the handlers therefore decides where shared nodes end up.
                BaseNode node = projectSubtree.GetNode(baseDataModel.Guid);
                if (null == node)
                {
                    Type dataModelType = baseDataModel.GetType();
                    // The indexer throws KeyNotFoundException for a class with no entry, including
                    // a subclass of a registered class. The exception leaves the public Convert,
                    // so the caller receives no subtree.
                    ConversionDelegate conversionDelegate = dataModelTypeToConversionDelegateDictionary[dataModelType];
                    conversionDelegate(baseDataModel, projectSubtree, parentNode, inventoryNode);
                }
            }
        }
        /// <summary>
        /// Converts a project: adds the project node, then the inventory, then the worlds. The
        /// inventory goes first so that its node can be handed to every world.
        /// </summary>
        private static void ConvertProjectDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {
            IProjectDataModel projectDm = (IProjectDataModel)baseDataModel;

            ProjectNode projectNode = new ProjectNode()
            {
                Guid = projectDm.Guid,
                Name = projectDm.Name,
                Active = projectDm.Active,
                LastExportedHypershotFile = projectDm.LastExportedHypershotFile
            };

            // The project node goes in before its children, because the handlers below add their
            // nodes under it.
            projectSubtree.AddChild(parentNode, projectNode);

            // The inventory is converted with a null inventory argument because it creates its own
            // inventory node. If the project has no inventory, inventoryNode keeps the value
            // passed in (null from the public entry point), and worlds then convert referenced
            // items inline.
            if (null != projectDm.Inventory)
            {
                Convert(projectDm.Inventory, projectSubtree, projectNode, null);
                // Reads back the node that was just added so that worlds can receive it. The `as`
                // cast gives null if the node stored under that Guid is not an InventoryNode, and
                // the worlds then fall back to inline conversion.
                inventoryNode = projectSubtree.GetNode(projectDm.Inventory.Guid) as InventoryNode;

            }
            // The inventory is already in the subtree at this point, so textures, materials and
            // parts that scenes and models refer to already have nodes, and the Guid check in
            // Convert skips them.
            foreach (IWorldDataModel worldDm in projectDm.Worlds)
            {
                Convert(worldDm, projectSubtree, projectNode, inventoryNode);
            }
        }
        /// <summary>
        /// Converts the inventory and passes its own new node as both parent and inventory node for
        /// every texture, material and part. As a result all of them sit directly under the
        /// inventory, and their references stay as Guids.
        /// </summary>
        private static void ConvertInventoryDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IInventoryDataModel invDm = (IInventoryDataModel)baseDataModel;

            InventoryNode inventoryNode1 = new InventoryNode()
            {
                Guid = invDm.Guid,
                Name = invDm.Name,
                Enabled = invDm.Enabled,
                Active = invDm.Active,
            };

            // The inventory node must be in the subtree before its items are added, because they
            // are placed under it.
            projectSubtree.AddChild(parentNode, inventoryNode1);

            // Textures come first, then materials, then parts. With the inventory argument set,
            // materials do not convert their maps inline, so this order does not move any texture
            // elsewhere.
            foreach (IInventoryTextureDataModel textureDm in invDm.Textures)
            {
                Convert(textureDm, projectSubtree, inventoryNode1, inventoryNode1);
            }

            // A multi-layer material converts its layer materials with this same inventory node,
            // so a layer that also appears later in this list already has a node and is skipped
            // when the loop reaches it.
            foreach (IInventoryMaterialDataModel materialDm in invDm.Materials)
            {
                Convert(materialDm, projectSubtree, inventoryNode1, inventoryNode1);
            }

            foreach (IInventoryPartDataModel partDm in invDm.Parts)
            {
                Convert(partDm, projectSubtree, inventoryNode1, inventoryNode1);
            }
        }
        /// <summary>
        /// Converts a world: adds the world node, then animation sets, cameras, scenes and model
        /// sets in that order, passing the inventory node on to each.
        /// </summary>
        private static void ConvertWorldDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IWorldDataModel worldDm = (IWorldDataModel)baseDataModel;

            WorldNode worldNode = new WorldNode()
            {
                Guid = worldDm.Guid,
                Name = worldDm.Name,
                Active = worldDm.Active,
            };

            projectSubtree.AddChild(parentNode, worldNode);

            // Animation sets come first, and they pass a null inventory node to their animations.
            // A camera reached here only through a camera sequence animation is therefore
            // converted under that animation node, and the camera loop below then skips it by
            // Guid.
            foreach (IAnimationSetDataModel animSetDm in worldDm.AnimationSets)
            {
                Convert(animSetDm, projectSubtree, worldNode, inventoryNode);
            }

            // Cameras are converted before scenes, so when a background plate refers to a camera
            // listed here, the camera already has a node and the plate does not convert it again.
            foreach (ICameraDataModel cameraDm in worldDm.Cameras)
            {
                Convert(cameraDm, projectSubtree, worldNode, inventoryNode);
            }

            // Scenes hold backgrounds, plates, light sets and props. Model instances are not part
            // of a scene; they come from the model sets below.
            foreach (ISceneDataModel sceneDm in worldDm.Scenes)
            {
                Convert(sceneDm, projectSubtree, worldNode, inventoryNode);
            }

            foreach (IModelSetDataModel modelSetDm in worldDm.ModelSets)
            {
                Convert(modelSetDm, projectSubtree, worldNode, inventoryNode);
            }

        }
        /// <summary>
        /// Converts a configuration into one node. Referenced models, scenes, backgrounds, plates
        /// and cameras are stored only as Guids, with Guid.Empty wherever a reference is null, and
        /// none of them is converted here.
        /// </summary>
        private static void ConvertConfigurationDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            // The handler for ConfigurationDataModel is reached only when that model is the root
            // or sits in a collection that is converted; the shown handlers never pass one to
            // Convert themselves.
            IConfigurationDataModel configDm = (IConfigurationDataModel)baseDataModel;

            ConfigurationNode configNode = new ConfigurationNode()
            {
                Guid = configDm.Guid,
                Name = configDm.Name,
                Active = configDm.Active,
                Locked = configDm.Locked,
                ConfigureModelSet = configDm.ConfigureModelSet,
                ConfigureBackground = configDm.ConfigureBackground,
                ConfigureBackgroundPlate = configDm.ConfigureBackgroundPlate,
                ConfigureForegroundPlate = configDm.ConfigureForegroundPlate,
                ConfigureScene = configDm.ConfigureScene,
                ConfigureCamera = configDm.ConfigureCamera,
                ModelSetGuid = (null != configDm.ModelSetDataModel) ? configDm.ModelSetDataModel.Guid : Guid.Empty,
                SceneGuid = (null != configDm.SceneDataModel) ? configDm.SceneDataModel.Guid : Guid.Empty,
                BackgroundGuid = (null != configDm.BackgroundDataModel) ? configDm.BackgroundDataModel.Guid : Guid.Empty,
                BackgroundPlateGuid = (null != configDm.BackgroundPlateDataModel) ? configDm.BackgroundPlateDataModel.Guid : Guid.Empty,
                ForegroundPlateGuid = (null != configDm.ForegroundPlateDataModel) ? configDm.ForegroundPlateDataModel.Guid : Guid.Empty,
                CameraGuid = (null != configDm.CameraDataModel) ? configDm.CameraDataModel.Guid : Guid.Empty
            };

            // A null PartRecords collection on the model leaves the node's PartRecords unassigned
            // here, while an empty collection gives an empty list.
            if (null != configDm.PartRecords)
            {
                configNode.PartRecords = new List<ConfigurationPartRecord>();
                foreach (ConfigurationDataModelPartRecord partRecDm in configDm.PartRecords)
                {
                    // Records whose part is null are dropped, so the node can hold fewer records
                    // than the model. For example, three records with one null PartDataModel give
                    // two ConfigurationPartRecord entries. A null PartMaterial is still kept, as
                    // Guid.Empty.
                    if (null != partRecDm.PartDataModel)
                    {
                        configNode.PartRecords.Add(new ConfigurationPartRecord()
                        {
                            PartGuid = partRecDm.PartDataModel.Guid,
                            DoConfigureMaterial = partRecDm.DoConfigureMaterial,
                            DoConfigureVisibility = partRecDm.DoConfigureVisibility,
                            PartVisibleOpacity = partRecDm.VisibleOpacity,
                            PartVisible = partRecDm.Visible,
                            PartMaterial = (null != partRecDm.PartMaterial) ? partRecDm.PartMaterial.Guid : Guid.Empty
                        });
                    }
                }
            }

            // Same rule as for part records: a null collection leaves the list unset, and records
            // with a null ModelDataModel are skipped.
            if (null != configDm.ModelRecords)
            {
                configNode.ModelRecords = new List<ConfigurationModelRecord>();
                foreach (ConfigurationDataModelModelRecord modelRecDm in configDm.ModelRecords)
                {
                    if (null != modelRecDm.ModelDataModel)
                    {
                        configNode.ModelRecords.Add(new ConfigurationModelRecord()
                        {
                            ModelGuid = modelRecDm.ModelDataModel.Guid,
                            ModelVisibleOpacity = modelRecDm.VisibleOpacity,
                            ModelVisible = modelRecDm.Visible
                        });
                    }
                }
            }

            // Cut plane records follow the same rule. Only the Guid and the Active flag are
            // carried over.
            if (null != configDm.CutPlaneRecords)
            {
                configNode.CutPlaneRecords = new List<ConfigurationCutPlaneRecord>();
                foreach (ConfigurationDataModelCutPlaneRecord cutPlaneRecDm in configDm.CutPlaneRecords)
                {
                    if (null != cutPlaneRecDm.CutPlaneDataModel)
                    {
                        configNode.CutPlaneRecords.Add(new ConfigurationCutPlaneRecord()
                        {
                            CutPlaneGuid = cutPlaneRecDm.CutPlaneDataModel.Guid,
                            Active = cutPlaneRecDm.Active
                        });
                    }
                }
            }

            // The configuration node is added only after all its record lists are filled, and no
            // children are added under it.
            projectSubtree.AddChild(parentNode, configNode);
        }
        /// <summary>
        /// Converts a texture. Its image handle, settings and operations are bundled into a
        /// TextureConstructionInfo on the node, and the texture has no children.
        /// </summary>
        private static void ConvertInventoryTextureDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {
            IInventoryTextureDataModel iTextureDm = (IInventoryTextureDataModel)baseDataModel;

            InventoryTextureNode invTextureNode = new InventoryTextureNode()
            {
                Guid = iTextureDm.Guid,
                Active = iTextureDm.Active,
                Enabled = iTextureDm.Enabled,
                Name = iTextureDm.Name,
                TextureUsage = iTextureDm.TextureUsage,

                TextureConstructionInfo = new TextureConstructionInfo()
                {
                    ImageHandle = iTextureDm.AssetHandle as ImageHandle,
                    TextureSettings = iTextureDm.TextureSettings,
                    TextureOperations = iTextureDm.TextureOperations
                }

            };

            // The texture goes under the inventory when there is one, otherwise under the node
            // that reached it (for example a material, background or plate). For example, a
            // diffuse map converted from a material with a null inventory lands under that
            // material's node.
            projectSubtree.AddChild(inventoryNode ?? parentNode, invTextureNode);
        }
        /// <summary>
        /// Converts a material: copies its fields, records its map textures as Guids, rewrites a
        /// multi-layer material into Guid form, and, only when there is no inventory node, converts
        /// the maps, animations and textures it refers to under itself.
        /// </summary>
        private static void ConvertInventoryMaterialDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IInventoryMaterialDataModel iMatDm = (IInventoryMaterialDataModel)baseDataModel;

            // The node gets the result of Material.Clone() instead of the model's own material
            // reference. TextureOperationsList is copied into a new List, so adding or removing
            // entries on the node does not change the model's list. The List constructor throws
            // ArgumentNullException if that source list is null.
            InventoryMaterialNode invMatNode = new InventoryMaterialNode()
            {
                Guid = iMatDm.Guid,
                Active = iMatDm.Active,
                Name = iMatDm.Name,
                Material = (null == iMatDm.Material ?
                            null :
                            (UserMaterial)iMatDm.Material.Clone()),
                TextureOperationsList = new List<TextureOperations>(iMatDm.TextureOperationsList),
                AnisotropicTextureOperations = iMatDm.AnisotropicTextureOperations,
                BumpTextureOperations = iMatDm.BumpTextureOperations,
                DiffuseTextureOperations = iMatDm.DiffuseTextureOperations,
                SpecularTextureOperations = iMatDm.SpecularTextureOperations,
                MetallicTextureOperations = iMatDm.MetallicTextureOperations,
                RoughnessTextureOperations = iMatDm.RoughnessTextureOperations,
                TransparencyTextureOperations = iMatDm.TransparencyTextureOperations,
                LinkTiling = iMatDm.LinkTiling,
                LinkAlphaToDiffuse = iMatDm.LinkAlphaToDiffuse,
                BumpAsDisplacement = iMatDm.BumpAsDisplacement,
                DiffuseMapGuid = iMatDm.DiffuseMap?.Guid ?? Guid.Empty,
                SpecularMapGuid = iMatDm.SpecularMap?.Guid ?? Guid.Empty,
                BumpMapGuid = iMatDm.BumpMap?.Guid ?? Guid.Empty,
                TransparencyMapGuid = iMatDm.TransparencyMap?.Guid ?? Guid.Empty,
                AnisotropicMapGuid = iMatDm.AnisotropicMap?.Guid ?? Guid.Empty,
                MetallicMapGuid = iMatDm.MetallicMap?.Guid ?? Guid.Empty,
                RoughnessMapGuid = iMatDm.RoughnessMap?.Guid ?? Guid.Empty,
                CanBeLiveUpdated = iMatDm.CanBeLiveUpdated,

                MdlHandle = iMatDm.AssetHandle as MdlFileHandle
            };

            // The node is added before any layer materials or maps are converted, so their Guid
            // checks already see this material and cannot convert it a second time through a
            // cycle.
            projectSubtree.AddChild(inventoryNode ?? parentNode, invMatNode);

            // A multi-layer runtime material is replaced on the node by a MultiLayerUserMaterial
            // that holds layer Guids, which overwrites the clone assigned above.
            MultiLayerRuntimeMaterial multiMat = iMatDm.Material as MultiLayerRuntimeMaterial;

            if (null != multiMat)
            {
                // Layer materials are converted under the inventory when there is one, otherwise
                // under this material node.
                invMatNode.Material = ConvertMultiLayerMaterial(multiMat, projectSubtree, invMatNode, inventoryNode);
            }

            // Checks the node's final material, after any multi-layer replacement, and passes a
            // GenericMdlMaterial to RuntimeToFileConverter.ConvertSimpleTextureDmToNode.
            GenericMdlMaterial mdlMaterial = invMatNode.Material as GenericMdlMaterial;
            if (null != mdlMaterial)
            {
                RuntimeToFileConverter.ConvertSimpleTextureDmToNode(mdlMaterial);
            }

            // The Guid lists for animations and generic textures are always filled, whether or not
            // the referenced models are converted below.
            foreach (IAnimationDataModel animDm in iMatDm.Animations)
            {
                invMatNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            foreach (IInventoryTextureDataModel textureDm in iMatDm.Textures)
            {
                invMatNode.GenericTexturesGuidList.Add(textureDm.Guid);
            }

            // With an inventory present, the maps, animations and textures are expected to get
            // their nodes from the inventory or the animation sets, so only Guids are kept.
            // Without one, they are converted here so that the subtree still contains them.
            if (null == inventoryNode)
            {

                // Convert ignores null maps. If two slots share one texture, it is converted once
                // under this material, and the second call returns because of the Guid check.
                Convert(iMatDm.DiffuseMap, projectSubtree, invMatNode, null);
                Convert(iMatDm.SpecularMap, projectSubtree, invMatNode, null);
                Convert(iMatDm.MetallicMap, projectSubtree, invMatNode, null);
                Convert(iMatDm.RoughnessMap, projectSubtree, invMatNode, null);
                Convert(iMatDm.BumpMap, projectSubtree, invMatNode, null);
                Convert(iMatDm.TransparencyMap, projectSubtree, invMatNode, null);
                Convert(iMatDm.AnisotropicMap, projectSubtree, invMatNode, null);

                foreach (IAnimationDataModel animDm in iMatDm.Animations)
                {
                    Convert(animDm, projectSubtree, invMatNode, null);
                }

                foreach (IInventoryTextureDataModel textureDm in iMatDm.Textures)
                {
                    Convert(textureDm, projectSubtree, invMatNode, null);
                }

            }
        }
        /// <summary>
        /// Builds the node-side form of a multi-layer material. Blend settings are copied, each
        /// layer material is converted through the dispatcher, and the layers are then stored by
        /// Guid only.
        /// </summary>
        private static MultiLayerUserMaterial ConvertMultiLayerMaterial(MultiLayerRuntimeMaterial runtimeMat, ProjectSubtree subtree, BaseNode parentNode, InventoryNode inventory)
        {
            MultiLayerUserMaterial nodeMat = new MultiLayerUserMaterial();

            // AddRange copies the elements of the blend lists into the new material's lists, so
            // later changes to the runtime lists do not reach the node.
            nodeMat.BlendSequence.AddRange(runtimeMat.BlendSequence);
            nodeMat.DestinationBlend.AddRange(runtimeMat.DestinationBlend);

            // Convert returns for a null layer and for a layer that already has a node, so each
            // layer material becomes at most one node no matter how many times it appears in the
            // sequence.
            foreach (IInventoryMaterialDataModel matDm in runtimeMat.MaterialSequence)
            {
                Convert(matDm, subtree, parentNode, inventory);
            }

            // Only Guids are stored. For example, layers A, B, C give MaterialSequence [A.Guid,
            // B.Guid, C.Guid]; an empty (null) layer is stored as Guid.Empty.
            nodeMat.MaterialSequence.AddRange(runtimeMat.MaterialSequence.Select((x, i) => x?.Guid ?? Guid.Empty));

            return nodeMat;
        }
        /// <summary>
        /// Converts an inventory part into a leaf node. Its mesh handle is taken with `as
        /// MeshHandle`, which gives null when the model's asset handle is of another type.
        /// </summary>
        private static void ConvertInventoryPartDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IInventoryPartDataModel iPartDm = (IInventoryPartDataModel)baseDataModel;

            InventoryPartNode invPartNode = new InventoryPartNode()
            {
                Guid = iPartDm.Guid,
                Active = iPartDm.Active,
                Enabled = iPartDm.Enabled,
                Name = iPartDm.Name,
                MeshConstructionInfo = iPartDm.MeshConstructionInfo,
                MeshHandle = iPartDm.AssetHandle as MeshHandle,
                MeshOperations = iPartDm.MeshOperations,
                MeshSettings = iPartDm.MeshSettings,
                ModelDrawState = iPartDm.ModelDrawState

            };

            // The part goes under the inventory if one exists, otherwise under the caller's node,
            // such as a part variant that refers to it.
            projectSubtree.AddChild(inventoryNode ?? parentNode, invPartNode);

        }
        /// <summary>
        /// Converts a scene: adds the scene node, then converts backgrounds, background plates,
        /// foreground plates, light sets and props under it, passing the inventory node on.
        /// </summary>
        private static void ConvertSceneDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            ISceneDataModel sceneDm = (ISceneDataModel)baseDataModel;

            SceneNode sceneNode = new SceneNode()
            {
                Guid = sceneDm.Guid,
                Active = sceneDm.Active,
                Name = sceneDm.Name
            };

            projectSubtree.AddChild(parentNode, sceneNode);

            // Within a scene, the order decides placement of shared items: a texture used by both
            // a background and a plate ends up under the background, because backgrounds are
            // converted first.
            foreach (IBackgroundDataModel bkgdDm in sceneDm.Backgrounds)
            {
                Convert(bkgdDm, projectSubtree, sceneNode, inventoryNode);
            }

            foreach (IBackgroundPlateDataModel bkgdPlateDm in sceneDm.BackgroundPlates)
            {
                Convert(bkgdPlateDm, projectSubtree, sceneNode, inventoryNode);
            }

            foreach (IForegroundPlateDataModel foreGdDm in sceneDm.ForegroundPlates)
            {
                Convert(foreGdDm, projectSubtree, sceneNode, inventoryNode);
            }
            foreach (ILightSetDataModel lightSetDm in sceneDm.LightSets)
            {
                Convert(lightSetDm, projectSubtree, sceneNode, inventoryNode);
            }
            foreach (IPropInstanceDataModel propDm in sceneDm.Props)
            {
                Convert(propDm, projectSubtree, sceneNode, inventoryNode);
            }
        }
        /// <summary>
        /// Converts a camera. Every setting is copied onto the node, animations are recorded as
        /// Guids, and, only when there is no inventory node, the animations are also converted
        /// under the camera.
        /// </summary>
        private static void ConvertCameraDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            ICameraDataModel cameraDm = (ICameraDataModel)baseDataModel;

            CameraNode cameraNode = new CameraNode()
            {
                Active = cameraDm.Active,
                Name = cameraDm.Name,
                ActiveInHyperShot = cameraDm.ActiveInHyperShot,
                AllowUnderGround = cameraDm.AllowUnderGround,
                ApertureRadius = cameraDm.ApertureRadius,
                AspectRatio = cameraDm.AspectRatio,
                CameraType = cameraDm.CameraType,
                DepthOfFieldDistance = cameraDm.DepthOfFieldDistance,
                EnableDepthOfField = cameraDm.EnableDepthOfField,
                EnableBokeh = cameraDm.EnableBokeh,
                BladeCount = cameraDm.BladeCount,
                BladeAngle = cameraDm.BladeAngle,
                EnableMotionBlur = cameraDm.EnableMotionBlur,


                Guid = cameraDm.Guid,
                InstantaneousRotation = cameraDm.InstantaneousRotation,
                InstantaneousVelocity = cameraDm.InstantaneousVelocity,
                IsBeingSimulated = cameraDm.IsBeingSimulated,
                IsLocked = cameraDm.IsLocked,
                MeshOffset = cameraDm.MeshOffset,
                MotionBlurShutterTime = cameraDm.MotionBlurShutterTime,
                OrthoHeight = cameraDm.OrthoHeight,
                ParentTransformType = cameraDm.ParentTransformType,
                PerspectiveVFieldOfView = cameraDm.PerspectiveVFieldOfView,
                Position = cameraDm.Position,
                PostprocessingData = cameraDm.PostProcessingData,
                ProjectionOffset = cameraDm.ProjectionOffset,
                ProjectionSkew = cameraDm.ProjectionSkew,
                RegionDimensions = cameraDm.RegionDimensions,
                RegionOrigin = cameraDm.RegionOrigin,
                ShiftCenter = cameraDm.ShiftCenter,
                ShiftCrop = cameraDm.ShiftCrop,
                ShiftSkew = cameraDm.ShiftSkew,
                Target = cameraDm.Target,
                EnableRegionRendering = cameraDm.EnableRegionRendering,
                RegionRectangleRelative = cameraDm.RegionRectangleRelative,
                GammaCorrection = cameraDm.GammaCorrection,
                OutputBrightness = cameraDm.OutputBrightness,

                AlternateNoiseSampling = cameraDm.AlternateNoiseSampling,
                PostProcessingType = cameraDm.PostProcessingType,
                EnableFocus = cameraDm.EnableFocus,
                FocusPoint = cameraDm.FocusPoint,
                AdditionalOffset = cameraDm.AdditionalOffset,
                BackplateLensEffectsEnabled = cameraDm.BackplateLensEffectsEnabled,
                BackplateTonemappingEnabled = cameraDm.BackplateTonemappingEnabled,
                StereoMode = cameraDm.StereoMode,
                InterocularDistance = cameraDm.InterocularDistance,
                SphericalCameraOrientation = cameraDm.SphericalCameraOrientation,
                PreviewProjectedImage = cameraDm.PreviewProjectedImage,
                Display3DCameraInformation = cameraDm.Display3DCameraInformation,
                EnableToonFilter = cameraDm.ToonEnabled,
                ToonEdgeColor = cameraDm.ToonEdgeColor,
                ToonShadingStyle = cameraDm.ToonShadingStyle,
                ToonDetailLevel = cameraDm.ToonDetailLevel,
                ToonShadingColorOverrideChecked = cameraDm.ToonShadingColorOverrideChecked,
                ToonPreset = cameraDm.ToonPreset,
                ToonShadingOverrideColor = cameraDm.ToonShadingOverrideColor

            };



            // The Guid list is filled before the node is added. The animation nodes themselves
            // come from the animation sets, or from the inline pass below.
            foreach (IAnimationDataModel animDm in cameraDm.Animations)
            {
                cameraNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            projectSubtree.AddChild(parentNode, cameraNode);

            // Inside a project the inventory argument is normally set, so camera animations are
            // left to the world's animation sets, which have already been converted by the time
            // cameras are.
            if (null == inventoryNode)
            {
                foreach (IAnimationDataModel animDm in cameraDm.Animations)
                {
                    Convert(animDm, projectSubtree, cameraNode, null);
                }
            }
        }
        /// <summary>
        /// Converts a background. The texture is stored as a Guid (Guid.Empty when absent), and HDR
        /// light studio textures and animations are kept only as Guid lists.
        /// </summary>
        private static void ConvertBackgroundDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IBackgroundDataModel bkgdDm = (IBackgroundDataModel)baseDataModel;

            BackgroundNode bkgdNode = new BackgroundNode()
            {
                Guid = bkgdDm.Guid,
                Active = bkgdDm.Active,
                ArcBegin = bkgdDm.ArcBegin,
                ArcEnd = bkgdDm.ArcEnd,
                BackgroundType = bkgdDm.BackgroundType,
                Brightness = bkgdDm.Brightness,
                Color = bkgdDm.Color,
                EnablePhysicalSky = bkgdDm.EnablePhysicalSky,
                EnableReflection = bkgdDm.EnableReflection,
                EnableSecretSauce = bkgdDm.EnableSecretSauce,
                FlipImageX = bkgdDm.FlipImageX,
                GammaCorrection = bkgdDm.GammaCorrection,
                GroundReflectionRoughness = bkgdDm.GroundReflectionRoughness,
                ImageCenterHeight = bkgdDm.ImageCenterHeight,
                Name = bkgdDm.Name,
                PhysicalSkyData = bkgdDm.PhysicalSkyData,
                Radius = bkgdDm.Radius,
                Reflectivity = bkgdDm.Reflectivity,
                Rotation = bkgdDm.Rotation,
                ShadowIntensity = bkgdDm.ShadowIntensity,
                EnableGroundShadow = bkgdDm.EnableGroundShadow,
                FadedGroundShadow = bkgdDm.FadedGroundShadow,
                ShowInEnvironmentOnly = bkgdDm.ShowInEnvironmentOnly,
                TextureNodeGuid = ((bkgdDm.Texture == null) ? Guid.Empty : bkgdDm.Texture.Guid),
                HdrlsProjectData = bkgdDm.HdrlsProjectData,
                BackgroundColor = bkgdDm.BackgroundColor,
                EnableGrid = bkgdDm.EnableGrid,
                GridCellSize = bkgdDm.GridCellSize,
                GridColor = bkgdDm.GridColor,
                CullBelowGround = bkgdDm.CullBelowGround,
                CanBeLiveUpdated = bkgdDm.CanBeLiveUpdated
            };

            // Linked HDR light studio textures are only referenced here and are never converted by
            // this handler, even when there is no inventory node.
            foreach (IInventoryTextureDataModel hdrlsTexture in bkgdDm.HdrlsLinkedTextures)
            {
                bkgdNode.HdrlsReferencedTextures.Add(hdrlsTexture.Guid);
            }

            foreach (IAnimationDataModel animDm in bkgdDm.Animations)
            {
                bkgdNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            // The background node is added before its texture is converted, so the texture can be
            // placed under it.
            projectSubtree.AddChild(parentNode, bkgdNode);

            // With no inventory, the texture is converted under the background. With an inventory
            // it is left to the inventory, which already contains it in a project.
            if ((null == inventoryNode) &&
                (null != bkgdDm.Texture))
            {
                Convert(bkgdDm.Texture, projectSubtree, bkgdNode, null);
            }
        }
        /// <summary>
        /// Converts a background plate, storing the texture and camera as Guids, then converts a
        /// texture or camera that has no node yet under the plate.
        /// </summary>
        private static void ConvertBackgroundPlateDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IBackgroundPlateDataModel bkgdPlateDm = (IBackgroundPlateDataModel)baseDataModel;

            BackgroundPlateNode bkgdPlateNode = new BackgroundPlateNode()
            {
                Guid = bkgdPlateDm.Guid,
                Active = bkgdPlateDm.Active,
                Name = bkgdPlateDm.Name,
                BackplateScale = bkgdPlateDm.BackplateScale,
                FillBackground = bkgdPlateDm.FillBackground,
                TextureOperations = bkgdPlateDm.TextureOperations,
                CanBeLiveUpdated = bkgdPlateDm.CanBeLiveUpdated,
                CameraGuid = (bkgdPlateDm.Camera == null) ? Guid.Empty : bkgdPlateDm.Camera.Guid,
                TextureGuid = (bkgdPlateDm.Texture == null) ? Guid.Empty : bkgdPlateDm.Texture.Guid
            };

            projectSubtree.AddChild(parentNode, bkgdPlateNode);

            // The texture is converted only when there is no inventory, the plate has a texture,
            // and that texture has no node yet. The GetNode check repeats the one Convert already
            // makes.
            if ((null == inventoryNode) &&
                (null != bkgdPlateDm.Texture) &&
                (null == projectSubtree.GetNode(bkgdPlateDm.Texture.Guid)))
            {
                Convert(bkgdPlateDm.Texture, projectSubtree, bkgdPlateNode, null);
            }

            // Unlike the texture, the camera is converted whatever the inventory argument is. In a
            // project, cameras listed in the world already have nodes, so only a camera missing
            // from the world's Cameras ends up under the plate.
            if ((null != bkgdPlateDm.Camera) &&
                (null == projectSubtree.GetNode(bkgdPlateDm.Camera.Guid)))
            {
                Convert(bkgdPlateDm.Camera, projectSubtree, bkgdPlateNode, null);
            }

        }
        /// <summary>
        /// Converts a foreground plate. It follows the plate rule for its texture, converting it
        /// under the plate only when there is no inventory and the texture has no node yet. There
        /// is no camera to handle.
        /// </summary>
        private static void ConvertForegroundPlateDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {
            IForegroundPlateDataModel foregroundPlateDm = (IForegroundPlateDataModel)baseDataModel;

            ForegroundPlateNode foregroundPlateNode = new ForegroundPlateNode()
            {
                Guid = foregroundPlateDm.Guid,
                Active = foregroundPlateDm.Active,
                Name = foregroundPlateDm.Name,
                FrontplateScale = foregroundPlateDm.FrontplateScale,
                TextureOperations = foregroundPlateDm.TextureOperations,
                TextureGuid = ((foregroundPlateDm.Texture == null) ? Guid.Empty : foregroundPlateDm.Texture.Guid),
            };

            projectSubtree.AddChild(parentNode, foregroundPlateNode);

            if ((null == inventoryNode) &&
                (null != foregroundPlateDm.Texture) &&
                (null == projectSubtree.GetNode(foregroundPlateDm.Texture.Guid)))
            {
                Convert(foregroundPlateDm.Texture, projectSubtree, foregroundPlateNode, null);
            }
        }
        /// <summary>
        /// Converts a light set, adding its node and then each light under it, and passing the
        /// inventory node on.
        /// </summary>
        private static void ConvertLightSetDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            ILightSetDataModel lightSetDm = (ILightSetDataModel)baseDataModel;

            LightSetNode lightSetNode = new LightSetNode()
            {
                Name = lightSetDm.Name,
                Active = lightSetDm.Active,
                Guid = lightSetDm.Guid
            };

            projectSubtree.AddChild(parentNode, lightSetNode);

            foreach (ILightDataModel lightDm in lightSetDm.Lights)
            {
                Convert(lightDm, projectSubtree, lightSetNode, inventoryNode);
            }
        }
        /// <summary>
        /// Converts a light. The IES profile is taken with `as IesProfileAssetHandle`, so another
        /// handle type becomes null. Animations follow the same Guid-list and inline rule as for
        /// cameras.
        /// </summary>
        private static void ConvertLightDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            ILightDataModel lightDm = (ILightDataModel)baseDataModel;

            LightNode lightNode = new LightNode()
            {
                Guid = lightDm.Guid,
                Active = lightDm.Active,
                ActiveInHypershot = lightDm.ActiveInHypershot,
                AreaLightSize = lightDm.AreaLightSize,
                AreaLightWidth = lightDm.AreaLightWidth,
                AreaLightLength = lightDm.AreaLightLength,
                AreaLightLengthCylinder = lightDm.AreaLightLengthCylinder,
                AreaLightRadiusCylinder = lightDm.AreaLightRadiusCylinder,
                Color = lightDm.Color,
                ColorTemperature = lightDm.ColorTemperature,
                DirectionalIntensity = lightDm.DirectionalIntensity,
                InstantaneousRotation = lightDm.InstantaneousRotation,
                InstantaneousVelocity = lightDm.InstantaneousVelocity,
                IsBeingSimulated = lightDm.IsBeingSimulated,
                IsLocked = lightDm.IsLocked,
                LightAttenuation = lightDm.LightAttenuation,
                LightType = lightDm.LightType,
                AreaLightShape = lightDm.AreaLightShape,
                MeshOffset = lightDm.MeshOffset,
                Name = lightDm.Name,
                ParentTransformType = lightDm.ParentTransformType,
                Position = lightDm.Position,
                PositionalIntensity = lightDm.PositionalIntensity,
                ShadowEnabled = lightDm.ShadowEnabled,
                SpotLightMaxAngle = lightDm.SpotLightMaxAngle,
                SpotLightMinAngle = lightDm.SpotLightMinAngle,
                Target = lightDm.Target,
                Visible = lightDm.Visible,
                IESProfile = lightDm.AssetHandle as IesProfileAssetHandle

            };

            // Animation Guids are recorded before the node is added, whether or not the animations
            // are converted below.
            foreach (IAnimationDataModel animDm in lightDm.Animations)
            {
                lightNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            projectSubtree.AddChild(parentNode, lightNode);

            // The animations are converted under the light only when there is no inventory node.
            // Animations that already have a node are skipped by Convert.
            if (null == inventoryNode)
            {
                foreach (IAnimationDataModel animDm in lightDm.Animations)
                {
                    Convert(animDm, projectSubtree, lightNode, null);
                }
            }
        }
        /// <summary>
        /// Converts a model set, adding its node and then each model instance under it, and passing
        /// the inventory node on.
        /// </summary>
        private static void ConvertModelSetDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IModelSetDataModel modelSetDm = (IModelSetDataModel)baseDataModel;

            ModelSetNode modelSetNode = new ModelSetNode()
            {
                Active = modelSetDm.Active,
                Name = modelSetDm.Name,
                Guid = modelSetDm.Guid,
            };

            projectSubtree.AddChild(parentNode, modelSetNode);

            foreach (IModelInstanceDataModel modelInstanceDM in modelSetDm.Models)
            {
                Convert(modelInstanceDM, projectSubtree, modelSetNode, inventoryNode);
            }
        }
        /// <summary>
        /// Converts a model instance: copies its transform, shadow and physics fields, then
        /// converts its parts and path points under it. Animations are converted inline only when
        /// there is no inventory node.
        /// </summary>
        private static void ConvertModelInstanceDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IModelInstanceDataModel modelInstanceDm = (IModelInstanceDataModel)baseDataModel;

            ModelInstanceNode modelNode = new ModelInstanceNode()
            {
                Guid = modelInstanceDm.Guid,
                Active = modelInstanceDm.Active,
                Enabled = modelInstanceDm.Enabled,
                GroundShadowIntensity = modelInstanceDm.GroundShadowIntensity,
                GroundShadowQuality = modelInstanceDm.GroundShadowQuality,
                GroundShadowScale = modelInstanceDm.GroundShadowScale,
                InstantaneousRotation = modelInstanceDm.InstantaneousRotation,
                InstantaneousVelocity = modelInstanceDm.InstantaneousVelocity,
                IsBeingSimulated = modelInstanceDm.IsBeingSimulated,
                IsLocked = modelInstanceDm.IsLocked,
                IsTurntable = modelInstanceDm.IsTurntable,
                TurntableParentGuid = modelInstanceDm.TurntableParentGuid,
                LocalLightingAndReflection = modelInstanceDm.LocalLightingAndReflection,
                ReflectInOtherModels = modelInstanceDm.ReflectInOtherModels,
                MeshOffset = modelInstanceDm.MeshOffset,
                ModelDrawState = modelInstanceDm.ModelDrawState,
                Name = modelInstanceDm.Name,
                ParentTransformType = modelInstanceDm.ParentTransformType,
                Position = modelInstanceDm.Position,
                ShowInEnvironmentPassesOnly = modelInstanceDm.ShowInEnvironmentPassesOnly,
                UserPhysics = modelInstanceDm.UserPhysics,
                Opacity = modelInstanceDm.Opacity
            };

            // Animation Guids are stored on the node whether or not the animation nodes are
            // created here.
            foreach (IAnimationDataModel animDm in modelInstanceDm.Animations)
            {
                modelNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            projectSubtree.AddChild(parentNode, modelNode);

            // Each part variant may in turn pull in its inventory part and material, but only when
            // the inventory argument is null.
            foreach (IPartInstanceDataModel partDm in modelInstanceDm.Parts)
            {
                Convert(partDm, projectSubtree, modelNode, inventoryNode);
            }

            // Path points are converted by the physics point handler, which adds leaf nodes under
            // this model.
            foreach (IPhysicsPointDataModel pathPointDm in modelInstanceDm.PathPoints)
            {
                Convert(pathPointDm, projectSubtree, modelNode, inventoryNode);
            }

            // Without an inventory, the model's animations become children of the model node.
            if (null == inventoryNode)
            {
                foreach (IAnimationDataModel animDm in modelInstanceDm.Animations)
                {
                    Convert(animDm, projectSubtree, modelNode, null);
                }
            }
        }
        /// <summary>
        /// Converts a pattern instance into a single node. Its models and animations are recorded
        /// only as Guid lists, and neither is converted here.
        /// </summary>
        private static void ConvertPatternInstanceDm(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IPatternInstanceDm patternInstanceDm = (IPatternInstanceDm)baseDataModel;

            // The pattern data is cloned without a null check, so a pattern instance whose
            // PatternData is null throws NullReferenceException here.
            PatternInstanceNode patternNode = new PatternInstanceNode()
            {
                Guid = patternInstanceDm.Guid,
                Active = patternInstanceDm.Active,
                Enabled = patternInstanceDm.Enabled,
                InstantaneousRotation = patternInstanceDm.InstantaneousRotation,
                InstantaneousVelocity = patternInstanceDm.InstantaneousVelocity,
                IsBeingSimulated = patternInstanceDm.IsBeingSimulated,
                IsLocked = patternInstanceDm.IsLocked,
                MeshOffset = patternInstanceDm.MeshOffset,
                Name = patternInstanceDm.Name,
                ParentTransformType = patternInstanceDm.ParentTransformType,
                Position = patternInstanceDm.Position,
                ShowInEnvironmentPassesOnly = patternInstanceDm.ShowInEnvironmentPassesOnly,
                Opacity = patternInstanceDm.Opacity,

                ModelCount = patternInstanceDm.ModelCount,
                PatternData = (APatternData)patternInstanceDm.PatternData.Clone()
            };

            // ModelNodeGuidList keeps the order of the model's Models collection, one Guid per
            // patterned model.
            foreach (IPatternedModelInstanceDm modelDm in patternInstanceDm.Models)
            {
                patternNode.ModelNodeGuidList.Add(modelDm.Guid);
            }

            foreach (IAnimationDataModel animDm in patternInstanceDm.Animations)
            {
                patternNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            // No child nodes are added, so the patterned models need to be reached through some
            // other converted collection to get nodes of their own.
            projectSubtree.AddChild(parentNode, patternNode);
        }
        /// <summary>
        /// Converts a model that belongs to a pattern. It matches the model instance handler, plus
        /// the untransformed position and the source model Guid.
        /// </summary>
        private static void ConvertPatternedModelInstanceDm(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IPatternedModelInstanceDm patternedInstanceDm = (IPatternedModelInstanceDm)baseDataModel;

            // Opacity on the node comes from the model's TrueOpacity, not from an Opacity
            // property.
            PatternedModelInstanceNode patternedModelNode = new PatternedModelInstanceNode()
            {
                Guid = patternedInstanceDm.Guid,
                Active = patternedInstanceDm.Active,
                Enabled = patternedInstanceDm.Enabled,
                GroundShadowIntensity = patternedInstanceDm.GroundShadowIntensity,
                GroundShadowQuality = patternedInstanceDm.GroundShadowQuality,
                GroundShadowScale = patternedInstanceDm.GroundShadowScale,
                InstantaneousRotation = patternedInstanceDm.InstantaneousRotation,
                InstantaneousVelocity = patternedInstanceDm.InstantaneousVelocity,
                IsBeingSimulated = patternedInstanceDm.IsBeingSimulated,
                IsLocked = patternedInstanceDm.IsLocked,
                IsTurntable = patternedInstanceDm.IsTurntable,
                TurntableParentGuid = patternedInstanceDm.TurntableParentGuid,
                LocalLightingAndReflection = patternedInstanceDm.LocalLightingAndReflection,
                ReflectInOtherModels = patternedInstanceDm.ReflectInOtherModels,
                MeshOffset = patternedInstanceDm.MeshOffset,
                ModelDrawState = patternedInstanceDm.ModelDrawState,
                Name = patternedInstanceDm.Name,
                ParentTransformType = patternedInstanceDm.ParentTransformType,
                Position = patternedInstanceDm.Position,
                ShowInEnvironmentPassesOnly = patternedInstanceDm.ShowInEnvironmentPassesOnly,
                UserPhysics = patternedInstanceDm.UserPhysics,
                Opacity = patternedInstanceDm.TrueOpacity,

                UntransformedPosition = patternedInstanceDm.UnTransformedPosition,
                SourceModelGuid = patternedInstanceDm.SourceModelGuid
            };

            foreach (IAnimationDataModel animDm in patternedInstanceDm.Animations)
            {
                patternedModelNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            projectSubtree.AddChild(parentNode, patternedModelNode);

            // Parts and path points are converted under the patterned model. Animations are
            // converted only when there is no inventory node.
            foreach (IPartInstanceDataModel partDm in patternedInstanceDm.Parts)
            {
                Convert(partDm, projectSubtree, patternedModelNode, inventoryNode);
            }

            foreach (IPhysicsPointDataModel pathPointDm in patternedInstanceDm.PathPoints)
            {
                Convert(pathPointDm, projectSubtree, patternedModelNode, inventoryNode);
            }

            if (null == inventoryNode)
            {
                foreach (IAnimationDataModel animDm in patternedInstanceDm.Animations)
                {
                    Convert(animDm, projectSubtree, patternedModelNode, null);
                }
            }
        }
        /// <summary>
        /// Converts a prop instance using the same fields as a model instance. Parts are converted
        /// under it, but unlike models it has no path points.
        /// </summary>
        private static void ConvertPropInstanceDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IPropInstanceDataModel modelDm = (IPropInstanceDataModel)baseDataModel;

            PropInstanceNode modelNode = new PropInstanceNode()
            {
                Guid = modelDm.Guid,
                Active = modelDm.Active,
                Enabled = modelDm.Enabled,
                GroundShadowIntensity = modelDm.GroundShadowIntensity,
                GroundShadowQuality = modelDm.GroundShadowQuality,
                GroundShadowScale = modelDm.GroundShadowScale,
                InstantaneousRotation = modelDm.InstantaneousRotation,
                InstantaneousVelocity = modelDm.InstantaneousVelocity,
                IsBeingSimulated = modelDm.IsBeingSimulated,
                IsLocked = modelDm.IsLocked,
                IsTurntable = modelDm.IsTurntable,
                TurntableParentGuid = modelDm.TurntableParentGuid,
                LocalLightingAndReflection = modelDm.LocalLightingAndReflection,
                ReflectInOtherModels = modelDm.ReflectInOtherModels,
                MeshOffset = modelDm.MeshOffset,
                ModelDrawState = modelDm.ModelDrawState,
                Name = modelDm.Name,
                ParentTransformType = modelDm.ParentTransformType,
                Position = modelDm.Position,
                ShowInEnvironmentPassesOnly = modelDm.ShowInEnvironmentPassesOnly,
                UserPhysics = modelDm.UserPhysics,
                Opacity = modelDm.Opacity
            };

            foreach (IAnimationDataModel animDm in modelDm.Animations)
            {
                modelNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            projectSubtree.AddChild(parentNode, modelNode);

            // The parts receive the inventory node passed in, so their inventory parts and
            // materials are converted inline only when that node is null.
            foreach (IPartInstanceDataModel partDm in modelDm.Parts)
            {
                Convert(partDm, projectSubtree, modelNode, inventoryNode);
            }

            // Without an inventory, the prop's animations become children of the prop node.
            if (null == inventoryNode)
            {
                foreach (IAnimationDataModel animDm in modelDm.Animations)
                {
                    Convert(animDm, projectSubtree, modelNode, null);
                }
            }
        }
        /// <summary>
        /// Converts a part instance into a PartInstanceVariantNode. The parent, material and baked
        /// maps are stored as Guids (Guid.Empty when null). Without an inventory node, the
        /// inventory part, material and animations are converted under the variant.
        /// </summary>
        private static void ConvertPartInstanceVariantDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IPartInstanceDataModel partDm = (IPartInstanceDataModel)baseDataModel;

            // ParentTransformGuid records the parent part by Guid only, and the parent is not
            // converted here. The four baked SH maps and the AO map likewise become plain Guids.
            PartInstanceVariantNode partVariantNode = new PartInstanceVariantNode()
            {
                Active = partDm.Active,
                Enabled = partDm.Enabled,
                Guid = partDm.Guid,
                Name = partDm.Name,
                CastsGroundShadows = partDm.CastsGroundShadows,
                ShowInEnvironmentPassesOnly = partDm.ShowInEnvironmentPassesOnly,
                Visible = partDm.Visible,

                InstantaneousRotation = partDm.InstantaneousRotation,
                InstantaneousVelocity = partDm.InstantaneousVelocity,
                IsLocked = partDm.IsLocked,
                JointType = partDm.JointType,
                MeshOffset = partDm.MeshOffset,
                ParentTransformType = partDm.ParentTransformType,
                ParentTransformGuid = (null == partDm.Parent) ? Guid.Empty : partDm.Parent.Guid,
                Position = partDm.Position,
                DefaultPhysSimStateCarPartPos = partDm.DefaultPhysSimStateCarPartPos,
                MaterialGuid = (null == partDm.Material) ? Guid.Empty : partDm.Material.Guid,
                BakedMapAO = (null == partDm.BakedMapAO) ? Guid.Empty : partDm.BakedMapAO.Guid,
                BakedMapSH1 = (null == partDm.BakedMapSH1) ? Guid.Empty : partDm.BakedMapSH1.Guid,
                BakedMapSH2 = (null == partDm.BakedMapSH2) ? Guid.Empty : partDm.BakedMapSH2.Guid,
                BakedMapSH3 = (null == partDm.BakedMapSH3) ? Guid.Empty : partDm.BakedMapSH3.Guid,
                BakedMapSH4 = (null == partDm.BakedMapSH4) ? Guid.Empty : partDm.BakedMapSH4.Guid,
                CornerRounding = partDm.CornerRounding,
                UserPhysics = partDm.UserPhysics,
                UserAppliedMaterial = partDm.UserAppliedMaterial,
                Opacity = partDm.Opacity
            };

            foreach (IAnimationDataModel animDm in partDm.Animations)
            {
                partVariantNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            // The variant is added first, so the inventory part and material converted next can be
            // placed under it.
            projectSubtree.AddChild(parentNode, partVariantNode);

            // Inside a project, the inventory already holds the part's inventory part and
            // material, so this block runs only for roots outside a project.
            if (null == inventoryNode)
            {
                // The inventory part is converted before the material. A part's inventory part or
                // material that was already reached through another variant is skipped, so it
                // stays under the first variant that reached it.
                if ((null != partDm.InventoryPart) &&
                    (null == projectSubtree.GetNode(partDm.InventoryPart.Guid)))
                {
                    Convert(partDm.InventoryPart, projectSubtree, partVariantNode, null);
                }

                // The material conversion also runs with a null inventory, so it pulls the
                // material's own maps in under the material node.
                if ((null != partDm.Material) &&
                    (null == projectSubtree.GetNode(partDm.Material.Guid)))

                {
                    Convert(partDm.Material, projectSubtree, partVariantNode, null);
                }

                // The animations are converted last, under the variant.
                foreach (IAnimationDataModel animDm in partDm.Animations)
                {
                    Convert(animDm, projectSubtree, partVariantNode, null);
                }
            }
        }
        /// <summary>
        /// Converts a physics point into a leaf node that keeps only identity, lock state and
        /// transform fields. The parent is stored as a Guid.
        /// </summary>
        private static void ConvertPhysicsPointDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {
            // The model is read through IPartInstanceDataModel, so a registered
            // PhysicsPointDataModel that does not implement it throws InvalidCastException here.
            IPartInstanceDataModel partDm = (IPartInstanceDataModel)baseDataModel;

            PhysicsPointNode pathPointNode = new PhysicsPointNode()
            {
                Active = partDm.Active,
                Enabled = partDm.Enabled,
                Guid = partDm.Guid,
                Name = partDm.Name,
                InstantaneousRotation = partDm.InstantaneousRotation,
                InstantaneousVelocity = partDm.InstantaneousVelocity,
                IsLocked = partDm.IsLocked,
                MeshOffset = partDm.MeshOffset,
                ParentTransformType = partDm.ParentTransformType,
                ParentTransformGuid = (null == partDm.Parent) ? Guid.Empty : partDm.Parent.Guid,
                Position = partDm.Position,

            };

            projectSubtree.AddChild(parentNode, pathPointNode);
        }
        /// <summary>
        /// Converts a decal into one node. The texture, transparency texture, material and part are
        /// stored as Guids and none of them is converted here. Video data is attached only when the
        /// decal is also a video texture model.
        /// </summary>
        private static void ConvertDecalDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {
            IDecalDataModel decalDm = (IDecalDataModel)baseDataModel;

            // DecalFacingType is always set to Front, whatever the model holds, and IsEnabled is
            // filled from the same Enabled value as Enabled.
            DecalNode decalNode = new DecalNode()
            {
                Active = decalDm.Active,
                Guid = decalDm.Guid,
                Name = decalDm.Name,
                Enabled = decalDm.Enabled,
                BumpMapDecal = decalDm.BumpMapDecal,
                DetachedDecal = decalDm.DetachedDecal,
                EnableMultiplePartProjection = decalDm.EnableMultiplePartProjection,
                EnableAutomaticReprojection = decalDm.EnableAutomaticReprojection,
                LocalSpaceProjection = decalDm.LocalSpaceProjection,
                MaximumProjectionDepth = decalDm.MaximumProjectionDepth,
                ProjectThroughSurfaces = decalDm.ProjectThroughSurfaces,
                ShowDecalTexture = decalDm.ShowDecalTexture,
                EnableDecalAppearance = decalDm.EnableDecalAppearance,
                InvertTransparencyTexture = decalDm.InvertTransparencyTexture,
                SortIndex = decalDm.SortIndex,
                TextureOperations = decalDm.TextureOperations,
                Winding = decalDm.Winding,
                DecalCoordinateMapping = decalDm.DecalCoordinateMapping,
                ProjectionMappingHeight = decalDm.ProjectionMappingHeight,
                Opacity = decalDm.Opacity,
                IsBeingSimulated = decalDm.IsBeingSimulated,
                IsLocked = decalDm.IsLocked,
                IsMovable = decalDm.IsMovable,
                IsRotatable = decalDm.IsRotatable,
                IsScalable = decalDm.IsScalable,
                IsEnabled = decalDm.Enabled,
                TextureGuid = (decalDm.Texture == null) ? Guid.Empty : decalDm.Texture.Guid,
                TransparencyTextureGuid = (decalDm.TransparencyTexture == null) ? Guid.Empty : decalDm.TransparencyTexture.Guid,
                MaterialGuid = (decalDm.Material == null) ? Guid.Empty : decalDm.Material.Guid,
                PartVariantGuid = (decalDm.Part == null) ? Guid.Empty : decalDm.Part.Guid,
                PlanarMappingInfo = decalDm.PlanarMappingInfo,
                SphericalMappingInfo = decalDm.SphericalMappingInfo,
                CylindricalMappingInfo = decalDm.CylindricalMappingInfo,
                UVMappingInfo = decalDm.UVMappingInfo,
                DecalFacingType = DecalFaceType.Front
            };

            // A decal that also implements IVideoTextureDataModel gets its frame rate, duration,
            // size and frames dictionary copied. The dictionary is assigned as it is, and no copy
            // is made here.
            if (decalDm is IVideoTextureDataModel imageSequenceDecalDm)
            {
                decalNode.VideoTextureDecalData = new VideoTextureDecalData
                {
                    Duration = imageSequenceDecalDm.Duration,
                    FPS = imageSequenceDecalDm.FPS,
                    IsImageSequence = imageSequenceDecalDm.IsImageSequence,
                    FramesTextureInfoDictionary = imageSequenceDecalDm.FramesTextureInfoDictionary,
                    VideoExtension = imageSequenceDecalDm.VideoExtension,
                    Width = imageSequenceDecalDm.Width,
                    Height = imageSequenceDecalDm.Height

                };
            }
            else
            {
                // Any other decal gets null video data explicitly.
                decalNode.VideoTextureDecalData = null;
            }

            // Additional part variants the decal projects onto are recorded as Guids in source
            // order and are not converted.
            foreach (IPartInstanceDataModel partDm in decalDm.OtherPartVariants)
            {
                decalNode.OtherPartVariantNodeGuidList.Add(partDm.Guid);
            }

            foreach (IAnimationDataModel animDm in decalDm.Animations)
            {
                decalNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            // Decals have no children, so the node is added last.
            projectSubtree.AddChild(parentNode, decalNode);

        }
        /// <summary>
        /// Converts a cut plane into a leaf node. IsEnabled repeats Enabled, and animations are
        /// kept only as Guids.
        /// </summary>
        private static void ConvertCutPlaneDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            ICutPlaneDataModel cutPlaneDm = (ICutPlaneDataModel)baseDataModel;

            CutPlaneNode cutPlaneNode = new CutPlaneNode()
            {
                Active = cutPlaneDm.Active,
                Guid = cutPlaneDm.Guid,
                Name = cutPlaneDm.Name,
                Enabled = cutPlaneDm.Enabled,
                IsBeingSimulated = cutPlaneDm.IsBeingSimulated,
                IsLocked = cutPlaneDm.IsLocked,
                IsMovable = cutPlaneDm.IsMovable,
                IsRotatable = cutPlaneDm.IsRotatable,
                IsScalable = cutPlaneDm.IsScalable,
                IsEnabled = cutPlaneDm.Enabled,
                InstantaneousRotation = cutPlaneDm.InstantaneousRotation,
                InstantaneousVelocity = cutPlaneDm.InstantaneousVelocity,
                MeshOffset = cutPlaneDm.MeshOffset,
                ParentTransformType = cutPlaneDm.ParentTransformType,
                Position = cutPlaneDm.Position
            };


            foreach (IAnimationDataModel animDm in cutPlaneDm.Animations)
            {
                cutPlaneNode.AnimationNodeGuidList.Add(animDm.Guid);
            }

            projectSubtree.AddChild(parentNode, cutPlaneNode);
        }
        /// <summary>
        /// Converts an animation set and then each of its animations under it.
        /// </summary>
        private static void ConvertAnimationSetDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {
            IAnimationSetDataModel animSetDm = (IAnimationSetDataModel)baseDataModel;

            AnimationSetNode animSetNode = new AnimationSetNode()
            {
                Active = animSetDm.Active,
                AutomaticallySetDurationToLastKeyframeTime = animSetDm.AutomaticallySetDurationToLastKeyframeTime,
                DefaultFramesPerSecond = animSetDm.DefaultFramesPerSecond,
                Duration = animSetDm.Duration,
                Guid = animSetDm.Guid,
                Name = animSetDm.Name
            };

            projectSubtree.AddChild(parentNode, animSetNode);

            // Animations are always passed a null inventory, even inside a project, so camera and
            // material sequence animations convert the cameras and materials they use right here,
            // under themselves, when those have no node yet.
            foreach (IAnimationDataModel animDm in animSetDm.Animations)
            {
                Convert(animDm, projectSubtree, animSetNode, null);
            }

        }
        /// <summary>
        /// Converts a rotation animation. Its settings go into a new RotationAnimationData, and its
        /// start and duration are turned into a time range.
        /// </summary>
        private static void ConvertRotationAnimationDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IRotationAnimationDataModel rotateAnimDm = (IRotationAnimationDataModel)baseDataModel;

            RotationAnimationNode rotateAnimNode = new RotationAnimationNode()
            {
                Guid = rotateAnimDm.Guid,
                Name = rotateAnimDm.Name,
                Active = rotateAnimDm.Active
            };

            rotateAnimNode.RotationAnimationData = new RotationAnimationData();
            rotateAnimNode.RotationAnimationData.AxisOfRotation = rotateAnimDm.AxisOfRotation;
            rotateAnimNode.RotationAnimationData.CenterOfRotation = rotateAnimDm.CenterOfRotation;
            rotateAnimNode.RotationAnimationData.RotateAroundAimTarget = rotateAnimDm.RotateAroundAimTarget;
            rotateAnimNode.RotationAnimationData.EaseIn = rotateAnimDm.EaseIn;
            rotateAnimNode.RotationAnimationData.EaseOut = rotateAnimDm.EaseOut;
            // MaxTime is the end of the range and MinTime its start. For example, StartTime 2 and
            // Duration 5 give MinTime 2 and MaxTime 7.
            rotateAnimNode.RotationAnimationData.MaxTime = rotateAnimDm.StartTime + rotateAnimDm.Duration;
            rotateAnimNode.RotationAnimationData.MinTime = rotateAnimDm.StartTime;
            rotateAnimNode.RotationAnimationData.TotalRotation = rotateAnimDm.TotalRotation;

            projectSubtree.AddChild(parentNode, rotateAnimNode);

        }
        /// <summary>
        /// Converts a video texture animation into a leaf node, keeping start time and duration as
        /// separate values rather than a range.
        /// </summary>
        private static void ConvertVideoTextureAnimationDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {
            var vidAnimDm = (IVideoTextureAnimationDataModel)baseDataModel;

            var videoTextureAnimationNode = new VideoTextureAnimationNode()
            {
                Guid = vidAnimDm.Guid,
                Name = vidAnimDm.Name,
                Active = vidAnimDm.Active,
                IsLocked = vidAnimDm.IsLocked,
                LoopMethod = vidAnimDm.LoopMethod,
                Duration = vidAnimDm.Duration,
                StartTime = vidAnimDm.StartTime
            };

            projectSubtree.AddChild(parentNode, videoTextureAnimationNode);
        }
        /// <summary>
        /// Converts a camera sequence animation: each time point of the sequence becomes a key
        /// pairing that time with a camera Guid. Without an inventory node, the cameras are
        /// converted under the animation.
        /// </summary>
        private static void ConvertCameraSequenceAnimationDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            ICameraSequenceAnimationDataModel cameraSeqAnimDm = (ICameraSequenceAnimationDataModel)baseDataModel;

            CameraSequenceAnimationNode cameraSeqAnimNode = new CameraSequenceAnimationNode()
            {
                Guid = cameraSeqAnimDm.Guid,
                Name = cameraSeqAnimDm.Name,
                Active = cameraSeqAnimDm.Active,
                GuidSequenceAnimationData = new GuidSequenceAnimationData(),
                LoopMethod = cameraSeqAnimDm.LoopMethod,
                IsLocked = cameraSeqAnimDm.IsLocked
            };

            // Keys are added in the order GetTimePoints returns. For example, times 0, 3 and 6
            // showing cameras A, B and A give the keys (0, A), (3, B) and (6, A). A time with no
            // camera throws NullReferenceException when its Guid is read.
            foreach (float time in cameraSeqAnimDm.SequenceAnimationData.GetTimePoints())
            {
                ICameraDataModel camera = cameraSeqAnimDm.SequenceAnimationData.GetDataModelAtTime(time);
                cameraSeqAnimNode.GuidSequenceAnimationData.AddKey(time, camera.Guid);
            }

            projectSubtree.AddChild(parentNode, cameraSeqAnimNode);

            // The sequence is walked a second time to convert each camera. A camera used at
            // several times, like A above, becomes one node because Convert skips Guids it has
            // already seen.
            if (null == inventoryNode)
            {
                foreach (float time in cameraSeqAnimDm.SequenceAnimationData.GetTimePoints())
                {
                    Convert(cameraSeqAnimDm.SequenceAnimationData.GetDataModelAtTime(time), projectSubtree, cameraSeqAnimNode, null);
                }
            }
        }
        /// <summary>
        /// Converts a material sequence animation in the same way as the camera sequence:
        /// time-to-Guid keys first, then inline conversion of the materials when there is no
        /// inventory node.
        /// </summary>
        private static void ConvertMaterialSequenceAnimationDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IMaterialSequenceAnimationDataModel matSeqAnimDm = (IMaterialSequenceAnimationDataModel)baseDataModel;

            MaterialSequenceAnimationNode matSeqAnimNode = new MaterialSequenceAnimationNode()
            {
                Guid = matSeqAnimDm.Guid,
                Name = matSeqAnimDm.Name,
                Active = matSeqAnimDm.Active,
                GuidSequenceAnimationData = new GuidSequenceAnimationData(),
                LoopMethod = matSeqAnimDm.LoopMethod,
                IsLocked = matSeqAnimDm.IsLocked
            };

            // Each time point maps to one material Guid. A null material at any time throws when
            // its Guid is read.
            foreach (float time in matSeqAnimDm.SequenceAnimationData.GetTimePoints())
            {
                IInventoryMaterialDataModel inventoryMatDm = matSeqAnimDm.SequenceAnimationData.GetDataModelAtTime(time);
                matSeqAnimNode.GuidSequenceAnimationData.AddKey(time, inventoryMatDm.Guid);
            }

            projectSubtree.AddChild(parentNode, matSeqAnimNode);

            // With a null inventory, each material lands under this animation node and also
            // converts its maps and animations under itself.
            if (null == inventoryNode)
            {
                foreach (float time in matSeqAnimDm.SequenceAnimationData.GetTimePoints())
                {
                    Convert(matSeqAnimDm.SequenceAnimationData.GetDataModelAtTime(time), projectSubtree, matSeqAnimNode, null);
                }
            }
        }
        /// <summary>
        /// Converts a baked animation into a FrameSequenceAnimationNode. The asset handle is taken
        /// with `as BakedAnimationHandle`, and start and duration become a time range.
        /// </summary>
        private static void ConvertBakedAnimationDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IBakedAnimationDataModel bakedAnimDm = (IBakedAnimationDataModel)baseDataModel;

            // MinTime is the start and MaxTime is start plus duration. For example, StartTime 1.5
            // and Duration 4 give the range 1.5 to 5.5.
            FrameSequenceAnimationNode bakedAnimNode = new FrameSequenceAnimationNode()
            {
                Guid = bakedAnimDm.Guid,
                Name = bakedAnimDm.Name,
                Active = bakedAnimDm.Active,
                AssetHandle = bakedAnimDm.AssetHandle as BakedAnimationHandle,
                LoopMethod = bakedAnimDm.LoopMethod,
                IsLocked = bakedAnimDm.IsLocked,
                MinTime = bakedAnimDm.StartTime,
                MaxTime = bakedAnimDm.StartTime + bakedAnimDm.Duration,
                VisualizationDisplaySegmentOrientation = bakedAnimDm.VisualizationDisplaySegmentOrientation,
                VisualizationPulseRate = bakedAnimDm.VisualizationPulseRate,
                VisualizationSegmentTime = bakedAnimDm.VisualizationSegmentTime,
                VisualizationThickness = bakedAnimDm.VisualizationThickness

            };

            projectSubtree.AddChild(parentNode, bakedAnimNode);
        }
        /// <summary>
        /// Converts a keyframed animation. The path node is added first, then each keyframe is
        /// built directly by ConvertAnimationKeyframe and added under it.
        /// </summary>
        private static void ConvertKeyframedAnimationDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            IKeyframedAnimationDataModel keyframedAnimDm = (IKeyframedAnimationDataModel)baseDataModel;

            AnimationPathNode animPathNode = new AnimationPathNode()
            {
                Active = keyframedAnimDm.Active,
                Guid = keyframedAnimDm.Guid,
                Name = keyframedAnimDm.Name,
                LoopEndSegmentLength = keyframedAnimDm.LoopEndSegmentLength,
                VisualizationDisplaySegmentOrientation = keyframedAnimDm.VisualizationDisplaySegmentOrientation,
                VisualizationPulseRate = keyframedAnimDm.VisualizationPulseRate,
                VisualizationSegmentTime = keyframedAnimDm.VisualizationSegmentTime,
                VisualizationThickness = keyframedAnimDm.VisualizationThickness,
                EnableAutoKeyframing = keyframedAnimDm.EnableAutoKeyframing,
                EnableQuaternionRotation = keyframedAnimDm.EnableQuaternionRotation,
                LoopMethod = keyframedAnimDm.LoopMethod,
                IsLocked = keyframedAnimDm.IsLocked,
                KeyframeTangentRuleIn = keyframedAnimDm.KeyframeTangentRuleIn,
                KeyframeTangentRuleOut = keyframedAnimDm.KeyframeTangentRuleOut,
                IsFixedTime = keyframedAnimDm.IsFixedTime,
                TimeZoneId = keyframedAnimDm.TimeZoneId

            };

            projectSubtree.AddChild(parentNode, animPathNode);

            // Keyframes bypass the dispatcher, so there is no Guid check and no table lookup for
            // them. Each keyframe becomes a child of the path node, and
            // AnimationKeyframeNodeGuidList keeps their source order.
            foreach (IAnimationKeyframeDataModel keyframeDm in keyframedAnimDm.AnimationKeyframes)
            {
                AnimationKeyframeNode animKeyframeNode = ConvertAnimationKeyframe(keyframeDm);
                animPathNode.AnimationKeyframeNodeGuidList.Add(animKeyframeNode.Guid);
                projectSubtree.AddChild(animPathNode, animKeyframeNode);
            }
        }
        /// <summary>
        /// Converts a grouped animation. The group node is added, then its child animations and
        /// keyframes go through the dispatcher with a null inventory, so each must be a registered
        /// type.
        /// </summary>
        private static void ConvertGroupedAnimationDataModel(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            // The IGroupedAnimationDm fields are read with `as`, so a model that is not that
            // interface throws NullReferenceException while the initializer runs.
            GroupedAnimationNode groupAnimNode = new GroupedAnimationNode()
            {
                Guid = baseDataModel.Guid,
                Name = baseDataModel.Name,
                Active = baseDataModel.Active,
                IsLocked = (baseDataModel as IGroupedAnimationDm).IsLocked,
                LoopMethod = (baseDataModel as IGroupedAnimationDm).LoopMethod
            };

            projectSubtree.AddChild(parentNode, groupAnimNode);

            IGroupedAnimationDm grpAnim = (IGroupedAnimationDm)baseDataModel;

            // Child animations are converted before keyframes, and any that already have a node
            // are skipped.
            foreach (IAnimationDataModel animDm in grpAnim.Animations)
            {
                Convert(animDm, projectSubtree, groupAnimNode, null);
            }

            // Keyframes reached here must be a CameraSwitchKeyframeDm or an
            // AnimationKeyframeDataModel, the keyframe classes registered in the table. Any other
            // class throws KeyNotFoundException.
            foreach (IAnimationKeyframeDataModel keyframeDm in grpAnim.Keyframes)
            {
                Convert(keyframeDm, projectSubtree, groupAnimNode, null);
            }
        }
        /// <summary>
        /// Converts a camera switch keyframe into a leaf node that stores the switch time and the
        /// target camera's Guid. The camera itself is not converted here.
        /// </summary>
        private static void ConvertCameraSwitchKeyframeDm(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {
            CameraSwitchKeyframeDm cameraSwitchKeyframeDm = (CameraSwitchKeyframeDm)baseDataModel;


            // Camera is read without a null check, so a switch keyframe with no camera throws
            // NullReferenceException.
            CameraSwitchKeyframeNode cameraSwitchKeyframe = new CameraSwitchKeyframeNode()
            {
                Guid = cameraSwitchKeyframeDm.Guid,
                Name = cameraSwitchKeyframeDm.Name,
                Time = cameraSwitchKeyframeDm.Time,
                CameraGuid = cameraSwitchKeyframeDm.Camera.Guid

            };

            projectSubtree.AddChild(parentNode, cameraSwitchKeyframe);

        }
        /// <summary>
        /// Converts a keyframe reached through a grouped animation. It copies only Guid, Name and
        /// Time, so no channel data is carried over for these keyframes.
        /// </summary>
        private static void ConvertGroupedAnimationKeyframeDm(IBaseDataModel baseDataModel, ProjectSubtree projectSubtree, BaseNode parentNode, InventoryNode inventoryNode)
        {

            AnimationKeyframeDataModel keyframeDm = (AnimationKeyframeDataModel)baseDataModel;

            Common.Project.Nodes.AnimationKeyframeNode animKeyframeNode = new Common.Project.Nodes.AnimationKeyframeNode()
            {
                Guid = keyframeDm.Guid,
                Name = keyframeDm.Name,
                Time = keyframeDm.Time
            };

            projectSubtree.AddChild(parentNode, animKeyframeNode);
        }
        /// <summary>
        /// Builds a keyframe node for a keyframed animation, copying each channel's value and curve
        /// parameters into a new KeyframeChannelSetData. The caller adds the node to the subtree.
        /// </summary>
        private static AnimationKeyframeNode ConvertAnimationKeyframe(IAnimationKeyframeDataModel keyframeDataModel)
        {


            AnimationKeyframeNode animKeyframeNode = new AnimationKeyframeNode()
            {
                Active = keyframeDataModel.Active,
                Guid = keyframeDataModel.Guid,
                IsBeingSimulated = keyframeDataModel.IsBeingSimulated,
                IsLocked = keyframeDataModel.IsLocked,
                Name = keyframeDataModel.Name,
                Time = keyframeDataModel.Time
            };



            // A fresh channel set is created for each keyframe so that keyframe nodes never share
            // channel data objects.
            animKeyframeNode.ChannelData = new KeyframeChannelSetData();

            // One KeyframeChannelData is registered per channel id, under the same id, so the node
            // ends up with exactly the channels the model reports.
            foreach (string channelId in keyframeDataModel.ChannelData.GetChannelIds())
            {
                IAnimationKeyframeChannel animChannel = keyframeDataModel.ChannelData.GetChannelData(channelId);

                KeyframeChannelData data = new KeyframeChannelData();
                data.Value = animChannel.Value;
                data.CurveParameters = new KeyframeCurveParametersData();
                data.CurveParameters.EaseIn = animChannel.CurveParameters.EaseIn;
                data.CurveParameters.EaseOut = animChannel.CurveParameters.EaseOut;
                data.CurveParameters.TangentIn = animChannel.CurveParameters.TangentIn;
                data.CurveParameters.TangentOut = animChannel.CurveParameters.TangentOut;
                data.CurveParameters.TensionIn = animChannel.CurveParameters.TensionIn;
                data.CurveParameters.TensionOut = animChannel.CurveParameters.TensionOut;
                // Tangent rules are translated from the base animation enum into the node's own
                // enum by ConvertKeyframeTangentRule.
                data.CurveParameters.TangentRuleIn = ConvertKeyframeTangentRule(animChannel.CurveParameters.TangentRuleIn);
                data.CurveParameters.TangentRuleOut = ConvertKeyframeTangentRule(animChannel.CurveParameters.TangentRuleOut);
                animKeyframeNode.ChannelData.RegisterChannelData(channelId, data);
            }

            return animKeyframeNode;
        }

        /// <summary>
        /// Maps a tangent rule from the base animation enum to the curve-parameter enum. Smooth
        /// becomes Cardinal, while Flat, Linear, Jump and Fixed keep their names.
        /// </summary>
        private static KeyframeCurveParametersData.KeyframeTangentRule ConvertKeyframeTangentRule(Daldarix.Common.Base.Animation.AnimationKeyframeTangentRule rule)
        {
            switch (rule)
            {
                // Smooth is the one rule whose name changes in the mapping.
                case Common.Base.Animation.AnimationKeyframeTangentRule.Smooth:
                    {
                        return KeyframeCurveParametersData.KeyframeTangentRule.Cardinal;
                    }
                case Common.Base.Animation.AnimationKeyframeTangentRule.Flat:
                    {
                        return KeyframeCurveParametersData.KeyframeTangentRule.Flat;
                    }
                case Common.Base.Animation.AnimationKeyframeTangentRule.Linear:
                    {
                        return KeyframeCurveParametersData.KeyframeTangentRule.Linear;
                    }
                case Common.Base.Animation.AnimationKeyframeTangentRule.Jump:
                    {
                        return KeyframeCurveParametersData.KeyframeTangentRule.Jump;
                    }
                case Common.Base.Animation.AnimationKeyframeTangentRule.Fixed:
                    {
                        return KeyframeCurveParametersData.KeyframeTangentRule.Fixed;
                    }
                // Any value without a case also maps to Cardinal, so an enum member added later
                // converts as a smooth tangent rather than throwing.
                default:
                    {
                        return KeyframeCurveParametersData.KeyframeTangentRule.Cardinal;
                    }
            }
        }
    }
}
