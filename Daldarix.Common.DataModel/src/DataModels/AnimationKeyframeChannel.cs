namespace Daldarix.Common.DataModel.DataModels
{
	using Daldarix.Common.Base.General;
	using System.Reflection;
	using Interfaces;

	/// <summary>
	///	Holds the data corresponding to a single part of an animation keyframe.
	///	Think of an ultra high-definition animation keyframe, down to the pixel!
	/// </summary>
	[System.Serializable]
	[Obfuscation(Exclude = true)]
	public class AnimationKeyframeChannel : BindableObject, IAnimationKeyframeChannel
	{
		private float keyValue;
		private IAnimationKeyframeCurveParameters curveParameters;

		/// <summary>
		///	The value corresponding to the time of this frame in time.
		/// </summary>
		public float Value
		{
			get
			{
				return keyValue;
			}
			set
			{
				// Exact float comparison: setting the same value again raises no notification.
				if(value == this.keyValue)
				{
					return;	// Don't spam...
				}
				this.keyValue = value;
				RaiseThisPropertyChanged("Value");
			}
		}

		/// <summary>
		///	Describes the behavior the animation evaluator does between this <see cref="AnimationKeyframeChannel"/> and the
		///	next <see cref="AnimationKeyframeChannel"/>, defining tween behavior.
		/// </summary>
		public IAnimationKeyframeCurveParameters CurveParameters
		{
			get
			{
				return curveParameters;
			}
			set
			{
				// Compared by reference, so a new but equal parameters object still raises a
				// notification.
				if(this.curveParameters == value)
				{
					return; // don't spam
				}
				this.curveParameters = value;
				RaiseThisPropertyChanged("CurveParameters");
			}
		}

		/// <summary>
		///	Instantiate one of these <see cref="AnimationKeyframeChannel"/> with default curve parameters.
		/// </summary>
		public AnimationKeyframeChannel()
		{
			// Every new channel starts with its own default curve parameters, so CurveParameters
			// is not null unless it is set to null.
			this.curveParameters = new AnimationKeyframeCurveParameters();
		}

		/// <summary>
		///	Returns a copy of myself (including a deep copy of my <see cref="CurveParameters"/>!)
		/// </summary>
		/// <returns>The cloned object</returns>
		public object Clone()
		{
			// MemberwiseClone would leave the clone sharing the curve parameters object, so it is
			// cloned separately below.
			AnimationKeyframeChannel theClone = (AnimationKeyframeChannel)base.MemberwiseClone();
			if(this.curveParameters != null)
			    theClone.curveParameters = (IAnimationKeyframeCurveParameters)this.curveParameters.Clone();
			return theClone;
		}
	}
}
