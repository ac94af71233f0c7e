/*
 * Converts animation nodes from the file node table in fileSubtree into runtime animation data
 * models. ConvertAnimationNode picks a branch by node type, copies that type's properties and
 * optional color, and builds child content: keyframes through ConvertKeyframeNode, sequence
 * entries through ConvertMaterialNode or ConvertCameraNode, and nested animations by calling
 * itself. PatchAnimationReferences then walks an already converted tree and adds sequence time
 * points again, this time taking the referenced models from runtimeTable, so it must run after
 * those models are registered there. ConvertInventoryTextures returns a lazy projection of texture
 * nodes through ConvertTextureNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daldarix.Common.Base.Animation;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Project.Animation;
using Daldarix.Common.Project.Nodes;


namespace Daldarix.Common.DataModel.DataProvider
{
    public partial class FileToRuntimeConverter
    {
        /// <summary>
        /// Returns null when the id is Guid.Empty or not in the node table, a runtime model when
        /// the node matches one of seven handled types, and throws otherwise. The branches use `is`
        /// tests in a fixed order, so a node type deriving from an earlier-tested type would be
        /// taken by that earlier branch.
        /// </summary>
        internal IAnimationDataModel ConvertAnimationNode(Guid nodeId)
        {
            // Checking ContainsKey before the indexer makes a missing id yield null instead of a
            // KeyNotFoundException.
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                BaseNode baseFileNode = fileSubtree.NodeTable[nodeId];

                // Path nodes become keyframed runtime models with their keyframes attached below.
                if (baseFileNode is AnimationPathNode)
                {
                    AnimationPathNode pathFileNode = (AnimationPathNode)baseFileNode;

                    KeyframedAnimationDataModel pathRuntimeNode = new KeyframedAnimationDataModel();

                    // The Guid is copied unchanged so runtime and file nodes share an identity,
                    // which later lookups by Guid depend on.
                    pathRuntimeNode.Active = pathFileNode.Active;
                    pathRuntimeNode.Guid = pathFileNode.Guid;
                    pathRuntimeNode.Name = pathFileNode.Name;
                    pathRuntimeNode.LoopEndSegmentLength = pathFileNode.LoopEndSegmentLength;
                    pathRuntimeNode.VisualizationDisplaySegmentOrientation = pathFileNode.VisualizationDisplaySegmentOrientation;
                    pathRuntimeNode.VisualizationPulseRate = pathFileNode.VisualizationPulseRate;
                    pathRuntimeNode.VisualizationSegmentTime = pathFileNode.VisualizationSegmentTime;
                    pathRuntimeNode.VisualizationThickness = pathFileNode.VisualizationThickness;
                    pathRuntimeNode.EnableAutoKeyframing = pathFileNode.EnableAutoKeyframing;
                    pathRuntimeNode.EnableQuaternionRotation = pathFileNode.EnableQuaternionRotation;
                    pathRuntimeNode.LoopMethod = pathFileNode.LoopMethod;
                    pathRuntimeNode.IsLocked = pathFileNode.IsLocked;
                    pathRuntimeNode.RibbonEnabled = pathFileNode.RibbonEnabled;
                    pathRuntimeNode.KeyframeTangentRuleIn = pathFileNode.KeyframeTangentRuleIn;
                    pathRuntimeNode.KeyframeTangentRuleOut = pathFileNode.KeyframeTangentRuleOut;
                    pathRuntimeNode.IsFixedTime = pathFileNode.IsFixedTime;
                    pathRuntimeNode.TimeZoneId = pathFileNode.TimeZoneId;

                    // Color is optional; when the file node has none, ElementColor keeps whatever
                    // default the runtime model gives it.
                    SimpleColorNode colorNode = pathFileNode.ColorInfo;

                    if (colorNode != null)
                    {
                        pathRuntimeNode.ElementColor = new SimpleColorInfo
                        {
                            Color = colorNode.ElementColor
                        };
                    }
                                        
                    // Keyframes are resolved by id through the same node table, in list order. Ids
                    // that are empty or absent give null and are skipped, but an id naming a
                    // non-keyframe node makes ConvertKeyframeNode throw an InvalidCastException.
                    foreach (Guid keyframeNodeId in pathFileNode.AnimationKeyframeNodeGuidList)
                    {
                        IAnimationKeyframeDataModel keyframeRuntimeNode = ConvertKeyframeNode(keyframeNodeId);

                        if (keyframeRuntimeNode != null)
                        {
                            pathRuntimeNode.AddAnimationKeyframe(keyframeRuntimeNode);
                        }
                    }

                    return pathRuntimeNode;
                }

                // Rotation nodes copy only identity, loop and lock state here; timing and geometry
                // come from the optional RotationAnimationData block.
                if (baseFileNode is RotationAnimationNode)
                {
                    var rotationFileNode = (RotationAnimationNode)baseFileNode;
                    var rotationRuntimeNode = new RotationAnimationDataModel
                    {
                        Active = rotationFileNode.Active,
                        Guid = rotationFileNode.Guid,
                        Name = rotationFileNode.Name,

                        LoopMethod = rotationFileNode.LoopMethod,
                        IsLocked = rotationFileNode.IsLocked,
                    };

                    SimpleColorNode colorNode = rotationFileNode.ColorInfo;
                    if (colorNode is not null)
                    {
                        rotationRuntimeNode.ElementColor = new SimpleColorInfo
                        {
                            Color = colorNode.ElementColor,
                        };
                    }

                    // When RotationAnimationData is null, axis, center, easing, start time,
                    // duration and total rotation all stay at the runtime model's defaults.
                    if (rotationFileNode.RotationAnimationData is not null)
                    {
                        rotationRuntimeNode.AxisOfRotation = rotationFileNode.RotationAnimationData.AxisOfRotation;
                        rotationRuntimeNode.CenterOfRotation = rotationFileNode.RotationAnimationData.CenterOfRotation;
                        rotationRuntimeNode.RotateAroundAimTarget = rotationFileNode.RotationAnimationData.RotateAroundAimTarget;
                        rotationRuntimeNode.EaseIn = rotationFileNode.RotationAnimationData.EaseIn;
                        rotationRuntimeNode.EaseOut = rotationFileNode.RotationAnimationData.EaseOut;
                        // Duration is derived from the stored time span rather than copied:
                        // MinTime 2 and MaxTime 7 give StartTime 2 and Duration 5.
                        rotationRuntimeNode.Duration = rotationFileNode.RotationAnimationData.MaxTime - rotationFileNode.RotationAnimationData.MinTime;
                        rotationRuntimeNode.StartTime = rotationFileNode.RotationAnimationData.MinTime;
                        rotationRuntimeNode.TotalRotation = rotationFileNode.RotationAnimationData.TotalRotation;
                    }

                    return rotationRuntimeNode;
                }

                // Video texture nodes store StartTime and Duration directly, so no span arithmetic
                // is needed here.
                if (baseFileNode is VideoTextureAnimationNode)
                {
                    // The preceding `is` check guarantees this `as` cast is non-null.
                    VideoTextureAnimationNode videoTextureFileNode = baseFileNode as VideoTextureAnimationNode;

                    VideoTextureAnimationDataModel videoTextureRuntimeNode = new VideoTextureAnimationDataModel();

                    videoTextureRuntimeNode.Guid = videoTextureFileNode.Guid;
                    videoTextureRuntimeNode.Name = videoTextureFileNode.Name;
                    videoTextureRuntimeNode.Duration = videoTextureFileNode.Duration;
                    videoTextureRuntimeNode.StartTime = videoTextureFileNode.StartTime;
                    videoTextureRuntimeNode.Active = videoTextureFileNode.Active;
                    videoTextureRuntimeNode.IsLocked = videoTextureFileNode.IsLocked;
                    videoTextureRuntimeNode.LoopMethod = videoTextureFileNode.LoopMethod;

                    SimpleColorNode colorNode = videoTextureFileNode.ColorInfo;

                    if (colorNode != null)
                    {
                        videoTextureRuntimeNode.ElementColor = new SimpleColorInfo
                        {
                            Color = colorNode.ElementColor
                        };
                    }
                    return videoTextureRuntimeNode;
                }

                // Material sequence nodes map time points to material child nodes by Guid.
                if (baseFileNode is MaterialSequenceAnimationNode)
                {
                    MaterialSequenceAnimationNode materialSequenceFileNode = (MaterialSequenceAnimationNode)baseFileNode;

                    MaterialSequenceAnimationDataModel materialSequenceRuntimeNode = new MaterialSequenceAnimationDataModel();

                    materialSequenceRuntimeNode.Active = materialSequenceFileNode.Active;
                    materialSequenceRuntimeNode.Guid = materialSequenceFileNode.Guid;
                    materialSequenceRuntimeNode.Name = materialSequenceFileNode.Name;
                    materialSequenceRuntimeNode.LoopMethod = materialSequenceFileNode.LoopMethod;
                    materialSequenceRuntimeNode.IsLocked = materialSequenceFileNode.IsLocked;

                    SimpleColorNode colorNode = materialSequenceFileNode.ColorInfo;

                    if (colorNode != null)
                    {
                        materialSequenceRuntimeNode.ElementColor = new SimpleColorInfo
                        {
                            Color = colorNode.ElementColor
                        };
                    }

                    // The empty sequence is attached to the model before it is filled, so the
                    // model holds the same instance that the loop populates.
                    SequenceAnimationData<IInventoryMaterialDataModel> sequenceAnimationData = new SequenceAnimationData<IInventoryMaterialDataModel>();

                    materialSequenceRuntimeNode.SequenceAnimationData = sequenceAnimationData;

                    // For each time key the stored Guid is accepted only if a direct child node
                    // has that Guid; the Where/Select/FirstOrDefault chain returns that same Guid
                    // or Guid.Empty. Example: key 1.5 holding Guid G adds ConvertMaterialNode(G)
                    // at 1.5 when a child has Guid G, and adds nothing when none does.
                    foreach (float timePoint in materialSequenceFileNode.GuidSequenceAnimationData.GetAllKeys())
                    {
                        Guid materialNodeGuid = materialSequenceFileNode.GuidSequenceAnimationData.GetValue(timePoint);
                        Guid materialDataModelGuid = materialSequenceFileNode.ChildNodes.Where(childNode => childNode.Guid.Equals(materialNodeGuid)).Select(childNode => childNode.Guid).FirstOrDefault();

                        if (materialDataModelGuid != Guid.Empty)
                        {
                            // ConvertMaterialNode is called once per time point, so two keys
                            // naming the same child lead to two conversion calls.
                            InventoryMaterialDataModel inventoryMaterialDataModel = ConvertMaterialNode(materialDataModelGuid);
                            sequenceAnimationData.AddTimePoint(timePoint, inventoryMaterialDataModel);
                        }
                    }

                    return materialSequenceRuntimeNode;
                }

                // Camera sequence nodes fill their sequence the same way as material sequences,
                // with cameras in place of materials, and then also collect camera switch
                // keyframes.
                if (baseFileNode is CameraSequenceAnimationNode)
                {
                    CameraSequenceAnimationNode cameraSequenceFileNode = (CameraSequenceAnimationNode)baseFileNode;

                    CameraSequenceAnimationDataModel cameraSequenceRuntimeNode = new CameraSequenceAnimationDataModel();

                    cameraSequenceRuntimeNode.Active = cameraSequenceFileNode.Active;
                    cameraSequenceRuntimeNode.Guid = cameraSequenceFileNode.Guid;
                    cameraSequenceRuntimeNode.Name = cameraSequenceFileNode.Name;
                    cameraSequenceRuntimeNode.LoopMethod = cameraSequenceFileNode.LoopMethod;

                    SimpleColorNode colorNode = cameraSequenceFileNode.ColorInfo;

                    if (colorNode != null)
                    {
                        cameraSequenceRuntimeNode.ElementColor = new SimpleColorInfo
                        {
                            Color = colorNode.ElementColor
                        };
                    }

                    SequenceAnimationData<ICameraDataModel> sequenceAnimationData = new SequenceAnimationData<ICameraDataModel>();

                    cameraSequenceRuntimeNode.SequenceAnimationData = sequenceAnimationData;

                    foreach (float timePoint in cameraSequenceFileNode.GuidSequenceAnimationData.GetAllKeys())
                    {
                        Guid cameraNodeGuid = cameraSequenceFileNode.GuidSequenceAnimationData.GetValue(timePoint);
                        Guid cameraDataModelGuid = cameraSequenceFileNode.ChildNodes.Where(childNode => childNode.Guid.Equals(cameraNodeGuid)).Select(childNode => childNode.Guid).FirstOrDefault();

                        if (cameraDataModelGuid != Guid.Empty)
                        {
                            CameraDataModel cameraDataModel = ConvertCameraNode(cameraDataModelGuid);
                            sequenceAnimationData.AddTimePoint(timePoint, cameraDataModel);
                        }
                    }

                    // A second pass over the children picks out camera switch keyframes; the `as`
                    // cast returns null for cameras and any other child type, which are skipped.
                    // Keyframes are added in child order.
                    foreach (BaseNode childNode in cameraSequenceFileNode.ChildNodes)
                    {
                        CameraSwitchKeyframeNode cameraSwitchKeyframeFileNode = childNode as CameraSwitchKeyframeNode;
                        if (cameraSwitchKeyframeFileNode != null)
                        {
                            CameraSwitchKeyframeDm cameraSwitchKeyframeRuntimeNode = new CameraSwitchKeyframeDm()
                            {
                                Guid = cameraSwitchKeyframeFileNode.Guid,
                                Name = cameraSwitchKeyframeFileNode.Name,
                                Time = cameraSwitchKeyframeFileNode.Time,
                                Hidden = cameraSwitchKeyframeFileNode.Hidden,
                            };

                            cameraSequenceRuntimeNode.Keyframes.Add(cameraSwitchKeyframeRuntimeNode);
                        }
                    }

                    return cameraSequenceRuntimeNode;
                }

                // Display objects refer to this type as 'bakedAnimation'.

                if (baseFileNode is FrameSequenceAnimationNode)
                {
                    // Frame sequence nodes are converted to BakedAnimationDataModel, matching the
                    // 'bakedAnimation' name noted above.
                    FrameSequenceAnimationNode frameSequenceFileNode = (FrameSequenceAnimationNode)baseFileNode;

                    BakedAnimationDataModel frameSequenceAnimationDm = new BakedAnimationDataModel();

                    frameSequenceAnimationDm.Active = frameSequenceFileNode.Active;
                    frameSequenceAnimationDm.Guid = frameSequenceFileNode.Guid;
                    frameSequenceAnimationDm.Name = frameSequenceFileNode.Name;
                    frameSequenceAnimationDm.RibbonEnabled = frameSequenceFileNode.RibbonEnabled;
                    frameSequenceAnimationDm.StartTime = frameSequenceFileNode.MinTime;
                    // Duration reads the StartTime assigned on the previous line, so that
                    // assignment must come first: MinTime 0.5 and MaxTime 3 give Duration 2.5.
                    frameSequenceAnimationDm.Duration = frameSequenceFileNode.MaxTime - frameSequenceAnimationDm.StartTime;
                    frameSequenceAnimationDm.AssetHandle = frameSequenceFileNode.AssetHandle;
                    frameSequenceAnimationDm.VisualizationDisplaySegmentOrientation = frameSequenceFileNode.VisualizationDisplaySegmentOrientation;
                    frameSequenceAnimationDm.VisualizationPulseRate = frameSequenceFileNode.VisualizationPulseRate;
                    frameSequenceAnimationDm.VisualizationSegmentTime = frameSequenceFileNode.VisualizationSegmentTime;
                    frameSequenceAnimationDm.VisualizationThickness = frameSequenceFileNode.VisualizationThickness;

                    SimpleColorNode colorNode = frameSequenceFileNode.ColorInfo;

                    if (colorNode != null)
                    {
                        frameSequenceAnimationDm.ElementColor = new SimpleColorInfo
                        {
                            Color = colorNode.ElementColor
                        };
                    }

                    return frameSequenceAnimationDm;
                }

                // Grouped nodes hold a mix of keyframe children and nested animation children.
                if (baseFileNode is GroupedAnimationNode groupedFileNode)
                {
                    var groupedRuntimeNode = new GroupedAnimationDm
                    {
                        Guid = groupedFileNode.Guid,
                        Name = groupedFileNode.Name,
                        Active = groupedFileNode.Active,
                        IsLocked = groupedFileNode.IsLocked,
                        LoopMethod = groupedFileNode.LoopMethod
                    };

                    SimpleColorNode colorNode = groupedFileNode.ColorInfo;
                    if (colorNode != null)
                    {
                        groupedRuntimeNode.ElementColor = new SimpleColorInfo
                        {
                            Color = colorNode.ElementColor
                        };
                    }

                    // Each child is either a keyframe, copied shallowly, or handed to
                    // ConvertAnimationNode. A nested child absent from the node table returns null
                    // and is skipped, while a present child of an unhandled type throws
                    // NotSupportedException and aborts the whole group.
                    foreach (var childNode in groupedFileNode.ChildNodes)
                    {
                        if (childNode is AnimationKeyframeNode)
                        {
                            var keyframeFileNode = (AnimationKeyframeNode)childNode;

                            // Group keyframes get only Guid, Name and Time; unlike
                            // ConvertKeyframeNode, no channel data or flags are copied.
                            var keyframeRuntimeNode = new AnimationKeyframeDataModel
                            {
                                Guid = keyframeFileNode.Guid,
                                Name = keyframeFileNode.Name,
                                Time = keyframeFileNode.Time
                            };

                            groupedRuntimeNode.Keyframes.Add(keyframeRuntimeNode);

                        }
                        else
                        {
                            // Recursion converts nested groups depth first, so a whole subtree is
                            // built before it is attached here.
                            var nestedRuntimeNode = ConvertAnimationNode(childNode.Guid);
                            if (nestedRuntimeNode != null)
                            {
                                groupedRuntimeNode.Animations.Add(nestedRuntimeNode);

                                // Parent is set by reflection on the nested model's runtime type.
                                // First throws InvalidOperationException if no public property is
                                // named Parent, and GetSetMethod returns null for a property
                                // without a public setter, which would make Invoke fail with a
                                // NullReferenceException.
                                nestedRuntimeNode.GetType().GetProperties()
                                    .First(prop => prop.Name.Equals("Parent"))
                                    .GetSetMethod()
                                    .Invoke(nestedRuntimeNode, new object[] { groupedRuntimeNode });
                            }
                        }
                    }

                    return groupedRuntimeNode;
                }

                // Reached only when the id exists in the table but matches none of the seven
                // handled node types.
                throw new NotSupportedException();
            }

            return null;
        }

        /// <summary>
        /// Returns null for an empty or unknown id. Otherwise the node is cast directly to
        /// AnimationKeyframeNode, so an id naming any other node type throws InvalidCastException.
        /// </summary>
        internal IAnimationKeyframeDataModel ConvertKeyframeNode(Guid nodeId)
        {
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                AnimationKeyframeNode keyframeFileNode = (AnimationKeyframeNode)(fileSubtree.NodeTable[nodeId]);

                AnimationKeyframeDataModel keyframeRuntimeNode = new AnimationKeyframeDataModel();

                // The channel set is attached before the loop because channels are registered
                // through keyframeRuntimeNode.ChannelData, which must already be non-null.
                AnimationKeyframeChannelSet keyframeChannelSet = new AnimationKeyframeChannelSet();

                keyframeRuntimeNode.ChannelData = keyframeChannelSet;

                keyframeRuntimeNode.Active = keyframeFileNode.Active;
                keyframeRuntimeNode.Guid = keyframeFileNode.Guid;
                keyframeRuntimeNode.IsBeingSimulated = keyframeFileNode.IsBeingSimulated;
                keyframeRuntimeNode.IsLocked = keyframeFileNode.IsLocked;
                keyframeRuntimeNode.Name = keyframeFileNode.Name;
                keyframeRuntimeNode.Time = keyframeFileNode.Time;
                keyframeRuntimeNode.Hidden = keyframeFileNode.Hidden;

                // Each file channel becomes a new runtime channel holding its value and a fresh
                // copy of its curve parameters. CurveParameters is dereferenced without a check,
                // so every channel must carry one.
                foreach (string channelId in keyframeFileNode.ChannelData.GetChannelIds())
                {
                    KeyframeChannelData channelData = keyframeFileNode.ChannelData.GetChannelData(channelId);

                    KeyframeCurveParametersData curveParameters = channelData.CurveParameters;

                    AnimationKeyframeChannel animationKeyframeChannel = new AnimationKeyframeChannel();

                    AnimationKeyframeCurveParameters animationKeyframeCurveParameters = new AnimationKeyframeCurveParameters();

                    animationKeyframeChannel.Value = channelData.Value;

                    animationKeyframeCurveParameters.EaseIn = curveParameters.EaseIn;
                    animationKeyframeCurveParameters.EaseOut = curveParameters.EaseOut;
                    animationKeyframeCurveParameters.TangentIn = curveParameters.TangentIn;
                    animationKeyframeCurveParameters.TangentOut = curveParameters.TangentOut;
                    animationKeyframeCurveParameters.TensionIn = curveParameters.TensionIn;
                    animationKeyframeCurveParameters.TensionOut = curveParameters.TensionOut;
                    // Tangent rules go through ConvertKeyframeTangentRule, which folds five file
                    // rules into three runtime rules.
                    animationKeyframeCurveParameters.TangentRuleIn = ConvertKeyframeTangentRule(curveParameters.TangentRuleIn);
                    animationKeyframeCurveParameters.TangentRuleOut = ConvertKeyframeTangentRule(curveParameters.TangentRuleOut);

                    animationKeyframeChannel.CurveParameters = animationKeyframeCurveParameters;

                    // Channels are registered under the same channel id they had in the file node.
                    keyframeRuntimeNode.ChannelData.RegisterChannelData(channelId, animationKeyframeChannel);
                }

                return keyframeRuntimeNode;
            }

            return null;
        }

        /// <summary>
        /// Maps Cardinal and Mirrored to Smooth, Fixed and Weighted to Fixed, and Jump to Jump. The
        /// mapping loses information: a runtime Smooth rule cannot tell which of the two file rules
        /// it came from.
        /// </summary>
        private static AnimationKeyframeTangentRule ConvertKeyframeTangentRule(KeyframeCurveParametersData.KeyframeTangentRule rule)
        {
            switch (rule)
            {
                case KeyframeCurveParametersData.KeyframeTangentRule.Cardinal:
                    return AnimationKeyframeTangentRule.Smooth;
                case KeyframeCurveParametersData.KeyframeTangentRule.Fixed:
                    return AnimationKeyframeTangentRule.Fixed;
                case KeyframeCurveParametersData.KeyframeTangentRule.Mirrored:
                    return AnimationKeyframeTangentRule.Smooth;
                case KeyframeCurveParametersData.KeyframeTangentRule.Jump:
                    return AnimationKeyframeTangentRule.Jump;
                case KeyframeCurveParametersData.KeyframeTangentRule.Weighted:
                    return AnimationKeyframeTangentRule.Fixed;
                // Any enum value not listed above, including values cast from out-of-range
                // integers, becomes Smooth.
                default:
                    return AnimationKeyframeTangentRule.Smooth;
            }
        }

        /// <summary>
        /// Walks every model reachable through Traverse and, for each material or camera sequence,
        /// adds its time points again with models taken from runtimeTable. Unlike
        /// ConvertAnimationNode, it does not restrict the lookups to child nodes. Each sequence
        /// model's Guid must be in fileSubtree.NodeTable and each referenced Guid must already be
        /// in runtimeTable, or the indexer lookups fail.
        /// </summary>
        private void PatchAnimationReferences(IBaseDataModel rootDataModel)
        {
            // The Where filter ensures the following Select cast cannot fail.
            foreach (IMaterialSequenceAnimationDataModel materialSequenceDm in rootDataModel.Traverse().Where(dataModel => dataModel is IMaterialSequenceAnimationDataModel).Select(dataModel => (IMaterialSequenceAnimationDataModel)dataModel))
            {
                MaterialSequenceAnimationNode materialSequenceFileNode = (MaterialSequenceAnimationNode)(fileSubtree.NodeTable[materialSequenceDm.Guid]);

                // The cast requires the concrete
                // SequenceAnimationData<IInventoryMaterialDataModel>, which is the type
                // ConvertAnimationNode assigns.
                SequenceAnimationData<IInventoryMaterialDataModel> materialSequenceAnimationData = (SequenceAnimationData<IInventoryMaterialDataModel>)(materialSequenceDm.SequenceAnimationData);

                foreach (float timePoint in materialSequenceFileNode.GuidSequenceAnimationData.GetAllKeys())
                {
                    Guid assetNodeGuid = materialSequenceFileNode.GuidSequenceAnimationData.GetValue(timePoint);

                    // The runtimeTable entry must implement IInventoryMaterialDataModel, or this
                    // cast throws InvalidCastException.
                    IInventoryMaterialDataModel materialDataModel = (IInventoryMaterialDataModel)(runtimeTable[assetNodeGuid]);

                    materialSequenceAnimationData.AddTimePoint(timePoint, materialDataModel);
                }
            }

            // Camera sequences are patched the same way, with ICameraDataModel entries taken from
            // runtimeTable.
            foreach (ICameraSequenceAnimationDataModel cameraSequenceDm in rootDataModel.Traverse().Where(dataModel => dataModel is ICameraSequenceAnimationDataModel).Select(dataModel => (ICameraSequenceAnimationDataModel)dataModel))
            {
                CameraSequenceAnimationNode cameraSequenceFileNode = (CameraSequenceAnimationNode)(fileSubtree.NodeTable[cameraSequenceDm.Guid]);

                SequenceAnimationData<ICameraDataModel> cameraSequenceAnimationData = (SequenceAnimationData<ICameraDataModel>)(cameraSequenceDm.SequenceAnimationData);

                foreach (float timePoint in cameraSequenceFileNode.GuidSequenceAnimationData.GetAllKeys())
                {
                    Guid assetNodeGuid = cameraSequenceFileNode.GuidSequenceAnimationData.GetValue(timePoint);

                    ICameraDataModel cameraDataModel = (ICameraDataModel)(runtimeTable[assetNodeGuid]);

                    cameraSequenceAnimationData.AddTimePoint(timePoint, cameraDataModel);
                }
            }
        }

        /// <summary>
        /// The result is deferred LINQ, so ConvertTextureNode runs only when the sequence is
        /// enumerated, once per texture node on each enumeration, in NodeTable.Values order. The
        /// `as` cast follows a type filter and so never yields null.
        /// </summary>
        private IEnumerable<InventoryTextureDataModel> ConvertInventoryTextures()
        {
            return fileSubtree.NodeTable.Values
                                        .Where(node => node is InventoryTextureNode)
                                        .Select(node => node as InventoryTextureNode)
                                        .Select(node => ConvertTextureNode(node.Guid));
        }
    }
}
