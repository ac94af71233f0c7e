namespace Daldarix.Common.DataModel.DataModels
{
	using System;
	using System.Reflection;
	using System.Xml.Serialization;
	using Daldarix.Common.Base.Mesh;
	using Daldarix.Common.Base.Types;

	/// <summary>
	///	This class describes a single instance of a <see cref="ModelInstanceDataModel"/>
	///	within a <see cref="PatternInstanceDm"/>.
	///	This represents a specific Model instance that is part of a Pattern.
	///	Each <see cref="PatternedModelInstanceDm"/> has its own transforms - and thus, composited with the 
	///	Parent <see cref="PatternInstanceDm"/>'s data, create the final rendered result.
	/// </summary>
	[System.Serializable]
	[Obfuscation(Exclude = true)]
	public class PatternedModelInstanceDm : ModelInstanceDataModel, IPatternedModelInstanceDm
	{
		/// <summary>
		/// Starts fully opaque, so a new instance is visible until its opacity is set.
		/// </summary>
		private float _opacity = 1f;

		/// <summary>
		///	
		///	Gets or sets the source model guid it originated from.
		/// 
		/// 		The Model instance that was originally added to the scene to create this patterning.
		///	
		/// </summary>
		public Guid SourceModelGuid { get; set; }

		/// <summary>
		/// Effective opacity: the instance's own value scaled by its pattern's, e.g. 0.5 pattern
		/// times 0.8 own gives 0.4; with no pattern parent only TrueOpacity counts.
		/// </summary>
		public float Opacity
		{
			get
			{
				var pattern = this.Parent as IPatternInstanceDm;
				if (pattern == null)
					return this.TrueOpacity;

				return pattern.Opacity * this.TrueOpacity;
			}
		}

		/// <summary>
		/// 
		///	Gets or sets the opacity.
		/// 
		///		A value between 0.0f and 1.0f that determines the opacity of the Pattern Instance Model (0.0f == fully transparent, 1.0f == fully opaque)
		///	
		/// </summary>
		public float TrueOpacity
		{
			get { return _opacity; }
			// Opacity is derived from this value, so both names are raised so that bindings to
			// either refresh.
			set { _opacity = value; RaiseThisPropertyChanged(nameof(TrueOpacity)); RaisePropertyChanged(nameof(Opacity)); }
		}

		/// <summary>
		/// Lets the parent pattern refresh bindings on Opacity when its own opacity changes, since
		/// this instance cannot see that change.
		/// </summary>
		public void RaiseOpacityChanged()
		{
			RaisePropertyChanged(nameof(Opacity));
		}


		/// <summary>
		///	The specific transform, not including parent-applied transforms.
		/// </summary>
		public Matrix34 UnTransformedPosition { get;set; } = Matrix34.Identity;
	}
}
