/*
 * Poses a data model from pre-sampled animation data. A requested time is wrapped by the model's
 * loop method into the model's start-to-end window and shifted to an offset from the start. That
 * offset is rescaled from the model's duration onto the baked data's own length before an
 * interpolated sample is read. Pose writes the sample to the animation-tier model through the
 * changer, and GetPositionAtTime reads position and target from it for the document-tier model.
 */
using System;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;


namespace Daldarix.Common.Animation.AnimationCore.Posers
{
	public class BakedAnimationPoser : IPoser
	{
		private readonly IBakedAnimationData bakedAnimationData;
		private readonly IBakedAnimationDataModel bakedAnimationDataModel;
		private readonly float animationDataLength;

        public BakedAnimationPoser(IBakedAnimationDataModel bakedAnimationDataModel, IBakedAnimationData bakedData)
        {
            this.bakedAnimationDataModel = bakedAnimationDataModel;
            this.bakedAnimationData = bakedData;

            // Fields are assigned before this check, but a null argument still ends construction
            // with ArgumentNullException.
            if (bakedAnimationDataModel == null || bakedData == null)
            {
                throw new ArgumentNullException();
            }

            // Baked length in seconds; for example, 120 samples at 30 per second give 4.
            this.animationDataLength = bakedData.SampleCount / bakedData.SamplesPerSecond;
        }

        public void Pose(IBaseDataModel animationTierAnimatedDataModel, IBaseDataModel documentTierAnimatedDataModel, IChanger changer, IPositionChanger posChanger, float time)
        {
            IAnimationKeyframeChannelSet keyframeChannelSet = this.GetSampleAtTime(time);
        
            ChannelSetApplicator.ApplyChannelSetToDataModel(animationTierAnimatedDataModel, changer, keyframeChannelSet);
        }

        public bool GetPositionAtTime(IBaseDataModel documentTierAnimatedDataModel, float time, out Matrix34 position, out Matrix34 target)
        {
            IAnimationKeyframeChannelSet keyframeChannelSet = this.GetSampleAtTime(time);

            return ChannelSetApplicator.GetChannelSetPositionData(documentTierAnimatedDataModel, keyframeChannelSet, out position, out target);
        }

		/// <summary>
		/// Same setup with the arguments in the other order; this overload performs no null check.
		/// </summary>
		public BakedAnimationPoser(IBakedAnimationData bakedAnimationData, IBakedAnimationDataModel bakedAnimationDataModel)
		{
			this.bakedAnimationData = bakedAnimationData;
			this.bakedAnimationDataModel = bakedAnimationDataModel;
            this.animationDataLength = bakedAnimationData.SampleCount/bakedAnimationData.SamplesPerSecond;
		}

		public IAnimationKeyframeChannelSet GetSampleAtTime(float time)
		{
		    int remapCycles;
            // The remap's cycle count is not used; only the offset into one pass of the window
            // matters.
            float timeForLooping = LoopMapper.RemapTimeForLooping(time, this.bakedAnimationDataModel.StartTime, this.bakedAnimationDataModel.StartTime + this.bakedAnimationDataModel.Duration, this.bakedAnimationDataModel.LoopMethod, out remapCycles) - this.bakedAnimationDataModel.StartTime;
			// Stretches the whole baked range over the model's Duration; for example, Duration 8,
			// baked length 4 and offset 2 give a baked time of 1.
			float remappedTime = timeForLooping * this.animationDataLength / this.bakedAnimationDataModel.Duration;
			
            return this.bakedAnimationData.GetSampleAtTimeInterpolated(remappedTime);
		}
	}
}
