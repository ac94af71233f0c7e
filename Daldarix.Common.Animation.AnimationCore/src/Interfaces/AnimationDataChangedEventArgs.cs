/*
 * Event arguments pairing an animation data model with a keyframe data model; both are settable
 * and null until assigned.
 */
namespace Daldarix.Common.Animation.AnimationCore.Interfaces
{
    using System;

    using Daldarix.Common.DataModel.DataModels;

    public class AnimationDataChangedEventArgs : EventArgs
    {
        public IAnimationDataModel Animation
        {
            get; 
            set;
        }

        public IAnimationKeyframeDataModel Keyframe
        {
            get; 
            set;
        }
	}
}
