/*
 * Builds instance transforms that describe how a part moves over a short window after the current
 * playback time, for motion blur. Each Derive method resolves the part through the animation data
 * provider, then samples a local or world matrix at the current time and TIMEDIFF later. If the
 * two samples match within 1e-4, the result is a plain static transform. Otherwise the transform
 * is built from both samples, and, if the details ask for motion transforms, AddMotionTransforms
 * fills in extra samples. The number of extra samples is either fixed or chosen by
 * DoAdaptiveKeyframing.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Class for creating InstanceTransforms information for MotionBlur support. These
    /// derivation methods should support animated objects, and should probably eventually live
    /// somewhere else in a mapper class.
    /// </summary>
    public class MotionBlurDerivator
    {
        readonly IAnimationPoserManager animationPoserManager;
        readonly IAnimationPlaybackManager animationPlaybackManager;
        readonly IAnimationDataProvider animationDataProvider;
        readonly AnimatedWorldTransformCalculator worldTransformCalc;

        /// <summary>
        /// The length of the sampled motion window, in the same units as the playback manager's
        /// CurrentTime.
        /// </summary>
        const float TIMEDIFF = 0.06f;

        public MotionBlurDerivator(IAnimationPoserManager animationPoserManager, IAnimationPlaybackManager animationPlaybackManager, IAnimationDataProvider animationDataProvider, AnimatedWorldTransformCalculator worldTransformCalc)
        {
            this.animationPoserManager = animationPoserManager;
            this.worldTransformCalc = worldTransformCalc;
            this.animationDataProvider = animationDataProvider;
            this.animationPlaybackManager = animationPlaybackManager;
        }

        public InstanceTransform DerivePartMeshTransform(IPartInstanceDataModel part, RendererApiDetails details)
        {
            // The part is mapped to its document model and then back to its animation model. If
            // the first mapping fails, the part itself is used; if the second fails, the original
            // part is used, not the mapped one.
            var mappedPart = animationDataProvider.GetMappedDataModelAnimationToDocument(part) ?? part;
            var animPart = animationDataProvider.GetMappedDataModelDocumentToAnimation(mappedPart) ?? part;

            // The cast throws if the resolved part is not a world-positionable model. This method
            // and DeriveTransform sample local matrices, while DeriveWorldTransform samples world
            // matrices.
            var prevCalc = worldTransformCalc.GetLocalMatrix((IWorldPositionableDataModel)animPart, animationPlaybackManager.CurrentTime);
            var nextCalc = worldTransformCalc.GetLocalMatrix((IWorldPositionableDataModel)animPart, animationPlaybackManager.CurrentTime + TIMEDIFF);

            var trans = new InstanceTransform();

            // When the part barely moves over the window, a single static matrix is used and no
            // motion data is built.
            if (Matrix34.Matches(prevCalc, nextCalc, 1e-4f))
            {
                trans.Transform = prevCalc;
            }
            else
            {
                trans.BuildFromMatrices(new Matrix34[] { prevCalc, nextCalc }, TIMEDIFF);
                if (details.CameraAddMotionTransforms)
                    AddMotionTransforms(animPart, trans, prevCalc, nextCalc, details, 2);
            }
            

            return trans;
        }

        public InstanceTransform DeriveWorldTransform(IWorldPositionableDataModel part, RendererApiDetails details)
        {
            var mappedPart = animationDataProvider.GetMappedDataModelAnimationToDocument(part) ?? part;
            var animPart = animationDataProvider.GetMappedDataModelDocumentToAnimation(mappedPart) ?? part;

            var prevCalc = worldTransformCalc.GetWorldMatrix(animPart, animationPlaybackManager.CurrentTime);
            var nextCalc = worldTransformCalc.GetWorldMatrix(animPart, animationPlaybackManager.CurrentTime + TIMEDIFF);

            var trans = new InstanceTransform();

            if (Matrix34.Matches(prevCalc, nextCalc, 1e-4f))
            {
                trans.Transform = prevCalc;
            }
            else
            {
                trans.BuildFromMatrices(new Matrix34[] { prevCalc, nextCalc }, TIMEDIFF);
                if (details.CameraAddMotionTransforms)
                    AddMotionTransforms(animPart, trans, prevCalc, nextCalc, details, 2, true);
            }

            return trans;
        }

        public InstanceTransform DeriveTransform(IPositionableDataModel part, RendererApiDetails details)
        {
            var mappedPart = animationDataProvider.GetMappedDataModelAnimationToDocument(part) ?? part;
            var animPart = animationDataProvider.GetMappedDataModelDocumentToAnimation(mappedPart) ?? part;

            var prevCalc = worldTransformCalc.GetLocalMatrix((IWorldPositionableDataModel)animPart, animationPlaybackManager.CurrentTime);
            var nextCalc = worldTransformCalc.GetLocalMatrix((IWorldPositionableDataModel)animPart, animationPlaybackManager.CurrentTime + TIMEDIFF);

            var trans = new InstanceTransform();
            if (Matrix34.Matches(prevCalc, nextCalc, 1e-4f))
            {
                trans.Transform = prevCalc;
            }
            else
            {
                trans.BuildFromMatrices(new Matrix34[] { prevCalc, nextCalc }, TIMEDIFF);
                if (details.CameraAddMotionTransforms)
                    AddMotionTransforms(animPart, trans, prevCalc, nextCalc, details, 7); // produce 7 total keyframes
            }

            return trans;
        }

        public void AddMotionTransforms(IWorldPositionableDataModel animPart, InstanceTransform trans, Matrix34 a, Matrix34 b, RendererApiDetails details, int transformCount=7, bool worldSpace = false)
        {
            // The first two slots always hold the start and end poses passed in, unless adaptive
            // keyframing replaces the whole array below.
            trans.MotionTransforms = new Matrix34[transformCount];
            trans.MotionTransforms[0] = a;
            trans.MotionTransforms[1] = b;

            float dtime = TIMEDIFF;

            if (details.AdaptiveKeyframesForMotion)
            {
                int keyframeCount = DoAdaptiveKeyframing(animPart, TIMEDIFF, details.MaxAdaptiveKeyframes, details.VelocityThreshold, 2);
                // The keyframe count is at least 2, because DoAdaptiveKeyframing starts at 2 and
                // only grows, so the step divisor is never zero. For example, with 3 keyframes the
                // step is 0.03, and samples are taken at t, t+0.03 and t+0.06.
                trans.MotionTransforms = new Matrix34[keyframeCount];
                float step = TIMEDIFF / (keyframeCount - 1);
                // Samples are taken in the space of the passed poses: world when worldSpace is
                // set, local otherwise.
                for (int index = 0; index < keyframeCount; ++index)
                {
                    float sampleTime = animationPlaybackManager.CurrentTime + step * index;
                    trans.MotionTransforms[index] = worldSpace
                        ? worldTransformCalc.GetWorldMatrix(animPart, sampleTime)
                        : worldTransformCalc.GetLocalMatrix(animPart, sampleTime);
                }
                return;
            }

            // The offset shrinks faster each time because the decay itself is multiplied by 0.8.
            // The offsets come out as 0.048, then 0.03072, then about 0.0157, then 0.0064, so
            // later samples crowd toward the current time.
            float decay = 0.8f;
            for (int index = 2; index < transformCount; ++index)
            {
                dtime *= decay;
                // This fixed path always samples local matrices, whatever the worldSpace argument
                // says.
                var meshTransform = worldTransformCalc.GetLocalMatrix(animPart, animationPlaybackManager.CurrentTime + dtime);
                trans.MotionTransforms[index] = meshTransform;
                decay *= 0.8f;
            }
        }

        /// <summary>
        /// Adds keyframes until the motion between neighbouring keyframes stays below the velocity threshold
        /// or the maximum keyframe count is reached.
        /// </summary>
        private int DoAdaptiveKeyframing(IWorldPositionableDataModel animPart, float deltaTime, int maxKeyframes, float velocityThreshold, int keyframes = 2)
        {
            bool belowThreshold = true;
            // The window is split into keyframes minus 1 equal segments, and each segment is
            // turned into a two-sample transform. Every segment must stay under the threshold for
            // both its translational and its angular speed.
            float step = deltaTime / (keyframes - 1);
            for (int index = 1; index < keyframes; ++index)
            {
                var start = worldTransformCalc.GetLocalMatrix(animPart, animationPlaybackManager.CurrentTime + step * (index - 1));
                var end = worldTransformCalc.GetLocalMatrix(animPart, animationPlaybackManager.CurrentTime + step * index);

                var segment = new InstanceTransform();
                segment.BuildFromMatrices(new Matrix34[] { start, end }, step);

                // Differences between fixed SrtData entries of the segment's two samples, divided
                // by the step, give the translational speed vector.
                var velocity = new Float3(segment.SrtData[1] - segment.SrtData[12], segment.SrtData[2] - segment.SrtData[13], segment.SrtData[3] - segment.SrtData[14]);
                velocity = velocity.Scale(1f / step);
                // Only one scalar component is used for the angular speed, and its absolute value
                // is compared.
                float angularVelocity = (float)Math.Abs((segment.SrtData[7] - segment.SrtData[18]) / step);

                belowThreshold &= velocity.Magnitude() < velocityThreshold && angularVelocity < velocityThreshold;
            }

            // If a check fails, the method recurses with one more keyframe and resamples every
            // segment from scratch, stopping at maxKeyframes. With a maximum of 4, a failing run
            // tries 2 keyframes, then 3, then returns 4 without checking again.
            if (belowThreshold || keyframes >= maxKeyframes)
                return keyframes;

            return DoAdaptiveKeyframing(animPart, deltaTime, maxKeyframes, velocityThreshold, keyframes + 1);
        }
    }
}
