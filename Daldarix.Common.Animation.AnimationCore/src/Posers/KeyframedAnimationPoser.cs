/*
 * Builds a playback poser from a keyframed animation data model. The constructor runs Rebuild
 * once; it copies the loop mode, sorts the visible keyframes by time, finds the time range and
 * feeds each keyframe with its neighbours into AddKeyframeData. When LoopEndSegmentLength is
 * positive, neighbours wrap around the ends, and an extra closing key repeats the first pose after
 * the last one. Evaluation uses the base class and then passes the pose through
 * ChannelSetExtensionTime. Later changes to the data model are not picked up, because Rebuild runs
 * only from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.Animation.AnimationCore.Posers
{
    public class KeyframedAnimationPoser : KeyframePlaybackAnimationPoser
    {
        private readonly IKeyframedAnimationDataModel keyframedAnimation;

        public KeyframedAnimationPoser(IKeyframedAnimationDataModel keyframedAnimation)
        {
            this.keyframedAnimation = keyframedAnimation;
            // A null model throws ArgumentNullException before Rebuild can run.
            if (keyframedAnimation == null) throw new ArgumentNullException();
            this.Rebuild();
        }

        private void Rebuild()
        {
            this.LoopMethod = keyframedAnimation.LoopMethod;

            //If there are no keyframes, there is no animation to solve.
            var keyframes = keyframedAnimation.AnimationKeyframes.Where(keyframe => keyframe != null && keyframe.Hidden == false).OrderBy(keyframe => keyframe.Time);
            // With no visible keyframes, the method returns before ResetData, leaving the range at
            // zero and the evaluators empty, so every evaluation returns an empty pose.
            if (keyframes.Count() == 0)
            {
                return;
            }

            this.ResetData();

            var keyframesList = new List<IAnimationKeyframeDataModel>(keyframes);
            for (var i = 0; i < keyframesList.Count; i++)
            {
                var kf = keyframesList[i];
                if (kf == null) continue;
                // The list is sorted, so the first keyframe sets both bounds and later ones can
                // only raise MaxTime.
                if (i == 0)
                {
                    MinTime = MaxTime = kf.Time;
                }
                else if (kf.Time < MinTime)
                {
                    MinTime = kf.Time;
                }
                else if (kf.Time > MaxTime)
                {
                    MaxTime = kf.Time;
                }

                //Get prev and next channel sets for continuous tangent handling.
                IAnimationKeyframeChannelSet prevKeyFrame = null;
                float prevKeytime = 0f;
                if (i > 0)
                {
                    prevKeyFrame = keyframesList[i - 1].ChannelData;
                    prevKeytime = keyframesList[i - 1].Time;
                }
                else if (keyframedAnimation.LoopEndSegmentLength > 0)
                {
                    prevKeyFrame = keyframesList[keyframesList.Count - 1].ChannelData;
                    prevKeytime = kf.Time - keyframedAnimation.LoopEndSegmentLength;
                }

                IAnimationKeyframeChannelSet nextKeyFrame = null;
                float nextKeytime = 0f;
                if (i < keyframesList.Count - 1)
                {
                    nextKeyFrame = keyframesList[i + 1].ChannelData;
                    nextKeytime = keyframesList[i + 1].Time;
                }
                else if (keyframedAnimation.LoopEndSegmentLength > 0)
                {
                    nextKeyFrame = keyframesList[0].ChannelData;
                    nextKeytime = kf.Time + keyframedAnimation.LoopEndSegmentLength;
                }

                this.AddKeyframeData(kf.ChannelData, kf.Time, 
                    prevKeyFrame, prevKeytime, nextKeyFrame, nextKeytime, keyframedAnimation.EnableQuaternionRotation);
            }

            //Add a segment which goes from the last pose to the first pose. 
            if (keyframedAnimation.LoopEndSegmentLength > 0 && keyframesList.Count > 1)
            {
                MaxTime = MaxTime + keyframedAnimation.LoopEndSegmentLength;

                var firstKeyframe = keyframesList[0];
                var secondKeyframe = keyframesList[1];
                var lastKeyframe = keyframesList[keyframesList.Count - 1];
                this.AddKeyframeData(firstKeyframe.ChannelData, MaxTime, lastKeyframe.ChannelData, lastKeyframe.Time, secondKeyframe.ChannelData, MaxTime + secondKeyframe.Time - firstKeyframe.Time, keyframedAnimation.EnableQuaternionRotation);
            }
        }

        public override IAnimationKeyframeChannelData ComputeChannelSetAtTime(float time)
        {
            var poseData = base.ComputeChannelSetAtTime(time);
            // The fix-up receives the pose by reference, so it may replace the object returned.
            ChannelSetExtensionTime.FixTimeIfNecessary(keyframedAnimation, ref poseData);
            return poseData;
        }
    }
}
