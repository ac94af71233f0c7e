/*
 * Carries an animation data model and one of its keyframes as event arguments.
 */
using System;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.Animation.AnimationCore
{

	public class AnimationDataChangedEventArgs : EventArgs
	{
		public IAnimationDataModel Animation { get; set; }
		
		public IAnimationKeyframeDataModel Keyframe { get; set; }
	}
}
