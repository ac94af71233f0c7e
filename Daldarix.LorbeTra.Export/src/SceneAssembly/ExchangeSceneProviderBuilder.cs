/*
 * Turns a set of project data models into an exchange scene tree. Each root model is dispatched by
 * its runtime type to an Add method that creates scene nodes and fills their data. Models,
 * patterns and parts first create any missing ancestors, so the tree follows the project
 * hierarchy. While nodes are created, instance collections record what cannot be resolved yet:
 * each exported model's node id, the parts that decals and configuration records point at,
 * animation targets, and animations waiting to be sampled. After all roots are added, the build
 * samples the queued animations over one shared duration, resolves the recorded references through
 * the node-id map and renumbers decal sort indices.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Animation.AnimationCore.Posers;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Import.Utility;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Project.Base;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.LorbeTra.Export.SceneAssembly
{
    /// <summary>
    /// Holds per-build state in its collections, so one instance runs one build at a time; every
    /// build begins by clearing that state through Cleanup.
    /// </summary>
    public class ExchangeSceneProviderBuilder
    {
        /// <summary>
        /// Supplies the project data store, from which baked animation data is read by asset handle
        /// and mesh wrappers are read by inventory part.
        /// </summary>
        private readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;

        private readonly AnimationDataBuilder animationDataBuilder;

        private readonly MeshDataBuilder meshDataBuilder;
        private readonly TextureDataBuilder textureDataBuilder;
        private readonly IDataProvider dataProvider;

        /// <summary>
        /// Maps each exported pattern, model, part, light and camera to its scene node id. Add
        /// methods use it to skip models already exported, and the final resolution passes use it
        /// to turn data-model references into node ids.
        /// </summary>
        private Dictionary<IAnimatableDataModel, SceneNodeId> partInstance2ScenNodeId = new Dictionary<IAnimatableDataModel, SceneNodeId>();
        /// <summary>
        /// Decals waiting for their node references: each decal's data maps to the part instances
        /// it projects onto, which become node ids only after every root has been added.
        /// </summary>
        private Dictionary<DecalData, List<IPartInstanceDataModel>> decals = new Dictionary<DecalData, List<IPartInstanceDataModel>>();
        /// <summary>
        /// Configuration records waiting for their node reference: each record maps to the part it
        /// configures, resolved to a node id after the tree is built.
        /// </summary>
        private Dictionary<ConfigurationRecordData, IPartInstanceDataModel> configurationRecords = new Dictionary<ConfigurationRecordData, IPartInstanceDataModel>();
        /// <summary>
        /// Animation data waiting for its target node: each entry maps to the animated data model,
        /// whose node id is written into TargetNode at the end of the build.
        /// </summary>
        private Dictionary<AnimationData, IPositionableDataModel> animations = new Dictionary<AnimationData, IPositionableDataModel>();
        /// <summary>
        /// Animations queued during tree construction and sampled only afterwards, because sampling
        /// needs the longest end time across all of them.
        /// </summary>
        List<AnimationToExport> AnimationsToExport = new List<AnimationToExport>();

        public ExchangeSceneProviderBuilder(MeshDataBuilder meshDataBuilder, TextureDataBuilder textureDataBuilder, IProjectPackageDataStoreProvider projectPackageDataStoreProvider, AnimationDataBuilder animationDataBuilder, IDataProvider dataProvider)
        {
            this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
            this.animationDataBuilder = animationDataBuilder;
            this.meshDataBuilder = meshDataBuilder;
            this.textureDataBuilder = textureDataBuilder;
            this.dataProvider = dataProvider;
        }

        public ISceneProvider BuildSceneProvider(
            IEnumerable<IBaseDataModel> rootDataModelsToExport, 
            bool useSourceDataStructuresWherePossible, 
            SceneExporterInfo sceneExporterInfo,
            IProgressState progressState)
        {
            if (useSourceDataStructuresWherePossible)
            {
                throw new NotImplementedException();
            }
            return this.BuildSceneProviderFromProjectData(rootDataModelsToExport, sceneExporterInfo,progressState);
        }

        /// <summary>
        /// Deletes temporary textures only if the texture builder had them enabled for cleanup,
        /// then empties all per-build collections so stale model-to-node entries cannot leak into
        /// the next build.
        /// </summary>
        public void Cleanup()
        {
            this.textureDataBuilder.CleanupTempTextures();
            this.partInstance2ScenNodeId.Clear();
            this.decals.Clear();
            this.configurationRecords.Clear();
            this.animations.Clear();
            this.AnimationsToExport.Clear();
        }

        private ISceneProvider BuildSceneProviderFromProjectData(IEnumerable<IBaseDataModel> rootDataModelsToExport, SceneExporterInfo sceneExporterInfo, IProgressState progressState)
        {
            // Starts from empty maps even when the last build or export failed before Cleanup.
            this.Cleanup();
            // A fresh provider per build, so node ids in the map always belong to this provider's
            // tree.
            ExchangeSceneProvider sceneProvider = new ExchangeSceneProvider();
            SceneNode rootSceneNode = sceneProvider.CreateRootSceneNode();

            // Only opts into cleanup here; the actual deletion happens in the next Cleanup call,
            // which includes the one at the start of the next build.
            if (sceneExporterInfo.DeleteTempTexturesAfterExport)
            {
                this.textureDataBuilder.EnableCleanupTextures();
            }

            int taskIndex = 0;
            // Count() walks the sequence once here and the foreach walks it again, so the sequence
            // must give the same items on both passes.
            int taskCount = rootDataModelsToExport.Count();
            // The outer task covers all roots, and each inner task reports step taskIndex of
            // taskCount. For example, with 4 roots the inner tasks are 1/4 to 4/4.
            using (progressState.CreateTask(1f))
            {
                foreach (IBaseDataModel dataModel in rootDataModelsToExport)
                {
                    using (progressState.CreateTask(++taskIndex, taskCount))
                    {
                        // Each root is added under the root node; the Add methods change only
                        // their own copy of the parent reference, so the next root starts from the
                        // root node again.
                        this.AddProjectDataToSceneProvider(dataModel, rootSceneNode, sceneProvider);
                    }
                }
            }

            // Every animation is later sampled from time 0 to this value, so all exported
            // animations share one keyframe span. With end times of 2 s and 5 s, both are sampled
            // up to 5 s. With no animations it stays 0 and nothing is sampled.
            float maxAnimationDuration = 0f;
            foreach (AnimationToExport animationToExport in this.AnimationsToExport)
            {
                if (animationToExport.anim.GetAnimationEndTime() > maxAnimationDuration)
                {
                    maxAnimationDuration = animationToExport.anim.GetAnimationEndTime();
                }
            }

            // Sampling runs only now because maxAnimationDuration must be known first. Each call
            // also registers its AnimationData in the animations map for the target pass below.
            foreach (AnimationToExport animationToExport in this.AnimationsToExport)
            {
                this.AddAnimationToScene(animationToExport.anim, animationToExport.part, animationToExport.parentSceneNode, animationToExport.sceneProvider, maxAnimationDuration);
            }

            // Tracks the smallest decal sort index so the indices can be shifted to start at 1.
            // With no decals it stays int.MaxValue, and the renumbering loop below has nothing to
            // visit.
            int minSortIndex = int.MaxValue;
            foreach (KeyValuePair<DecalData, List<IPartInstanceDataModel>> decal in this.decals)
            {
                DecalData decalData = decal.Key;
                foreach (IPartInstanceDataModel part in decal.Value)
                {
                    // A direct indexer lookup, so every part a decal lists, including variants,
                    // must have been exported by some root in this build, or a
                    // KeyNotFoundException ends the build.
                    decalData.MappedGeometryNodes.Add(this.partInstance2ScenNodeId[part]);
                }

                if (decalData.SortIndex < minSortIndex)
                {
                    minSortIndex = decalData.SortIndex;
                }
            }

            // Shifts all indices by the same amount, which keeps their order and gaps. For
            // example, sort indices 3, 5 and 4 with a minimum of 3 become 1, 3 and 2. If the
            // minimum is already 1, nothing changes.
            if (minSortIndex != 1)
            {
                foreach (KeyValuePair<DecalData, List<IPartInstanceDataModel>> decal in this.decals)
                {
                    decal.Key.SortIndex = 1 + (decal.Key.SortIndex - minSortIndex);
                }
            }

            // Runs after every node exists, because an animation's target may be a model that was
            // exported by a later root than the animation's own owner.
            foreach (KeyValuePair<AnimationData, IPositionableDataModel> animation in this.animations)
            {
                AnimationData animationData = animation.Key;
                IPositionableDataModel target = animation.Value;
                animationData.TargetNode = this.partInstance2ScenNodeId[target as IAnimatableDataModel];
            }

            foreach (KeyValuePair<ConfigurationRecordData, IPartInstanceDataModel> configurationRecord in this.configurationRecords)
            {
                ConfigurationRecordData recordData = configurationRecord.Key;
                IPartInstanceDataModel part = configurationRecord.Value;
                // Fallback key of the form "Name [Guid]", used when the record's part object is
                // not itself a key in the map.
                string partKey = part.Name + " [" + part.Guid.ToString() + "]";
                try
                {
                    // Fast path: the record's part instance is a key in the map.
                    recordData.MappedGeometryNode = this.partInstance2ScenNodeId[part];
                }
                catch
                {
                    // Any failure of the direct lookup falls back to a linear scan for an exported
                    // model with the same name and Guid text. The first match wins, and if none
                    // matches the record's MappedGeometryNode is left unset.
                    foreach (KeyValuePair<IAnimatableDataModel, SceneNodeId> entry in this.partInstance2ScenNodeId)
                    {
                        if (string.Compare(entry.Key.Name + " [" + entry.Key.Guid.ToString() + "]", partKey) == 0)
                        {
                            recordData.MappedGeometryNode = entry.Value;
                            break;
                        }
                    }
                }
            }

            return sceneProvider;
        }

        /// <summary>
        /// Checks the interfaces in a fixed order and handles only the first that matches, so a
        /// model implementing several of them is exported as the earliest one listed. Types that
        /// match none are ignored.
        /// </summary>
        private void AddProjectDataToSceneProvider(IBaseDataModel baseDataModel, SceneNode parentSceneNode, ExchangeSceneProvider sceneProvider)
        {
            IPatternInstanceDm pattern = baseDataModel as IPatternInstanceDm;
            if (pattern != null)
            {
                // Passing the parameter itself by ref lets the Add method overwrite only this
                // local copy, never the caller's root node.
                this.AddPatternToScene(pattern, ref parentSceneNode, parentSceneNode, sceneProvider, true);
                return;
            }

            IModelInstanceDataModel model = baseDataModel as IModelInstanceDataModel;
            if (model != null)
            {
                this.AddModelToScene(model, ref parentSceneNode, parentSceneNode, sceneProvider, true);
                return;
            }

            IPartInstanceDataModel part = baseDataModel as IPartInstanceDataModel;
            if (part != null)
            {
                this.AddPartToScene(part, ref parentSceneNode, parentSceneNode, sceneProvider, true);
                return;
            }

            ILightDataModel light = baseDataModel as ILightDataModel;
            if (light != null)
            {
                this.AddLightToScene(light, parentSceneNode, sceneProvider);
                return;
            }

            IBackgroundDataModel background = baseDataModel as IBackgroundDataModel;
            if (background != null)
            {
                this.AddBackgroundToScene(background, parentSceneNode, sceneProvider);
                return;
            }

            IBackgroundPlateDataModel backgroundPlate = baseDataModel as IBackgroundPlateDataModel;
            if (backgroundPlate != null)
            {
                this.AddBackgroundPlateToScene(backgroundPlate, parentSceneNode, sceneProvider);
                return;
            }

            IForegroundPlateDataModel foregroundPlate = baseDataModel as IForegroundPlateDataModel;
            if (foregroundPlate != null)
            {
                this.AddForegroundPlateToScene(foregroundPlate, parentSceneNode, sceneProvider);
                return;
            }

            ICameraDataModel camera = baseDataModel as ICameraDataModel;
            if (camera != null)
            {
                this.AddCameraToScene(camera, parentSceneNode, sceneProvider);
                return;
            }

            IDecalDataModel decal = baseDataModel as IDecalDataModel;
            if (decal != null)
            {
                this.AddDecalToScene(decal, parentSceneNode, sceneProvider);
                return;
            }

            ConfigurationDataModel configuration = baseDataModel as ConfigurationDataModel;
            if (configuration != null)
            {
                this.AddConfigurationToScene(configuration, parentSceneNode, sceneProvider);
            }
        }

        /// <summary>
        /// Delegates to AnimationDataBuilder.DecompAffine, which fills the rotation quaternion,
        /// translation and scale of the given affine matrix through the ref arguments.
        /// </summary>
        private void DecomposeMatrix(Daldarix.Common.Base.Types.Matrix34 matrix, ref Daldarix.Common.Base.Types.Quaternion q, ref Daldarix.Common.Base.Types.Float3 tra, ref Daldarix.Common.Base.Types.Float3 scl)
        {
            AnimationDataBuilder.DecompAffine(matrix, ref q, ref tra, ref scl);
        }

        /// <summary>
        /// Samples a poser at fixed steps and appends one keyframe per step to the animation data.
        /// Each keyframe holds the full rotation, translation and scale decomposed from the posed
        /// matrix.
        /// </summary>
        private void ExtractKeyframes(IPoser poser, ref SceneNodeData animationData, float maxAnimationDuration, IPositionableDataModel node)
        {
            Daldarix.Common.Base.Types.Matrix34 meshOffset = Daldarix.Common.Base.Types.Matrix34.Identity;
            // Part nodes carry their mesh offset separately in MeshOffsetMatrix, so only non-part
            // targets fold it into each sampled pose. This matches the MeshOffset * Position
            // transform that AddModelToScene writes.
            if (!(node is IPartInstanceDataModel))
            {
                meshOffset = node.MeshOffset;
            }

            // Samples at 30 frames per second, starting at 0. For a 2 s duration the times are 0,
            // 1/30, 2/30 and so on up to about 2 s, roughly 61 keyframes. Whether the final sample
            // lands exactly on 2 s depends on float rounding of the summed step.
            for (float time = 0f; time <= maxAnimationDuration; time += 1f / 30f)
            {
                AnimationKeyframeData keyframe = new AnimationKeyframeData();
                Daldarix.Common.Base.Types.Float3 translation = Daldarix.Common.Base.Types.Float3.Origin;
                Daldarix.Common.Base.Types.Float3 scale = new Daldarix.Common.Base.Types.Float3(1f, 1f, 1f);
                Daldarix.Common.Base.Types.Quaternion rotation = default(Daldarix.Common.Base.Types.Quaternion);
                Daldarix.Common.Base.Types.Matrix34 pose = default(Daldarix.Common.Base.Types.Matrix34);

                // Keyframed and baked posers give a channel set, and the matrix comes from its
                // "Position" channel, with the node's current Position as fallback. The rotation
                // poser writes the pose directly.
                if (poser is KeyframedAnimationPoser)
                {
                    KeyframedAnimationPoser keyframedPoser = poser as KeyframedAnimationPoser;
                    pose = keyframedPoser.ComputeChannelSetAtTime(time).GetMatrix34("Position", node.Position);
                }
                else if (poser is BakedAnimationPoser)
                {
                    BakedAnimationPoser bakedPoser = poser as BakedAnimationPoser;
                    pose = ((IAnimationKeyframeChannelData)bakedPoser.GetSampleAtTime(time)).GetMatrix34("Position", node.Position);
                }
                else if (poser is RotationAnimationPoser)
                {
                    RotationAnimationPoser rotationPoser = poser as RotationAnimationPoser;
                    Daldarix.Common.Base.Types.Matrix34 unusedMatrix;
                    rotationPoser.GetPositionAtTime(node, time, out pose, out unusedMatrix);
                }

                // The offset goes on the left, matching the order used for the model's static
                // transform, so the pose keyframes line up with the static transform.
                pose = meshOffset * pose;
                this.DecomposeMatrix(pose, ref rotation, ref translation, ref scale);

                // All three channels are flagged present on every keyframe, even when a channel
                // does not change.
                keyframe.HasRotation = true;
                keyframe.Rotation = new Daldarix.Exchange.Common.Types.Float4(rotation.X, rotation.Y, rotation.Z, rotation.W);
                keyframe.HasTranslation = true;
                keyframe.Translation = translation.ToExchangeFloat3();
                keyframe.HasScale = true;
                keyframe.Scale = scale.ToExchangeFloat3();
                keyframe.Time = time;
                animationData.AnimationData.Keyframes.Data.Add(keyframe);
            }
        }

        /// <summary>
        /// Creates a separate scene node for the animation under the given parent, which is the
        /// build's root node for patterns, models and parts. The node's AnimationData is filled
        /// from the animation model, and a poser matching the animation's type is chosen for
        /// sampling. Animations of other types get a node with no keyframes.
        /// </summary>
        private void AddAnimationToScene(IAnimationDataModel anim, IPositionableDataModel part, SceneNode parentSceneNode, ExchangeSceneProvider sceneProvider, float maxAnimationDuration)
        {
            SceneNode node = sceneProvider.CreateSceneNode(anim.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            data.AnimationData = new AnimationData();
            // Active only when the animation is both active and enabled, so a disabled animation
            // is still exported but marked inactive.
            data.AnimationData.Active = anim.Active && anim.Enabled;
            data.AnimationData.Name = anim.Name;
            data.AnimationData.StartAt = anim.GetAnimationStartTime();
            // Duration is end minus start. For example, start 1 s and end 4 s give StartAt 1 and
            // Duration 3, while sampling still covers 0 up to the shared maximum duration.
            data.AnimationData.Duration = anim.GetAnimationEndTime() - anim.GetAnimationStartTime();
            data.AnimationData.Keyframes = new LayerElementData<AnimationKeyframeData>(LayerMappingModeType.Polygon, LayerReferenceModeType.Indexed);
            // Registers the target before sampling, so every created animation node gets its
            // TargetNode in the final resolution pass, even if it ends up with no keyframes.
            this.animations.Add(data.AnimationData, part);

            if (anim is IKeyframedAnimationDataModel)
            {
                KeyframedAnimationPoser keyframedPoser = new KeyframedAnimationPoser(anim as IKeyframedAnimationDataModel);
                this.ExtractKeyframes(keyframedPoser, ref data, maxAnimationDuration, part);
                return;
            }

            if (anim is IBakedAnimationDataModel)
            {
                IBakedAnimationDataModel bakedAnimation = anim as IBakedAnimationDataModel;
                // Baked samples are not stored on the data model; they are read from the project
                // asset store by the model's asset handle and cast to IBakedAnimationData.
                IBakedAnimationData bakedAnimationData = (IBakedAnimationData)this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.GetValue(bakedAnimation.AssetHandle);
                BakedAnimationPoser bakedPoser = new BakedAnimationPoser(bakedAnimationData, bakedAnimation);
                this.ExtractKeyframes(bakedPoser, ref data, maxAnimationDuration, part);
                return;
            }

            if (anim is IRotationAnimationDataModel)
            {
                RotationAnimationPoser rotationPoser = new RotationAnimationPoser(anim as IRotationAnimationDataModel);
                this.ExtractKeyframes(rotationPoser, ref data, maxAnimationDuration, part);
            }
        }

        /// <summary>
        /// Exports a configuration as one node whose records each describe a material or visibility
        /// change for one part. Each record's link to the part's scene node is filled in at the end
        /// of the build.
        /// </summary>
        private void AddConfigurationToScene(ConfigurationDataModel model, SceneNode parentSceneNode, ExchangeSceneProvider sceneProvider)
        {
            SceneNode node = sceneProvider.CreateSceneNode(model.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            data.ConfigurationData = new ConfigurationData();
            data.ConfigurationData.Name = model.Name;
            data.ConfigurationData.Records = new LayerElementData<ConfigurationRecordData>(LayerMappingModeType.Polygon, LayerReferenceModeType.Indexed);

            foreach (ConfigurationDataModelPartRecord partRecord in model.PartRecords)
            {
                // Records without a part are skipped entirely, so the record count can be lower
                // than PartRecords.
                if (partRecord.PartDataModel != null)
                {
                    ConfigurationRecordData recordData = new ConfigurationRecordData();
                    // Registered before its fields are set; the same record object is both the map
                    // key and the item added to the record list below.
                    this.configurationRecords.Add(recordData, partRecord.PartDataModel);

                    // Material is set only when the record asks for it and has a material, so
                    // AffectsMaterial stays at its default otherwise.
                    if (partRecord.DoConfigureMaterial && partRecord.PartMaterial != null)
                    {
                        recordData.AffectsMaterial = true;
                        recordData.Material = this.meshDataBuilder.MaterialDataBuilder.BuildMaterial(partRecord.PartMaterial, partRecord.PartMaterial.Animations);
                    }

                    recordData.AffectsVisibility = partRecord.DoConfigureVisibility;
                    recordData.Visible = partRecord.Visible;
                    data.ConfigurationData.Records.Data.Add(recordData);
                }
            }
        }
        
        /// <summary>
        /// Exports an active decal that has both a texture and a part as one node carrying
        /// projection, mapping, mask and texture settings. The parts it maps onto are recorded for
        /// node resolution after the build.
        /// </summary>
        private void AddDecalToScene(IDecalDataModel model, SceneNode parentSceneNode, ExchangeSceneProvider sceneProvider)
        {
            IInventoryTextureDataModel texture = model.Texture;
            IPartInstanceDataModel part = model.Part;

            // Inactive decals, or decals missing a texture or part, produce no node and no pending
            // entry.
            if (model.Active && texture != null && part != null)
            {
                SceneNode node = sceneProvider.CreateSceneNode(model.Name, parentSceneNode);
                SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
                {
                    data.DecalData = new DecalData();
                    data.DecalData.Name = model.Name;
                    data.DecalData.LocalSpaceProjection = ExchangeBasicTypesConverter.Convert(model.LocalSpaceProjection);
                    {
                        var wldMat = data.DecalData.LocalSpaceProjection;

                        // An attached decal's world projection is its local projection followed by
                        // the part's mesh world matrix. A detached decal keeps the local
                        // projection as its world projection.
                        if (!(model.DetachedDecal))
                        {
                            if (model.Part != null)
                            {
                                wldMat = wldMat * ExchangeBasicTypesConverter.Convert(model.Part.GetMeshWorldMatrix());
                            }
                        }

                        data.DecalData.WorldSpaceProjection = wldMat;
                    }
                    data.DecalData.MaximumProjectionDepth = model.MaximumProjectionDepth;
                    data.DecalData.ProjectionMappingHeight = model.ProjectionMappingHeight;
                    // Only these three coordinate modes are translated; any other mode leaves
                    // ProceduralMapping at its default. The mask type below works the same way.
                    if (model.DecalCoordinateMapping == TextureCoordinateGenerationEnum.TranslateScaleUsingPackagePosition)
                    {
                        data.DecalData.ProceduralMapping = TextureData.ProceduralMappingType.FollowPackageYAxis;
                    }
                    else if (model.DecalCoordinateMapping == TextureCoordinateGenerationEnum.TranslateScaleUsingPositionAndSpanAlongCreasedDecalProjection)
                    {
                        data.DecalData.ProceduralMapping = TextureData.ProceduralMappingType.FollowProjection;
                    }
                    else if (model.DecalCoordinateMapping == TextureCoordinateGenerationEnum.TranslateScaleUniformlyUsingBoundingBoxWorldSpace)
                    {
                        data.DecalData.ProceduralMapping = TextureData.ProceduralMappingType.FollowPart;
                    }

                    if (model.DecalImageMaskType == Daldarix.Common.Base.Types.DecalMaskType.Black)
                    {
                        data.DecalData.MaskType = DecalData.DecalMaskType.Black;
                    }
                    else if (model.DecalImageMaskType == Daldarix.Common.Base.Types.DecalMaskType.Alpha)
                    {
                        data.DecalData.MaskType = DecalData.DecalMaskType.Alpha;
                    }
                    else if (model.DecalImageMaskType == Daldarix.Common.Base.Types.DecalMaskType.Luminance)
                    {
                        data.DecalData.MaskType = DecalData.DecalMaskType.Luminance;
                    }

                    // Copied as-is here; the index is shifted later so the smallest index among
                    // all exported decals becomes 1.
                    data.DecalData.SortIndex = model.SortIndex;

                    if (model.Texture != null)
                    {
                        // The texture is built with the texture's own operations, while the
                        // tiling, scaling, flipping, shifting and rotation values come from the
                        // decal's TextureOperations.
                        TextureData diffuseTextureData = this.textureDataBuilder.BuildTextureData(model.Texture, model.Texture.TextureOperations);
                        data.DecalData.DecalTexture = diffuseTextureData;
                        data.DecalData.TileS = model.TextureOperations.TileS;
                        data.DecalData.TileT = model.TextureOperations.TileT;
                        data.DecalData.PreScaleS = model.TextureOperations.PreScaleS;
                        data.DecalData.PreScaleT = model.TextureOperations.PreScaleT;
                        data.DecalData.FlipS = model.TextureOperations.FlipS;
                        data.DecalData.FlipT = model.TextureOperations.FlipT;
                        data.DecalData.ShiftS = model.TextureOperations.ShiftS;
                        data.DecalData.ShiftT = model.TextureOperations.ShiftT;
                        data.DecalData.Rotation = model.TextureOperations.Rotation;
                    }

                    if (model.TransparencyTexture != null)
                    {
                        TextureData alphaTransparencyTexture = this.textureDataBuilder.BuildTextureData(model.TransparencyTexture, model.TransparencyTexture.TextureOperations);
                        data.DecalData.TransparencyTexture = alphaTransparencyTexture;
                        data.DecalData.InvertTransparencyTexture = model.InvertTransparencyTexture;
                    }

                    if (model.Material != null)
                    {
                        data.DecalData.Materials = new LayerElementData<MaterialData>(LayerMappingModeType.Polygon, LayerReferenceModeType.Indexed);
                        data.DecalData.Materials.Data.Add(this.meshDataBuilder.MaterialDataBuilder.BuildMaterial(model.Material, model.Material.Animations));
                    }


                    // The primary part comes first in the list, followed by each variant; all of
                    // them become MappedGeometryNodes entries during the final pass.
                    decals.Add(data.DecalData, new List<IPartInstanceDataModel>());
                    decals[data.DecalData].Add(model.Part);
                    foreach (var v in model.OtherPartVariants)
                    {
                        decals[data.DecalData].Add(v);
                    }

                }
            }
        }

        /// <summary>
        /// Exports a pattern instance and, when addChildren is true, its patterned models under it.
        /// On return, parentSceneNode refers to the pattern's node, whether that node was just
        /// created or already existed, so a caller can nest the next node beneath it.
        /// </summary>
        private void AddPatternToScene(IPatternInstanceDm pattern, ref SceneNode parentSceneNode, SceneNode rootSceneNode, ExchangeSceneProvider sceneProvider, bool addChildren = true)
        {
            SceneNodeId existingNodeId;
            // A pattern reached again, for instance as the parent of a model exported on its own,
            // reuses its node instead of creating a second one.
            if (this.partInstance2ScenNodeId.TryGetValue(pattern, out existingNodeId))
            {
                parentSceneNode = sceneProvider.GetSceneNode(existingNodeId);
                return;
            }

            SceneNode node = sceneProvider.CreateSceneNode(pattern.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            data.LocalTransformationData = new LocalTransformationData();

            if (pattern.Animations.Count != 0)
            {
                foreach (IAnimationDataModel animation in pattern.Animations)
                {
                    // Pattern animations are queued with the build's root node as parent, so
                    // animation nodes sit at the top level rather than under the pattern.
                    AnimationToExport animationToExport = new AnimationToExport() { anim = animation, part = pattern, parentSceneNode = rootSceneNode, sceneProvider = sceneProvider };
                    this.AnimationsToExport.Add(animationToExport);
                }
            }

            // The static transform comes from the pattern's world matrix, with its animations
            // passed along to the local transformation builder.
            this.animationDataBuilder.BuildLocalTransformationAnimationData(data.LocalTransformationData, ExchangeBasicTypesConverter.Convert(pattern.GetWorldMatrix()), pattern.Animations);
            // Recorded before the children are added, so each child model that looks up its parent
            // pattern finds this node instead of creating another.
            this.partInstance2ScenNodeId.Add(pattern, node.NodeId);

            if (addChildren)
            {
                foreach (IPatternedModelInstanceDm patternedModel in pattern.Models)
                {
                    // Reset each time because AddModelToScene overwrites the variable with the
                    // model's own node.
                    parentSceneNode = node;
                    this.AddModelToScene(patternedModel, ref parentSceneNode, rootSceneNode, sceneProvider, true);
                }
            }

            parentSceneNode = node;
        }

        /// <summary>
        /// Exports a model instance, first creating its parent pattern's node without siblings if
        /// needed, then its root joints when addChildren is true. On return, parentSceneNode refers
        /// to the model's node.
        /// </summary>
        private void AddModelToScene(IModelInstanceDataModel model, ref SceneNode parentSceneNode, SceneNode rootSceneNode, ExchangeSceneProvider sceneProvider, bool addChildren = true)
        {
            SceneNodeId existingNodeId;
            if (this.partInstance2ScenNodeId.TryGetValue(model, out existingNodeId))
            {
                parentSceneNode = sceneProvider.GetSceneNode(existingNodeId);
                return;
            }

            // Only a pattern parent gets a node here; any other kind of parent leaves
            // parentSceneNode as passed in.
            if (model.Parent != null)
            {
                IPatternInstanceDm parentPattern = model.Parent as IPatternInstanceDm;
                if (parentPattern != null)
                {
                    this.AddPatternToScene(parentPattern, ref parentSceneNode, rootSceneNode, sceneProvider, false);
                }
            }

            SceneNode node = sceneProvider.CreateSceneNode(model.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            data.ModelData = new ModelData() { Name = model.Name };
            data.LocalTransformationData = new LocalTransformationData();

            if (model.Animations.Count != 0)
            {
                foreach (IAnimationDataModel animation in model.Animations)
                {
                    AnimationToExport animationToExport = new AnimationToExport() { anim = animation, part = model, parentSceneNode = rootSceneNode, sceneProvider = sceneProvider };
                    this.AnimationsToExport.Add(animationToExport);
                }
            }

            // The model's static transform is MeshOffset * Position, the same order
            // ExtractKeyframes uses when it samples non-part targets.
            this.animationDataBuilder.BuildLocalTransformationAnimationData(data.LocalTransformationData, ExchangeBasicTypesConverter.Convert(model.MeshOffset * model.Position), model.Animations);
            // Recorded before the joints are added, so each joint's walk back up to its model
            // stops at this node.
            this.partInstance2ScenNodeId.Add(model, node.NodeId);

            if (addChildren)
            {
                foreach (IPartInstanceDataModel rootJoint in model.GetRootJoints())
                {
                    // Reset each time because AddPartToScene overwrites the variable with the
                    // part's own node.
                    parentSceneNode = node;
                    this.AddPartToScene(rootJoint, ref parentSceneNode, rootSceneNode, sceneProvider, true);
                }
            }

            parentSceneNode = node;
        }

        /// <summary>
        /// Exports a part instance. It first ensures the part's ancestors exist: the parent part,
        /// or the owning model when the part has no parent. Those ancestors are added with
        /// addChildren false, so only the chain up to this part is created, not its siblings. The
        /// node is then created under the resulting parent, with mesh data when an asset mesh is
        /// found.
        /// </summary>
        private void AddPartToScene(IPartInstanceDataModel part, ref SceneNode parentSceneNode, SceneNode rootSceneNode, ExchangeSceneProvider sceneProvider, bool addChildren = true)
        {
            SceneNodeId existingNodeId;
            if (this.partInstance2ScenNodeId.TryGetValue(part, out existingNodeId))
            {
                parentSceneNode = sceneProvider.GetSceneNode(existingNodeId);
                return;
            }

            // The recursive call rewrites parentSceneNode to the parent part's node, whether it
            // was just created or already exported.
            if (part.Parent != null)
            {
                IPartInstanceDataModel parentPart = part.Parent as IPartInstanceDataModel;
                this.AddPartToScene(parentPart, ref parentSceneNode, rootSceneNode, sceneProvider, false);
            }
            else
            {
                // A part without a parent part hangs directly under its model's node, which is
                // created if the model has not been exported yet.
                this.AddModelToScene(part.Model, ref parentSceneNode, rootSceneNode, sceneProvider, false);
            }

            SceneNode node = sceneProvider.CreateSceneNode(part.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            // The mesh offset is kept separately from the node transform and is also passed to the
            // mesh builder below, which is why ExtractKeyframes leaves it out for parts.
            data.LocalTransformationData = new LocalTransformationData() { MeshOffsetMatrix = ExchangeBasicTypesConverter.Convert(part.MeshOffset) };
            data.IsVisible.DefaultValue = part.Visible;

            if (part.Animations.Count != 0)
            {
                foreach (IAnimationDataModel animation in part.Animations)
                {
                    AnimationToExport animationToExport = new AnimationToExport() { anim = animation, part = part, parentSceneNode = rootSceneNode, sceneProvider = sceneProvider };
                    this.AnimationsToExport.Add(animationToExport);
                }
            }

            Daldarix.Common.Base.Types.Matrix34 position = part.Position;

            if (part.InventoryPart != null)
            {
                IMeshWrapper meshWrapper = null;
                // A missing asset entry only logs a warning; the part node is still exported with
                // its transform and visibility but without MeshData.
                try
                {
                    meshWrapper = this.projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(part.InventoryPart) as IMeshWrapper;
                }
                catch (KeyNotFoundException ex)
                {
                    Log.Warn(ex.Message);
                }

                if (meshWrapper != null)
                {
                    IEnumerable<IAnimationDataModel> materialAnimations;
                    if (part.Material != null)
                    {
                        materialAnimations = part.Material.Animations;
                    }
                    else
                    {
                        // An empty list stands in when the part has no material, so the mesh
                        // builder always gets a non-null animation sequence.
                        materialAnimations = new List<IAnimationDataModel>();
                    }

                    data.MeshData = this.meshDataBuilder.BuildMeshData(meshWrapper, part.MeshOffset, part.HasBakedLighting, part.Material, materialAnimations);

                    IInventoryTextureDataModel bakedAoTexture = part.BakedMapAO;
                    if (bakedAoTexture != null)
                    {
                        // The baked ambient occlusion map is attached only when the mesh was
                        // built, since it is stored on MeshData.
                        TextureData aoTextureData = this.textureDataBuilder.BuildTextureData(bakedAoTexture, bakedAoTexture.TextureOperations);
                        data.MeshData.aoTexture = aoTextureData;
                    }
                }
            }

            // Recorded before the children are added, so each child's walk up through its parent
            // finds this node and does not create a duplicate.
            this.partInstance2ScenNodeId.Add(part, node.NodeId);
            this.animationDataBuilder.BuildLocalTransformationAnimationData(data.LocalTransformationData, ExchangeBasicTypesConverter.Convert(position), part.Animations);

            if (addChildren)
            {
                // Child transforms that are not part instances are skipped.
                IEnumerable<IPartInstanceDataModel> childParts = part.FindChildTransforms(this.dataProvider)
                    .Where(p => p is IPartInstanceDataModel)
                    .Select(p => (IPartInstanceDataModel)p);

                foreach (IPartInstanceDataModel childPart in childParts)
                {
                    // Reset before each child because the recursive call overwrites the variable
                    // with the child's node.
                    parentSceneNode = node;
                    this.AddPartToScene(childPart, ref parentSceneNode, rootSceneNode, sceneProvider, true);
                }
            }

            parentSceneNode = node;
        }

        /// <summary>
        /// Exports a light as one node, setting the shared area, spot, visibility and IES fields
        /// first and then the type, intensity and positions by light type. Light types other than
        /// point, directional and area, and area shapes other than the four handled, return after
        /// the shared fields with no type or intensity set.
        /// </summary>
        private void AddLightToScene(ILightDataModel lightDataModel, SceneNode parentSceneNode, ExchangeSceneProvider sceneProvider)
        {
            SceneNode node = sceneProvider.CreateSceneNode(lightDataModel.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            data.LightData = new LightData();
            data.LightData.AreaSize.DefaultValue = lightDataModel.AreaLightSize;
            data.LightData.AreaLightWidth.DefaultValue = lightDataModel.AreaLightWidth;
            data.LightData.AreaLightLength.DefaultValue = lightDataModel.AreaLightLength;
            data.LightData.AreaLightLengthCylinder.DefaultValue = lightDataModel.AreaLightLengthCylinder;
            data.LightData.AreaLightRadiusCylinder.DefaultValue = lightDataModel.AreaLightRadiusCylinder;
            data.LightData.SpotAngleMin.DefaultValue = lightDataModel.SpotLightMinAngle;
            data.LightData.SpotAngleMax.DefaultValue = lightDataModel.SpotLightMaxAngle;
            data.LightData.Visible = lightDataModel.Visible;
            data.LightData.IESProfile = lightDataModel.IesProfileAssetHandlePath;

            // Guarded so a light listed twice does not throw; the second call still creates a
            // node, but the map keeps the first node's id.
            if (!this.partInstance2ScenNodeId.ContainsKey(lightDataModel))
            {
                this.partInstance2ScenNodeId.Add(lightDataModel, node.NodeId);
            }

            float positionalIntensity = lightDataModel.PositionalIntensity;

            if (lightDataModel.LightType == LightTypes.Point)
            {
                data.LightData.Type = LightData.LightType.Point;
                // RGB is the color scaled by intensity, and W holds the raw intensity. For
                // example, intensity 2 with color (1, 0.5, 0) gives (2, 1, 0, 2).
                data.LightData.LightIntensity.DefaultValue = new Daldarix.Exchange.Common.Types.Float4(positionalIntensity * lightDataModel.Color.R, positionalIntensity * lightDataModel.Color.G, positionalIntensity * lightDataModel.Color.B, positionalIntensity);
                data.LightData.LightPosition.DefaultValue = ExchangeBasicTypesConverter.Convert(lightDataModel.Position.d);
                data.LightData.LightFocalPoint.DefaultValue = ExchangeBasicTypesConverter.Convert(lightDataModel.Target.d);
                return;
            }

            if (lightDataModel.LightType == LightTypes.Directional)
            {
                float directionalIntensity = lightDataModel.DirectionalIntensity;
                data.LightData.Type = LightData.LightType.Directional;
                data.LightData.LightIntensity.DefaultValue = new Daldarix.Exchange.Common.Types.Float4(directionalIntensity * lightDataModel.Color.R, directionalIntensity * lightDataModel.Color.G, directionalIntensity * lightDataModel.Color.B, positionalIntensity);
                data.LightData.LightPosition.DefaultValue = ExchangeBasicTypesConverter.Convert(lightDataModel.Position.d);
                data.LightData.LightFocalPoint.DefaultValue = ExchangeBasicTypesConverter.Convert(lightDataModel.Target.d);

                AnimatableFloat3 lightDirection = data.LightData.LightDirection;
                Daldarix.Common.Base.Types.Float3 direction = default(Daldarix.Common.Base.Types.Float3);
                // Direction is target minus position, normalised. For example, a light at (0, 0,
                // 0) aimed at (0, 0, -5) gets direction (0, 0, -1).
                direction.X = lightDataModel.Target.d.x - lightDataModel.Position.d.x;
                direction.Y = lightDataModel.Target.d.y - lightDataModel.Position.d.y;
                direction.Z = lightDataModel.Target.d.z - lightDataModel.Position.d.z;
                lightDirection.DefaultValue = ExchangeBasicTypesConverter.Convert(direction.Normalize());
                return;
            }

            if (lightDataModel.LightType != LightTypes.Area)
            {
                return;
            }

            if (lightDataModel.AreaLightShape == AreaLightShapes.Rectangle)
            {
                data.LightData.Type = LightData.LightType.Rectangle;
            }
            else if (lightDataModel.AreaLightShape == AreaLightShapes.Disc)
            {
                data.LightData.Type = LightData.LightType.Disc;
            }
            else if (lightDataModel.AreaLightShape == AreaLightShapes.Sphere)
            {
                data.LightData.Type = LightData.LightType.Sphere;
            }
            else if (lightDataModel.AreaLightShape == AreaLightShapes.Cylinder)
            {
                data.LightData.Type = LightData.LightType.Cylinder;
            }
            else
            {
                return;
            }

            data.LightData.LightIntensity.DefaultValue = new Daldarix.Exchange.Common.Types.Float4(positionalIntensity * lightDataModel.Color.R, positionalIntensity * lightDataModel.Color.G, positionalIntensity * lightDataModel.Color.B, positionalIntensity);
            data.LightData.LightPosition.DefaultValue = ExchangeBasicTypesConverter.Convert(lightDataModel.Position.d);
            data.LightData.LightFocalPoint.DefaultValue = ExchangeBasicTypesConverter.Convert(lightDataModel.Target.d);
        }

        /// <summary>
        /// Exports a camera as one node: eye point, center of interest and up vector come from the
        /// camera's matrices, and field of view, ortho height and aspect ratio are copied. Camera
        /// animations are queued like those of parts.
        /// </summary>
        private void AddCameraToScene(ICameraDataModel cameraDataModel, SceneNode parentSceneNode, ExchangeSceneProvider sceneProvider)
        {
            SceneNode node = sceneProvider.CreateSceneNode(cameraDataModel.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            data.CameraData = new CameraData();
            data.CameraData.Name = cameraDataModel.Name;
            data.CameraData.IsOrthographic = cameraDataModel.CameraType == CameraTypes.Ortho;
            // The eye is the translation row of the world matrix, and the center of interest is
            // the translation row of the aim target matrix.
            data.CameraData.EyePoint = ExchangeBasicTypesConverter.Convert(cameraDataModel.GetWorldMatrix().d);
            data.CameraData.CenterOfInterestPoint = ExchangeBasicTypesConverter.Convert(cameraDataModel.GetAimTargetMatrix().d);
            // The up vector is taken from the B axis of the camera's Position matrix.
            data.CameraData.UpVector = ExchangeBasicTypesConverter.Convert(cameraDataModel.Position.B);
            data.CameraData.VerticalFieldOfView.DefaultValue = cameraDataModel.PerspectiveVFieldOfView;
            data.CameraData.OrthographicHeight = cameraDataModel.OrthoHeight;
            data.CameraData.AspectRatio = ExchangeBasicTypesConverter.Convert(cameraDataModel.AspectRatio);

            if (!this.partInstance2ScenNodeId.ContainsKey(cameraDataModel))
            {
                this.partInstance2ScenNodeId.Add(cameraDataModel, node.NodeId);
            }

            if (cameraDataModel.Animations.Count != 0)
            {
                foreach (IAnimationDataModel animation in cameraDataModel.Animations)
                {
                    AnimationToExport animationToExport = new AnimationToExport();
                    animationToExport.anim = animation;
                    animationToExport.part = cameraDataModel;
                    // The camera's own parent is used here, which is the root node when the camera
                    // arrives through the dispatch method.
                    animationToExport.parentSceneNode = parentSceneNode;
                    animationToExport.sceneProvider = sceneProvider;
                    this.AnimationsToExport.Add(animationToExport);
                }
            }
        }

        /// <summary>
        /// Exports a non-physical-sky background as one environment node with its brightness,
        /// color, shadow and image settings, plus its texture when it has one.
        /// </summary>
        private void AddBackgroundToScene(IBackgroundDataModel backgroundDataModel, SceneNode parentSceneNode, ExchangeSceneProvider sceneProvider)
        {
            // A physical-sky background produces no node at all.
            if (backgroundDataModel.EnablePhysicalSky)
            {
                return;
            }

            SceneNode node = sceneProvider.CreateSceneNode(backgroundDataModel.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            data.EnvironmentData = new EnvironmentData() { Name = backgroundDataModel.Name };

            // Only Image and Color types are mapped; other background types leave the environment
            // type at its default.
            if (backgroundDataModel.BackgroundType == BackgroundType.Image)
            {
                data.EnvironmentData.Type = EnvironmentData.EnvironmentType.Image;
            }
            else if (backgroundDataModel.BackgroundType == BackgroundType.Color)
            {
                data.EnvironmentData.Type = EnvironmentData.EnvironmentType.Color;
            }

            data.EnvironmentData.Brightness.DefaultValue = backgroundDataModel.Brightness;
            data.EnvironmentData.Color.DefaultValue = ExchangeBasicTypesConverter.Convert(backgroundDataModel.Color);
            data.EnvironmentData.FlipImageX = backgroundDataModel.FlipImageX;
            data.EnvironmentData.GammaCorrection.DefaultValue = backgroundDataModel.GammaCorrection;
            data.EnvironmentData.ImageCenterHeight.DefaultValue = backgroundDataModel.ImageCenterHeight;
            data.EnvironmentData.Radius.DefaultValue = backgroundDataModel.Radius;
            data.EnvironmentData.Reflectivity.DefaultValue = backgroundDataModel.Reflectivity;
            data.EnvironmentData.Rotation.DefaultValue = backgroundDataModel.Rotation;
            data.EnvironmentData.ShadowIntensity.DefaultValue = backgroundDataModel.ShadowIntensity;
            data.EnvironmentData.ShowInEnvironmentOnly = backgroundDataModel.ShowInEnvironmentOnly;
            data.EnvironmentData.EnableGroundShadow = backgroundDataModel.EnableGroundShadow;
            data.EnvironmentData.FadedGroundShadow = backgroundDataModel.FadedGroundShadow;

            if (backgroundDataModel.Texture != null)
            {
                data.EnvironmentData.EnvironmentTextureData = this.textureDataBuilder.BuildTextureData(backgroundDataModel.Texture, backgroundDataModel.Texture.TextureOperations);
            }
        }

        private void AddBackgroundPlateToScene(IBackgroundPlateDataModel plateDataModel, SceneNode parentSceneNode, ExchangeSceneProvider sceneProvider)
        {
            SceneNode node = sceneProvider.CreateSceneNode(plateDataModel.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            data.EnvironmentData = new EnvironmentData();
            // The plate's own TextureOperations are used, not those stored on the texture.
            data.EnvironmentData.BackgroundPlateTextureData = this.textureDataBuilder.BuildTextureData(plateDataModel.Texture, plateDataModel.TextureOperations);
        }

        private void AddForegroundPlateToScene(IForegroundPlateDataModel plateDataModel, SceneNode parentSceneNode, ExchangeSceneProvider sceneProvider)
        {
            SceneNode node = sceneProvider.CreateSceneNode(plateDataModel.Name, parentSceneNode);
            SceneNodeData data = sceneProvider.CreateSceneNodeData(node);
            data.EnvironmentData = new EnvironmentData();
            // The same as the background plate, but the texture is stored in the foreground plate
            // slot of a separate environment node.
            data.EnvironmentData.ForegroundPlateTextureData = this.textureDataBuilder.BuildTextureData(plateDataModel.Texture, plateDataModel.TextureOperations);
        }
    }
}
