/*
 * Derives an instance transform for an animated item at the current playback time, adding motion
 * blur data when the item moves. Each Derive method maps the item from animation to document and
 * back, falling back to the item itself when a lookup returns null. It then samples the item's
 * matrix at the current time and TIMEDIFF later. If the two samples match within 0.0001, the
 * result is a single static transform; otherwise it is built from both samples. When isProRender
 * is set, AddMotionTransforms also fills an array of extra samples at shrinking time offsets.
 * DerivePartMeshTransform and DeriveTransform sample local matrices, while DeriveWorldTransform
 * samples world matrices.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces.Raytrace.Data;


namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class MotionBlurDerivator
    {
        private IAnimationPoserManager animationPoserManager;
        private IAnimationPlaybackManager animationPlaybackManager;
        private IAnimationDataProvider animationDataProvider;
        private AnimatedWorldTransformCalculator worldTransformCalc;
        /// <summary>
        /// Time offset between the two samples, in the units of CurrentTime.
        /// </summary>
        private const float TIMEDIFF = 0.06f;

        public MotionBlurDerivator
        (
            IAnimationPoserManager animationPoserManager,
            IAnimationPlaybackManager animationPlaybackManager,
            IAnimationDataProvider animationDataProvider,
            AnimatedWorldTransformCalculator worldTransformCalc
        )
        {
            this.animationPoserManager = animationPoserManager;
            this.worldTransformCalc = worldTransformCalc;
            this.animationDataProvider = animationDataProvider;
            this.animationPlaybackManager = animationPlaybackManager;
        }


        public InstanceTransform DerivePartMeshTransform(IPartInstanceDataModel part, bool isProRender = false)
        {
            // Either lookup returning null falls back to the passed part, so evalPart is the part
            // itself whenever no mapping exists.
            var animatedPart = animationDataProvider.GetMappedDataModelAnimationToDocument(part) ?? part;
            var evalPart = animationDataProvider.GetMappedDataModelDocumentToAnimation(animatedPart) ?? part;
            var tr1 = worldTransformCalc.GetLocalMatrix(evalPart, animationPlaybackManager.CurrentTime);
            var tr2 = worldTransformCalc.GetLocalMatrix(evalPart, animationPlaybackManager.CurrentTime + TIMEDIFF);

            var result = new InstanceTransform();
            // Samples equal within 0.0001 mean no motion, so only Transform is set and no motion
            // data is built.
            if (Daldarix.Common.Base.Types.Matrix34.Matches(tr1, tr2, 0.0001f))
            {
                result.Transform = tr1;
            }
            else
            {
                result.BuildFromMatrices(new[] { tr1, tr2 }, TIMEDIFF);
                if (isProRender)
                {
                    // Count 2 means the loop in AddMotionTransforms does not run, so
                    // MotionTransforms holds only tr1 and tr2.
                    AddMotionTransforms(evalPart, result, tr1, tr2, 2);
                }
            }
            return result;
        }

        public InstanceTransform DeriveWorldTransform(IWorldPositionableDataModel part, bool isProRender = false)
        {
            var animatedPart = animationDataProvider.GetMappedDataModelAnimationToDocument(part) ?? part;
            var evalPart = animationDataProvider.GetMappedDataModelDocumentToAnimation(animatedPart) ?? part;
            // World matrices here, where the other two Derive methods use local matrices.
            var tr1 = worldTransformCalc.GetWorldMatrix(evalPart, animationPlaybackManager.CurrentTime);
            var tr2 = worldTransformCalc.GetWorldMatrix(evalPart, animationPlaybackManager.CurrentTime + TIMEDIFF);

            var result = new InstanceTransform();
            if (Daldarix.Common.Base.Types.Matrix34.Matches(tr1, tr2, 0.0001f))
            {
                result.Transform = tr1;
            }
            else
            {
                result.BuildFromMatrices(new[] { tr1, tr2 }, TIMEDIFF);
                if (isProRender)
                {
                    AddMotionTransforms(evalPart, result, tr1, tr2, 2);
                }
            }
            return result;
        }

        public InstanceTransform DeriveTransform(IPositionableDataModel part, bool isProRender = false)
        {
            var animatedPart = animationDataProvider.GetMappedDataModelAnimationToDocument(part) ?? part;
            var evalPart = animationDataProvider.GetMappedDataModelDocumentToAnimation(animatedPart) ?? part;
            var tr1 = worldTransformCalc.GetLocalMatrix(evalPart, animationPlaybackManager.CurrentTime);
            var tr2 = worldTransformCalc.GetLocalMatrix(evalPart, animationPlaybackManager.CurrentTime + TIMEDIFF);

            var result = new InstanceTransform();
            if (Daldarix.Common.Base.Types.Matrix34.Matches(tr1, tr2, 0.0001f))
            {
                result.Transform = tr1;
            }
            else
            {
                result.BuildFromMatrices(new[] { tr1, tr2 }, TIMEDIFF);
                if (isProRender)
                {
                    // Count 7 adds five extra samples after tr1 and tr2.
                    AddMotionTransforms(evalPart, result, tr1, tr2, 7);
                }
            }
            return result;
        }

        /// <summary>
        /// Slots 0 and 1 hold a and b, and each later slot samples the local matrix at CurrentTime
        /// plus an offset that shrinks faster at every step. For count 7 the offsets are
        /// 0.06×0.8=0.048, then ×0.64=0.03072, ×0.512≈0.01573, ×0.4096≈0.00644 and
        /// ×0.32768≈0.00211. transformCount must be at least 2, or writing slot 1 throws.
        /// </summary>
        public void AddMotionTransforms
        (
            IWorldPositionableDataModel animPart,
            InstanceTransform trans,
            Daldarix.Common.Base.Types.Matrix34 a,
            Daldarix.Common.Base.Types.Matrix34 b,
            int transformCount = 7
        )
        {
            var multiplier = 0.8f;
            trans.MotionTransforms = new Daldarix.Common.Base.Types.Matrix34[transformCount];
            trans.MotionTransforms[0] = a;
            trans.MotionTransforms[1] = b;
            var timediff = TIMEDIFF;
            for (var i = 2; i < transformCount; ++i)
            {
                timediff *= multiplier;
                var x = worldTransformCalc.GetLocalMatrix(animPart, animationPlaybackManager.CurrentTime + timediff);
                trans.MotionTransforms[i] = x;
                multiplier *= 0.8f;
            }
        }
    }
}
