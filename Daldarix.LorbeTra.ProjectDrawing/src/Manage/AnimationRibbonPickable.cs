/*
 * Identifies an animated object together with its keyframed animation as a pick target, so two
 * instances match only when both references match.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.Manage
{
	public class AnimationRibbonPickable : IPickable
	{
		public IKeyframedAnimationDataModel Animation { get; set; }

		public IBaseDataModel Animated { get; set; }

		public override bool Equals(object obj)
		{
			if (!(obj is AnimationRibbonPickable))
				return false;
			return (obj as AnimationRibbonPickable).Animation == Animation 
				&& (obj as AnimationRibbonPickable).Animated == Animated;
		}

		/// <summary>
		/// The hash comes from Animation alone, which keeps equal pairs hashing alike; Animation
		/// must be set before hashing.
		/// </summary>
		public override int GetHashCode()
		{
			return Animation.GetHashCode();
		}
	}
}
