/*
 * Builds baked, per-sample animation for one scene node and one named animation set. It first
 * makes sure the node's source is loaded into the data store through the base class. It then reads
 * the node's matrix sequence for that set and, when the node has camera data, its vertical field
 * of view sequence. A matrix sequence, when present, fixes the sample rate, start time and count,
 * and the field of view sequence must agree with it or it is dropped. One channel set is emitted
 * per sample and the list is wrapped with the sample rate, or null is returned when there are no
 * samples.
 */
namespace Daldarix.Common.Import.Processors
{
    using System.Collections.Generic;

    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.Maths;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;
    using Daldarix.Common.Import.Requests;
    using Daldarix.Common.Import.Utility;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.Progress;

    public class BakedAnimationRequestProcessor : ImportDataStoreDependentProcessor<ImportRequestBakedAnimation, BakedAnimationData>
    {
        private static ILog Log = LogManager.GetLogger();

        public BakedAnimationRequestProcessor(IImportDataSourceManager importDataSourceManager)
            : base(importDataSourceManager)
        {
        }

        public override BakedAnimationData ProcessRequest(ImportRequestBakedAnimation request, IImportDataStore dataStore, IImportMappingApplicator importMappingApplicator, IProgressState progressState)
        {
            // Ensure that the imported SceneNode is loaded up in the importer's data store
            using (progressState.CreateTask(0.05f))
            {
                // The single node id is reduced by the base class to its source URI. Null
                // processor settings and a null mapping applicator are passed, so every other
                // source in the store is removed, this source is loaded only if missing, and no
                // mapping rebuild happens.
                this.UpdateImportDataStore(dataStore, new[] { request.SceneNodeId }, null, null, progressState);                
            }

            using (progressState.CreateTask(1.0f))
            {
                var sceneNodeData = dataStore.GetData(request.SceneNodeId);

                var channelSets = new List<IAnimationKeyframeChannelSet>();
                List<Daldarix.Exchange.Common.Types.Matrix34> localTransformItems = null;
                List<float> vFovItems = null;

                // -1 marks that no sequence has been found yet. When no sequence matches,
                // numSamples stays 0 and the method returns null before these values are used.
                var samplesPerSecond = -1.0f;
                var animStartTime = -1.0f;
                var numSamples = 0;
                // TryGetValue leaves localTransformItems null when the set name is missing, and
                // that null later decides whether Position and Target channels are written.
                if (sceneNodeData.LocalTransformationData != null && sceneNodeData.LocalTransformationData.InheritableTransformationMatrix.ContainsAnimationData
                    && sceneNodeData.LocalTransformationData.InheritableTransformationMatrix.AnimationSetNameToMatrixSequenceDictionary.TryGetValue(request.AnimationSetName, out localTransformItems))
                {
                    samplesPerSecond = sceneNodeData.LocalTransformationData.InheritableTransformationMatrix.MatrixSamplesPerSecond;
                    animStartTime = sceneNodeData.LocalTransformationData.InheritableTransformationMatrix.AnimStartTime;
                    numSamples = localTransformItems.Count;
                }

                // There may be an optional camera vFov animation in the render node from the camera export. So check for that too.
                if (sceneNodeData.CameraData != null && sceneNodeData.CameraData.VerticalFieldOfView.ContainsAnimationData
                    && sceneNodeData.CameraData.VerticalFieldOfView.AnimationSetNameToSequenceDictionary.TryGetValue(request.AnimationSetName, out vFovItems))
                {
                    // Position was found first, so the field of view must match its rate and start
                    // time (compared with FloatingEqual) and its exact count. For example, 60
                    // matrices at 30 samples per second against a 61-entry vFov list drops the
                    // vFov and keeps the position.
                    if (localTransformItems != null)
                    {
                        // Pre-pop fail if channels don't match up
                        if (!MathHelpers.FloatingEqual(sceneNodeData.CameraData.VerticalFieldOfView.SamplesPerSecond, samplesPerSecond)
                            || !MathHelpers.FloatingEqual(sceneNodeData.CameraData.VerticalFieldOfView.AnimStartTime, animStartTime)
                            || vFovItems.Count != numSamples)
                        {
                            Log.Warn("Baked animation channels for Position and Camera vFov don't match! Ignoring vFov!");
                            vFovItems = null;
                        }
                    }
                    else
                    {
                        // With no position sequence, the field of view alone sets the timing and
                        // the sample count.
                        samplesPerSecond = sceneNodeData.CameraData.VerticalFieldOfView.SamplesPerSecond;
                        animStartTime = sceneNodeData.CameraData.VerticalFieldOfView.AnimStartTime;
                        numSamples = vFovItems.Count;
                    }
                }

                var hasCamera = sceneNodeData.CameraData != null;
                
                // Any list still non-null here holds exactly numSamples entries, because a
                // mismatching vFov list was set to null above.
                for (int i = 0; i < numSamples; ++i)
                {
                    var channelSet = new AnimationKeyframeChannelSet();
                                        
                    if (localTransformItems != null)
                    {
                        var localTransform = ExchangeBasicTypesConverter.Convert(localTransformItems[i]);
                        channelSet.SetMatrix34("Position", localTransform);

                        // The position node has no orientation, so we can't resolve an orthonormal forward vector with the up vector.
                        // For rendering purposes, we therefore need to trick it by providing a target position - which is just a matrix translation mapped along the orientation - for the target node
                        if (hasCamera)
                        {
                            // Target is only written for camera nodes that also have a position
                            // matrix. It is the local transform multiplied by a translation built
                            // from its negated C member.
                            var translation = -localTransform.C;
                            var targetTransform = Matrix34.Multiply(localTransform, Matrix34.Translation(translation));
                            channelSet.SetMatrix34("Target", targetTransform);
                        }
                    }

                    if (vFovItems != null)
                    {
                        // The vFov value is stored per sample as a float channel alongside any
                        // matrices in the same set.
                        channelSet.SetFloat("PerspectiveVFieldOfView", vFovItems[i]);
                    }

                    channelSets.Add(channelSet);
                }

                // Zero sets means neither sequence was found for the set name, or the sequence
                // that was found was empty.
                if (channelSets.Count <= 0)
                {
                    Log.Error("Cannot add animation data for 0 samples!!  BakedAnimationRequestProcessor::ProcessRequest");
                    return null;
                }

                // Only the rate is passed on; animStartTime takes part in the match check but is
                // not stored in the result.
                return new BakedAnimationData(channelSets, samplesPerSecond);
            }
        }
    }
}
