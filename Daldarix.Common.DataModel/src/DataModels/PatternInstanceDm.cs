namespace Daldarix.Common.DataModel.DataModels
{
	using System.Collections.Generic;
	using System.Reflection;
	using Daldarix.Common.Base.Mesh;
	using Daldarix.Common.Base.Types;
	using Daldarix.Common.DataModel.Base;
	using Daldarix.Common.Project.Base;

	/// <summary>
	///	This class models a pattern of <see cref="ModelInstanceDataModel"/>s - aka
	///	a group, or assortment, of <see cref="ModelInstanceDataModel"/>s.
	/// </summary>
	[System.Serializable]
	[Obfuscation(Exclude = true)]
	public class PatternInstanceDm : PositionableDataModel, IPatternInstanceDm
	{
		private IModelInstanceDataModel _sourceModelForPattern;
		private bool _showInEnvironmentPassesOnly;
		private ObservableList<IPatternedModelInstanceDm> _models = new ObservableList<IPatternedModelInstanceDm>();
		private ObservableList<IAnimationDataModel> _animations = new ObservableList<IAnimationDataModel>();
		/// <summary>
		/// Defaults to a row of five instances along X, with one along Y and Z.
		/// </summary>
		private Float3 _modelCount = new Float3(5, 1, 1);
		/// <summary>
		/// A new pattern starts as a grid layout.
		/// </summary>
		private APatternData _patternData = new GridPatternData();
		/// <summary>
		/// Each patterned instance multiplies its own opacity by this value, so changing it dims
		/// every instance; it does not raise their change events itself.
		/// </summary>
		private float _opacity = 1f;

		/// <summary>
		///	Instantiate one of these <see cref="PatternInstanceDm"/>.
		/// </summary>
		public PatternInstanceDm()
		{
			// A pattern is moved, rotated and scaled as one unit.
			IsMovable = true;
			IsRotatable = true;
			IsScalable = true;
		}

		/// <summary>
		///	The Model to be used for all the Patterned Model Instances instanced through
		///	this Pattern Instance.
		/// </summary>
		public IModelInstanceDataModel SourceModelForPattern
		{
			get
			{
				return _sourceModelForPattern;
			}
			set
			{
				_sourceModelForPattern = value;
				RaiseThisPropertyChanged(nameof(SourceModelForPattern));
			}
		}

		/// <summary>
		///	Defines a multi-dimensional amount of instances in the X, Y, Z directions.
		///	This is used in conjunction with the <see cref="PatternData"/> to determine
		///	how the instances much be patterned.
		///	(i.e. the Z direction only applies to patterns that are multi-dimensional.)
		/// </summary>
		public Float3 ModelCount
		{
			get
			{
				return _modelCount;
			}
			set
			{
				_modelCount = value;
				RaiseThisPropertyChanged(nameof(ModelCount));
			}
		}

		/// <summary>
		///	Defines specific parameters of the type <see cref="APatternData"/>.
		///	This explains:  how much each instance differs than the other instaces;
		///		rotation, position, scale, and so on.
		/// </summary>
		public APatternData PatternData
		{
			get
			{
				return _patternData;
			}
			set
			{
				_patternData = value;
				RaiseThisPropertyChanged(nameof(PatternData));
			}
		}

		/// <summary>
		/// 
		///	Gets or sets the opacity.
		/// 
		///		A value between 0.0f and 1.0f that determines the opacity of the Pattern Instance Model (0.0f == fully transparent, 1.0f == fully opaque)
		///	
		/// </summary>
		public float Opacity
		{
			get
			{
				return _opacity;
			}
			set
			{
				_opacity = value;
				// Patterned instances compute Opacity from this value, so they need
				// RaiseOpacityChanged called for bindings to see the change.
				RaiseThisPropertyChanged(nameof(Opacity));
			}
		}

		/// <summary>
		///	Whether or not to show the pattern instances in EnvironmentPasses (such as Reflection passes) only.
		/// </summary>
		public bool ShowInEnvironmentPassesOnly
		{
			get
			{
				return _showInEnvironmentPassesOnly;
			}
			set
			{
				_showInEnvironmentPassesOnly = value;
				RaiseThisPropertyChanged(nameof(ShowInEnvironmentPassesOnly));
			}
		}

		/// <summary>
		///	The list of <see cref="IPatternedModelInstanceDm"/> objects
		///	that make up the Patterning.
		/// </summary>
		public IObservableEnumerable<IPatternedModelInstanceDm> Models
		{
			get
			{
				return _models;
			}
		}

		/// <summary>
		///	The list of animations applied to this PatternInstance
		/// </summary>
		public IObservableEnumerable<IAnimationDataModel> Animations
		{
			get
			{
				return _animations;
			}
		}

		/// <summary>
		///	Returns a list of the object's link references, including
		///	<see cref="Models"/> and the <see cref="SourceModelForPattern"/> Link References, along with 
		///	the <see cref="Animations"/> References.
		/// </summary>
		public override IEnumerable<IBaseDataModel> LinkReferences
		{
			get
			{
				// Base references come first, then the patterned instances, animations and finally
				// the source model, if one is set.
				foreach (var baseDataModel in base.LinkReferences)
				{
					yield return baseDataModel;
				}
				foreach (var subModel in Models)
				{
					yield return subModel;
				}
				foreach (var animation in Animations)
				{
					yield return animation;
				}
				if (SourceModelForPattern != null)
					yield return SourceModelForPattern;
			}
		}

		/// <summary>
		///	Clones a new object which is almost-identical-but-not-quite
		///	to <see langword="this"/> instance.
		/// </summary>
		/// <param name="replaceGuid">Whether or not to re-create the Unique Identifier
		///		for the cloned instance, or to maintain the same Unique Identifier.</param>
		/// <returns>The post-clone result.</returns>
		public override object Clone(bool replaceGuid)
		{
			var myClone = (PatternInstanceDm)base.Clone(replaceGuid);
			// Pattern data is cloned too so changing the clone's layout does not change the
			// source's layout.
			myClone._patternData = (APatternData)this._patternData.Clone();
			myClone._models = (ObservableList<IPatternedModelInstanceDm>)this._models.Clone();
			myClone._animations = (ObservableList<IAnimationDataModel>)this._animations.Clone();

			return myClone;
		}
	}
}
