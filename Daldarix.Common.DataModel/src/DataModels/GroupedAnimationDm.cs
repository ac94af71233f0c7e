namespace Daldarix.Common.DataModel.DataModels
{
	using System.Collections.Generic;
	using System.Reflection;
	using Daldarix.Common.Base.Animation;
	using Daldarix.Common.DataModel.Base;
	using DataModels.Interfaces;

	/// <summary>
	/// 	This class is a group of animations. This is used when there are multiple animations that are to be treated as one animation at the top level.
	/// 	This class is relatively straight-forward. The "list of animations" in the base group class are the animations that are to be the grouped together.
	///		As a top-level animation it is basically just a timeline for the children. Even its own keyframes only serve to adjust the timing of the child animations.
	///		So no actual key frame animation is setup with a grouped animation.
	/// </summary>
	[System.Serializable]
	[Obfuscation(Exclude = true)]
	public class GroupedAnimationDm : BaseDataModel, IGroupedAnimationDm
	{
		private ISimpleColorInfo _elementColor;
		private IGroupedAnimationDm _parent;
		/// <summary>
		/// Children of this group; its own keyframes are kept apart in _keyFrames and only shift
		/// the timing of these children.
		/// </summary>
		private ObservableList<IAnimationDataModel> _animations = new ObservableList<IAnimationDataModel>();
		private ObservableList<IAnimationKeyframeDataModel> _keyFrames = new ObservableList<IAnimationKeyframeDataModel>();

		/// <summary>
		///	The method used to transform linear time into sequencing ribbon time.
		///	Changes the way animations are played together.
		/// </summary>
		public AnimationLoopingEnum LoopMethod
		{
			get;
			set;
		}

		/// <summary>
		///	Shows if this Animation can be modified from its current state.
		/// </summary>
		public bool IsLocked
		{
			get;
			set;
		}
		/// <summary>
		///	This determines whether or not an animation will show up in the ribbon view.
		///	It does NOT disable the animation itself.
		/// </summary>
		public bool RibbonEnabled
		{
			get;
			set;
		}
		/// <summary>
		///	Determines the color of this animation in the animation editor.
		/// </summary>
		public ISimpleColorInfo ElementColor
		{
			get
			{
				return _elementColor;
			}
			set
			{
				this._elementColor = value;
				// The property name is given as a string literal, so renaming the property without
				// changing this string stops the notification from matching.
				RaiseThisPropertyChanged("ElementColor");
			}
		}
		/// <summary>
		///	The parent animation. 
		///	This is used in nested animations.
		///	This one GroupedAnimation is the child of another GroupedAnimation. For example, lets say the top animation is "AnimationSelection". Within the AnimationSelection we have a bunch of other animations,
		///	lets use the "DoorSwing" animation as a place holder. DoorSwing is a GroupedAnimation because multiple things are actually compounded by that label. DoorSwing has a bunch of keyframeanimations within
		///	it that are to be treated as a single action. Any keyframes that the GroupedAnimation has will be interpreted as timing adjustments for the DoorSwing. So if we move key frame 4 from frame 200 to frame 500 then the DoorSwing
		///	will be delayed to start at frame 500. 
		///	If we did not have Grouped Animations the user would have to adjust all the keyframes within the DoorSwing animation to be the same. By having group animations they only have to set DoorSwing's Keyframes and the rest are implied based on the parent GroupedAnimation.
		///	(Essentially this is just a way to organize our animations)
		/// </summary>
		public IGroupedAnimationDm Parent
		{
			get
			{
				return _parent;
			}
			set
			{
				this._parent = value;
				RaiseThisPropertyChanged("Parent");
			}
		}
		/// <summary>
		///	The list of animations that make this "grouped animation"
		/// </summary>
		public IObservableEnumerable<IAnimationDataModel> Animations
		{
			get { return this._animations; }
		}
		/// <summary>
		///	Since the GroupedAnimation can have their list of keyframes as well we need to list these too. 
		/// </summary>
		public IObservableEnumerable<IAnimationKeyframeDataModel> Keyframes
		{
			get { return this._keyFrames; }
		}

		/// <summary>
		/// 	This is a list of the other DataModels referenced by this DataModel. For example, a Corvette
		/// 	may reference its Engine DataModel, which would be an inner IEnumerable inside the Corvette DataModel.
		/// </summary>
		public override IEnumerable<IBaseDataModel> DataReferences
		{
			get
			{
				// Child animations and keyframes are data references, owned by this group, while
				// Parent below is only a link reference.
				foreach (var animationDataModel in Animations)
				{
					yield return animationDataModel;
				}
				foreach (var keyframe in Keyframes)
				{
					yield return keyframe;
				}
			}
		}
		/// <summary>
		/// 	This is a list of the other DataModels whose IDs are referenced by this DataModel.
		/// 	For example, a Corvette may hold a collection of RimDataModel IDs, and have knowledge of 
		/// 	a RimHandle.  An instance of a Corvette wouldn't "contain" wheels as data objects, but there
		/// 	might be a LinkReference to all the Rim IDs.
		/// </summary>
		public override IEnumerable<IBaseDataModel> LinkReferences
		{
			get
			{
				// A top-level group has no parent and yields no link references.
				if (this.Parent != null)
				{
					yield return Parent;
				}
			}
		}

		/// <summary>
		///	Clone this object
		/// </summary>
		/// <param name="replaceGuid">Whether to give the clone a new unique identifier.</param>
		/// <returns>The clone.</returns>
		public override object Clone(bool replaceGuid)
		{
			var newGroup = (GroupedAnimationDm)base.Clone(replaceGuid);
			// The child lists are cloned so adding or removing on the clone leaves the source's
			// lists unchanged; whether the items inside are copied depends on
			// ObservableList.Clone.
			newGroup._animations = (ObservableList<IAnimationDataModel>)this._animations.Clone();
			newGroup._keyFrames = (ObservableList<IAnimationKeyframeDataModel>)this._keyFrames.Clone();
			return newGroup;
		}
	}
}
