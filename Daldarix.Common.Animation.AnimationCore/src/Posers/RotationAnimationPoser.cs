/*
 * Rotates a positionable data model, and its aim target when it has one, around an axis and center
 * taken from a rotation animation data model. Pose and GetPositionAtTime follow the same path. The
 * input time is remapped for looping and may be reshaped by an ease spline built once in the
 * constructor. It is then turned into a 0..1 fraction of the duration and passed to
 * BuildRotatorMatrixForTime. Pose writes the rotated Position and Target to the animation-tier
 * model through the changer, while GetPositionAtTime only returns them.
 */
namespace Daldarix.Common.Animation.AnimationCore.Posers
{
    using Daldarix.Common.Base.Maths;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using System;

    public class RotationAnimationPoser : IPoser
    {
        private readonly IRotationAnimationDataModel rotationAnimationDataModel;
        /// <summary>
        /// Null when Duration was below Single.Epsilon at construction, in which case the remapped
        /// time is used linearly. It is built only from the StartTime, Duration, EaseIn and EaseOut
        /// values held when the constructor ran.
        /// </summary>
        private CubicHermiteSplineEvaluator timeOverlaySplineEvaluator;

        public RotationAnimationPoser(IRotationAnimationDataModel rotationAnimationDataModel)
        {
            this.rotationAnimationDataModel = rotationAnimationDataModel;
            this.RebuildTimeOverlaySplineEvaluator();
        }

        public void Pose(IBaseDataModel animationTierAnimatedDataModel, IBaseDataModel documentTierAnimatedDataModel, IChanger changer, IPositionChanger posChanger, float time)
        {
            // Ignore null rotations... no need to do anything
            if (this.rotationAnimationDataModel.Duration < Single.Epsilon ||
                this.rotationAnimationDataModel.AxisOfRotation.Magnitude2() < Single.Epsilon)
            {
                return;
            }

            // The angle is computed from the document-tier values and written to the
            // animation-tier model, so both tiers must be positionable.
            if (!(animationTierAnimatedDataModel is IPositionableDataModel animatablePositionableDataModel) ||
                !(documentTierAnimatedDataModel is IPositionableDataModel documentPositionableDataModel))
            {
                return;
            }

            int timeCycleOffset = 0;
            var timeStart = this.rotationAnimationDataModel.StartTime;
            var timeEnd = this.rotationAnimationDataModel.StartTime + this.rotationAnimationDataModel.Duration;
            // RemapTimeForLooping folds time into StartTime..StartTime+Duration according to
            // LoopMethod. It also outputs timeCycleOffset, which BuildRotatorMatrixForTime
            // multiplies by TotalRotation and adds to the angle.
            time = LoopMapper.RemapTimeForLooping(time, timeStart, timeEnd, this.rotationAnimationDataModel.LoopMethod, out timeCycleOffset);
            // The eased or plain time minus StartTime, divided by Duration and clamped to 0..1.
            // For example, StartTime 2, Duration 4 and a remapped time of 4 with no spline give (4
            // - 2) / 4 = 0.5.
            var clampedVirtualTime =
                MathHelpers.Clamp(
                    (this.timeOverlaySplineEvaluator == null
                         ? time - timeStart
                         : this.timeOverlaySplineEvaluator.GetValueAtTime(time) - timeStart) / this.rotationAnimationDataModel.Duration, 0, 1);
            DoEvaluateAndSetRotation(animatablePositionableDataModel, documentPositionableDataModel, clampedVirtualTime, timeCycleOffset, changer);
        }

        public bool GetPositionAtTime(IBaseDataModel documentTierAnimatedDataModel, float time, out Matrix34 position, out Matrix34 target)
        {
            // Both outputs default to identity, so they are defined when false is returned; target
            // also stays identity for models that are not aimable.
            position = Matrix34.Identity;
            target = Matrix34.Identity;

            if (this.rotationAnimationDataModel.Duration < Single.Epsilon || this.rotationAnimationDataModel.AxisOfRotation.Magnitude2() < Single.Epsilon)
            {
                return false;
            }

            if (!(documentTierAnimatedDataModel is IPositionableDataModel documentPositionableDataModel))
            {
                return false;
            }

            int timeCycleOffset = 0;
            var timeStart = this.rotationAnimationDataModel.StartTime;
            var timeEnd = this.rotationAnimationDataModel.StartTime + this.rotationAnimationDataModel.Duration;
            time = LoopMapper.RemapTimeForLooping(time, timeStart, timeEnd, this.rotationAnimationDataModel.LoopMethod, out timeCycleOffset);
            // Same time-to-fraction mapping as Pose, so a queried position matches the posed one.
            var clampedVirtualTime =
               MathHelpers.Clamp(
                   (this.timeOverlaySplineEvaluator == null
                        ? time - timeStart
                        : this.timeOverlaySplineEvaluator.GetValueAtTime(time) - timeStart) / this.rotationAnimationDataModel.Duration,
                   0,
                   1);

            var rotationMatrix = BuildRotatorMatrixForTime(clampedVirtualTime, timeCycleOffset, documentPositionableDataModel);
            position = documentPositionableDataModel.Position * rotationMatrix;
            if (documentPositionableDataModel is IAimableDataModel aimableDataModel)
            {
                target = aimableDataModel.Target * rotationMatrix;
            }

            return true;
        }

        /// <summary>
        /// Reads Position and Target from the document tier and writes the rotated values to the
        /// animation tier. Each call therefore applies the full angle for that time to the
        /// unanimated pose rather than adding to the previous result.
        /// </summary>
        private void DoEvaluateAndSetRotation(
            IPositionableDataModel animatablePositionableDataModel,
            IPositionableDataModel documentPositionableDataModel,
            float clampedVirtualTime,
            int cycleOffsets,
            IChanger changer)
        {
            var rotationMatrix = BuildRotatorMatrixForTime(clampedVirtualTime, cycleOffsets, documentPositionableDataModel);
            changer.ChangeProperty(animatablePositionableDataModel, "Position", documentPositionableDataModel.Position * rotationMatrix);
            if (documentPositionableDataModel is IAimableDataModel)
            {
                var documentAimableDataModel = documentPositionableDataModel as IAimableDataModel;
                var animatableAimableDataModel = animatablePositionableDataModel as IAimableDataModel;
                changer.ChangeProperty(animatableAimableDataModel, "Target", documentAimableDataModel.Target * rotationMatrix);
            }
        }

        /// <summary>
        /// The angle is (clampedVirtualTime + cycleOffsets) * TotalRotation. For example,
        /// TotalRotation 90, a fraction of 0.5 and two cycles give 45 + 180 = 225.
        /// </summary>
        private Matrix34 BuildRotatorMatrixForTime(float clampedVirtualTime, int cycleOffsets, IPositionableDataModel documentPositionableDataModel)
        {
            float rotation = clampedVirtualTime * rotationAnimationDataModel.TotalRotation;
            rotation += cycleOffsets * rotationAnimationDataModel.TotalRotation;

            var rotator = Matrix34.Identity;
            // Rotating around the aim target needs both the RotateAroundAimTarget flag and an
            // aimable model; otherwise the positionable rotator is used.
            if (documentPositionableDataModel is IAimableDataModel &&
                this.rotationAnimationDataModel.RotateAroundAimTarget)
            {
                rotator = BuildAimTargetRotator(rotation, this.rotationAnimationDataModel, documentPositionableDataModel as IAimableDataModel);
            }
            else
            {
                rotator = BuildPositionableRotator(rotation, this.rotationAnimationDataModel, documentPositionableDataModel);
            }

            return rotator;
        }

        private Matrix34 BuildPositionableRotator(
            float rotation,
            IRotationAnimationDataModel rotationAnimationDataModel,
            IPositionableDataModel documentPositionableDataModel)
        {
            // The center goes through the full position transform as a point, while the axis goes
            // through Transform3x3 only, so the direction picks up no translation.
            var positionMatrix = documentPositionableDataModel.Position;

            // Transform the Center point into world coordinates 
            // This is because the CoR is in local space, so we need to transform it into world.
            Float3 centerOfRotation = positionMatrix.Transform(rotationAnimationDataModel.CenterOfRotation);

            // transform the axis into world coordinates. This is because the axis of rotation is in localspace. 
            // We need the axis in world space because this function is going to build a rotator in world coordinates.
            // If we don't do this, the axis of rotation will be inacurate (not fully accounting for object scaling, and rotation).
            Float3 axisOfRotation = positionMatrix.Transform3x3(rotationAnimationDataModel.AxisOfRotation);

            // build the rotator around a CP
            // do that nifty matrix math.
            return Matrix34.RotationAroundPoint(rotation, axisOfRotation, centerOfRotation);
        }

        /// <summary>
        /// Unlike BuildPositionableRotator, the axis is used as stored. The center is the Target
        /// matrix's d member plus CenterOfRotation turned by only the 3x3 part of Position.
        /// </summary>
        private Matrix34 BuildAimTargetRotator(
            float rotation,
            IRotationAnimationDataModel rotationAnimationDataModel,
            IAimableDataModel aimableDataModel)
        {
            var positionMatrix = aimableDataModel.Position;
            Float3 centerOfRotation = aimableDataModel.Target.d + positionMatrix.Transform3x3(rotationAnimationDataModel.CenterOfRotation);

            Float3 axisOfRotation = rotationAnimationDataModel.AxisOfRotation;

            // build the rotator around a CP
            // do that nifty matrix math.
            return Matrix34.RotationAroundPoint(rotation, axisOfRotation, centerOfRotation);
        }

        /// <summary>
        /// Called only from the constructor. Each control point passes the same time twice, start
        /// to start and end to end, so the curve keeps the plain endpoints and only the pacing
        /// between them changes. The last two numeric arguments are 1 - EaseIn and 1 - EaseOut, so
        /// an ease of 0 gives 1 and an ease of 1 gives 0.
        /// </summary>
        private void RebuildTimeOverlaySplineEvaluator()
        {
            // Returning here leaves the evaluator null; Pose and GetPositionAtTime also return
            // early for such durations.
            if (rotationAnimationDataModel.Duration < Single.Epsilon)
            {
                return;
            }

            this.timeOverlaySplineEvaluator = new CubicHermiteSplineEvaluator();
            this.timeOverlaySplineEvaluator.AddControlPoint(
                this.rotationAnimationDataModel.StartTime,
                this.rotationAnimationDataModel.StartTime,
                1 - this.rotationAnimationDataModel.EaseIn,
                1 - this.rotationAnimationDataModel.EaseIn,
                false);

            this.timeOverlaySplineEvaluator.AddControlPoint(
                this.rotationAnimationDataModel.StartTime + this.rotationAnimationDataModel.Duration,
                this.rotationAnimationDataModel.StartTime + this.rotationAnimationDataModel.Duration,
                1 - this.rotationAnimationDataModel.EaseOut,
                1 - this.rotationAnimationDataModel.EaseOut,
                false);
        }
    }
}
