/*
 * Lets a UI edit several selected parts as if they were one object. Transform, visibility,
 * symmetry, normal and tessellation values set here are pushed to every selected PartViewModel,
 * and commands run either a per-part action or an action over the whole selection, such as
 * grouping, merging, snapping or centering. Most edits go through the shared changer inside a
 * composite command, so one user action becomes one change set. Transform properties keep their
 * own last value and apply only the difference to each part, while flag-like properties read and
 * write through the base class's multi-node helpers. Assigning ViewModels seeds the tessellation
 * fields from the parts and hands their physics view models to MultiPhysicsViewModel.
 */
using Daldarix.Common.Base;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Import;
using Daldarix.Common.Import.Asset;
using Daldarix.Common.Interaction;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Base;
using Daldarix.Exchange.Tessellation.Types;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing;
using Daldarix.ObjectPanarchy.Panarchy;
using SR = Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using Daldarix.Presentation.BasicControls.TreeView;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Multi
{
	/// <summary>
	/// Multi-selection view model for parts: the selected PartViewModel list lives in the base
	/// class (viewModels / ViewModels), and this class adds part-specific shared properties and
	/// commands on top of it.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class MultiPartViewModel : MultiDataModelViewModel<PartViewModel>, IMultiPartViewModel, IMultiDataModelViewModel
	{
		/// <summary>
		/// Forced-symmetry choices for a part's mesh. X, Y and Z stand for planes through the
		/// origin with that axis as normal, Custom for any other plane, and Mixed for a selection
		/// whose parts disagree. Both Custom and Mixed can be reported by the Symmetry getter, but
		/// the setter refuses them.
		/// </summary>
		[Obfuscation(Exclude = true)]
		[TypeConverter(typeof(EnumLocalizedConverter))]
		public enum SymmetryOption
		{
			[Description("CommonResources.CommonResource.C_None")]
			None = 0,
			[Description("EnumResources.EnumResource.MultiPartViewModel_SymmetryOption_X")]
			X = 1,
			[Description("EnumResources.EnumResource.MultiPartViewModel_SymmetryOption_Y")]
			Y = 2,
			[Description("EnumResources.EnumResource.MultiPartViewModel_SymmetryOption_Z")]
			Z = 3,
			[Description("EnumResources.EnumResource.MultiPartViewModel_SymmetryOption_Custom")]
			Custom = 4,
			[Description("EnumResources.EnumResource.MultiPartViewModel_SymmetryOption_Mixed")]
			Mixed = 5
		}

		/// <summary>
		/// Services used by the commands: the clipboard for material paste, notifications for
		/// prompts, the animation data provider to map data models to the document, the name
		/// manager for new group names, the part merger, progress jobs, frame queueing for redraws,
		/// the context for service lookup, long jobs, and model helpers for world-space bounding
		/// boxes.
		/// </summary>
		private readonly IClipboardManager _clipboardManager;

		private readonly INotifications _notifications;

		private readonly IAnimationDataProvider _animationDataProvider;

		private readonly IObjectNameManager _objectNameManager;

		private readonly IPartMerger _partMerger;

		private readonly IProgressManager _progressManager;

		private readonly IFrameQueueing _frameQueueing;

		private readonly IContext _context;

		private readonly ILongJobManager _longJobManager;

		private readonly IModelHelpers _modelHelpers;

		/// <summary>
		/// Shared logger; used by the re-tessellation path for aborted jobs and for parts that fail
		/// during collection.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger();

		/// <summary>
		/// Backing list for SymmetryOptions, built on the first read and then reused.
		/// </summary>
		private List<SymmetryOption> _symmetryOptions;

		/// <summary>
		/// Staged normal settings for the selection. They reach the parts only when RebuildNormals
		/// copies them over before rebuilding.
		/// </summary>
		private float _normalFacetAngle;

		private bool _isFacetedNormals;

		private bool _isSmoothNormals;

		/// <summary>
		/// Tessellation values shown for the selection. The TessellationQuality and DistTolerance
		/// setters feed each other, and all four values are pushed to the parts only by
		/// RedoTessellationForSelectedParts.
		/// </summary>
		private double _tessellationQuality;

		private double _distTolerance;

		private double _normalAngleTolerance;

		private double _maxEdgeLength;

		/// <summary>
		/// Transform values of the selection as a whole. They act as a reference: setting one
		/// applies only the change from its last value to every part, so parts keep their offsets
		/// from each other.
		/// </summary>
		private Float3 position;

		private Float3 pivotPosition;

		private Float3 rotation;

		private Float3 pivotRotation;

		/// <summary>
		/// Scale starts at one per axis because its setter divides by the current value to get a
		/// relative factor.
		/// </summary>
		private Float3 scale = new Float3(1f, 1f, 1f);

		/// <summary>
		/// Stores the injected services, takes FeatureSettings from the product settings, and
		/// builds the physics multi view model with the same changer and user settings this class
		/// uses.
		/// </summary>
		public MultiPartViewModel(IUiChanger changer, IUserSettings userSettings, IClipboardManager clipboardManager, INotifications notifications, IAnimationDataProvider animationDataProvider, IObjectNameManager objectNameManager, IPartMerger partMerger, IProgressManager progressManager, IFrameQueueing frameQueueing, IContext context, ILongJobManager longJobManager, IModelHelpers modelHelpers, IComposerProductSettings productSettings)
			: base(changer, userSettings)
		{
			_clipboardManager = clipboardManager;
			_notifications = notifications;
			_animationDataProvider = animationDataProvider;
			_objectNameManager = objectNameManager;
			_partMerger = partMerger;
			_progressManager = progressManager;
			_frameQueueing = frameQueueing;
			_context = context;
			_longJobManager = longJobManager;
			_modelHelpers = modelHelpers;
			FeatureSettings = productSettings.FeatureSettings;
			MultiPhysicsViewModel = new MultiPhysicsViewModel<IPartPhysicsViewModel>(changer, userSettings);
		}

        /// <summary>
        /// Callback an owner can attach; DoMergeParts invokes it, if set, once the merge call has
        /// returned.
        /// </summary>
        public delegate void CloseParentPopup();
        public CloseParentPopup ClosePopup;

        /// <summary>
        /// The multi physics view model.
        /// </summary>
        /// <value>The multi physics view model.</value>
        public MultiPhysicsViewModel<IPartPhysicsViewModel> MultiPhysicsViewModel { get; }

		/// <summary>
		/// The position of all the selected parts
		/// </summary>
		/// <value>The position.</value>
		public Float3 Position
		{
			get
			{
				return position;
			}
			set
			{
				// An equal value returns early, so no composite command is opened and no change
				// event is raised.
				if (position != value)
				{
                    Float3 originalValue = new Float3(position);
					position = value;
					// Only the difference is applied. Example: going from (0,0,0) to (1,2,0) gives
					// translation (1,2,0), so parts at (5,0,0) and (0,3,0) end at (6,2,0) and
					// (1,5,0).
					Float3 translation = position - originalValue;
					// All per-part updates are grouped into one composite command so the move is a
					// single change for the whole selection.
					using (changer.BeginCompositeCommand())
					{
						foreach (PartViewModel viewModel in viewModels)
						{
							viewModel.Position = viewModel.Position + translation;
						}
					}
					RaiseThisPropertyChanged("Position");
				}
			}
		}

		/// <summary>
		/// The pivot position of all the selected parts
		/// </summary>
		/// <value>The pivot position.</value>
		public Float3 PivotPosition
		{
			get
			{
				return pivotPosition;
			}
			set
			{
				if (pivotPosition != value)
				{
                    Float3 originalValue = new Float3(pivotPosition);
					pivotPosition = value;
					// Same delta scheme as Position, applied to each part's pivot: moving the
					// shared pivot by (0,1,0) raises every part's own pivot by one on Y.
					Float3 translation = pivotPosition - originalValue;
					using (changer.BeginCompositeCommand())
					{
						foreach (PartViewModel viewModel in viewModels)
						{
							viewModel.PivotPosition = viewModel.PivotPosition + translation;
						}
					}
					RaiseThisPropertyChanged("PivotPosition");
				}
			}
		}

		/// <summary>
		/// The rotation of all the selected parts
		/// </summary>
		/// <value>The rotation.</value>
		public Float3 Rotation
		{
			get
			{
				return rotation;
			}
			set
			{
				if (rotation != value)
				{
                    Float3 originalValue = new Float3(rotation);
					rotation = value;
					// The componentwise difference is added to each part's own rotation values.
					// Example: going from (0,0,0) to (0,90,0) adds 90 to Y, so a part at (10,0,0)
					// gets (10,90,0).
					Float3 rotationDiff = rotation - originalValue;
					using (changer.BeginCompositeCommand())
					{
						foreach (PartViewModel viewModel in viewModels)
						{
							viewModel.Rotation = viewModel.Rotation + rotationDiff;
						}
					}
					RaiseThisPropertyChanged("Rotation");
				}
			}
		}

		/// <summary>
		/// The pivot rotation of all the selected parts
		/// </summary>
		/// <value>The pivot rotation.</value>
		public Float3 PivotRotation
		{
			get
			{
				return pivotRotation;
			}
			set
			{
				if (pivotRotation != value)
				{
                    Float3 originalValue = new Float3(pivotRotation);
					pivotRotation = value;
					// Same additive difference as Rotation, applied to each part's pivot rotation.
					Float3 pivotRotationDiff = pivotRotation - originalValue;
					using (changer.BeginCompositeCommand())
					{
						foreach (PartViewModel viewModel in viewModels)
						{
							viewModel.PivotRotation = viewModel.PivotRotation + pivotRotationDiff;
						}
					}
					RaiseThisPropertyChanged("PivotRotation");
				}
			}
		}

		/// <summary>
		/// The scale of all the selected parts
		/// </summary>
		/// <value>The scale.</value>
		public Float3 Scale
		{
			get
			{
				return scale;
			}
			set
			{
				if (scale != value)
				{
					// Scale is applied as a relative factor on top of each part's own scale, not
					// as an absolute value. The factor is the ratio of new to old, so going from
					// (1,1,1) to (2,1,1) multiplies each part by (2,1,1), and going from (2,1,1)
					// to (3,1,1) multiplies by (1.5,1,1).
					Float3 relativeScale = new Float3(value.X / scale.X, value.Y / scale.Y, value.Z / scale.Z);
					scale = value;
					using (changer.BeginCompositeCommand())
					{
						foreach (PartViewModel viewModel in viewModels)
						{
							viewModel.Scale *= relativeScale;
						}
					}
					RaiseThisPropertyChanged("Scale");
				}
			}
		}

		/// <summary>
		/// The overall scale of all the selected parts
		/// </summary>
		/// <value>The overall scale.</value>
		public double OverallScale
		{
			get
			{
				// The mean of the absolute components, so a scale of (2,-4,6) reads as (2+4+6)/3 =
				// 4.
				Float3 scale = Scale;
                return (Math.Abs(scale.X) + Math.Abs(scale.Y) + Math.Abs(scale.Z)) / 3f;
			}
			set
			{
				// A floor of 0.001 keeps the new overall scale positive.
				value = Math.Max(value, 0.001);
                Float3 scale = Scale;
				double overallScale = OverallScale;
				// Each component is multiplied by value / overall, which keeps ratios and signs.
				// Example: (2,-4,6) with overall 4 set to 8 gives (4,-8,12); the Scale setter then
				// turns this into the factor (2,2,2) for every part.
				Float3 relativeScale = new Float3(scale.X * value / overallScale, scale.Y * value / overallScale, scale.Z * value / overallScale);
				Scale = relativeScale;
			}
		}

		public ModelTabTabItem CurrentModelTabTabItem
		{
			get
			{
				// Reads and writes the user-settings value directly; no state for the tab item is
				// kept on this object.
				return userSettings.SelectedModelTabTabItem;
			}
			set
			{
				userSettings.SelectedModelTabTabItem = value;
			}
		}

		public override IList<PartViewModel> ViewModels
		{
			set
			{
				// The base list must be in place first, because every following step reads it.
				base.ViewModels = value;
				SelectionInfo = viewModels.Count + " Parts Selected";
				// Reads the first part, so the assigned list needs at least one part.
				SetTessellationValuesForMultiPart();
				MultiPhysicsViewModel.ViewModels = ViewModels.Select((PartViewModel variable) => variable.PhysicsViewModel).ToList();
				// These four flags are computed from the list and have no field of their own, so
				// their change events are raised here on every new selection.
				RaiseThisPropertyChanged("IsScaleable");
				RaiseThisPropertyChanged("IsMovable");
				RaiseThisPropertyChanged("IsRotatable");
				RaiseThisPropertyChanged("IsGroup");
			}
		}

		/// <summary>
		/// The original view models
		/// </summary>
		/// <value>The base view models.</value>
		public IList<IBaseDataModelViewModel> BaseViewModels
		{
			get
			{
				// Builds a new list on each read; returns null when the base class holds no list.
				if (base.ViewModels != null)
				{
					return base.ViewModels.OfType<IBaseDataModelViewModel>().ToList();
				}
				return null;
			}
		}

		/// <summary>
		/// The feature settings
		/// </summary>
		/// <value>The feature settings.</value>
		public IFeatureSettings FeatureSettings { get; }

		public bool CurrentCameraIsFree
		{
			get
			{
				// Fixed at false for a part multi-selection.
				return false;
			}
		}

		public List<SymmetryOption> SymmetryOptions
		{
			get
			{
				if (_symmetryOptions == null)
				{
					// All six values are listed, including Custom and Mixed, so the list can show
					// any value the Symmetry getter reports even though the setter refuses those
					// two.
					_symmetryOptions = new List<SymmetryOption>
					{
						SymmetryOption.None,
						SymmetryOption.X,
						SymmetryOption.Y,
						SymmetryOption.Z,
						SymmetryOption.Custom,
						SymmetryOption.Mixed
					};
				}
				return _symmetryOptions;
			}
		}

		/// <summary>
		/// The selected symmetry option for the forced symmetry foreach selected part
		/// </summary>
		/// <value>The symmetry.</value>
		public SymmetryOption Symmetry
		{
			get
			{
				// An empty selection reads as None.
				if (ViewModels.Count == 0)
				{
					return SymmetryOption.None;
				}
				// The first part's option is the reference. Example: parts with X, X and Y give
				// Mixed, while three parts with X give X.
				SymmetryOption firstPartOption = GetSymmetryOption(ViewModels[0]);
				foreach (PartViewModel viewModel in ViewModels)
				{
					if (GetSymmetryOption(viewModel) != firstPartOption)
					{
						return SymmetryOption.Mixed;
					}
				}
				return firstPartOption;
			}
			set
			{
				// Mixed and Custom only show a notification and return: no part is changed and no
				// change event is raised.
				if (value == SymmetryOption.Mixed)
				{
					_notifications.Show(ApplicationLayerResource.MPNVM_Setting_the_symmetry_value_Notification, NotificationButtons.OK, NotificationTypes.GenericInformation);
					return;
				}
				if (value == SymmetryOption.Custom)
				{
					_notifications.Show(ApplicationLayerResource.MPNVM_Setting_the_symmetry_value_to_Custom_Notification, NotificationButtons.OK, NotificationTypes.GenericInformation);
					return;
				}
				foreach (AnimatableViewModel<IPartInstanceDataModel> viewModel in ViewModels)
				{
                    // The edit is made on a clone, and the changed copy is handed to
                    // changer.ChangeProperty as the new MeshSettings value.
                    MeshSettings meshSettings = (MeshSettings)viewModel.DataModel.InventoryPart.MeshSettings.Clone();
					if (value == SymmetryOption.None)
					{
						// With None the symmetry is switched off and the existing plane is left as
						// it was.
						meshSettings.ForceSymmetry = false;
					}
					else
					{
						meshSettings.ForceSymmetry = true;
                        // Distance 0 keeps the plane through the origin. GetSymmetryOption reads
                        // any positive distance back as Custom, so this zero is what lets X, Y and
                        // Z be recognised again later.
                        Plane symmetricPlane = new Daldarix.Common.Base.GeometryMath.Plane
						{
							Distance = 0f
						};
						if (value == SymmetryOption.X)
						{
							symmetricPlane.Normal = Float3.XAxis;
						}
						else if (value == SymmetryOption.Y)
						{
							symmetricPlane.Normal = Float3.YAxis;
						}
						else if (value == SymmetryOption.Z)
						{
							symmetricPlane.Normal = Float3.ZAxis;
						}
						meshSettings.ForcedSymmetricPlane = symmetricPlane;
					}
					// The change targets the inventory part behind each instance, through the
					// changer, rather than the instance itself.
					changer.ChangeProperty((IBaseDataModel)viewModel.DataModel.InventoryPart, "MeshSettings", meshSettings);
				}
				RaiseThisPropertyChanged("Symmetry");
			}
		}

		/// <summary>
		/// Pattern for the nullable flags below: the getter returns the base helper's combined
		/// value, and the setter writes only when a value is present, so a null coming from the UI
		/// changes nothing.
		/// </summary>
		public bool? ShowPhysicsItems
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("ShowPhysicsItems");
			}
			set
			{
				if (value.HasValue)
				{
					SetMultiNodeProperty("ShowPhysicsItems", value.Value);
				}
			}
		}

		public bool? IsVisible
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("IsVisible");
			}
			set
			{
				if (value.HasValue)
				{
					SetMultiNodeProperty("IsVisible", value.Value);
				}
			}
		}

		public bool? ShowInEnvironmentOnly
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("ShowInEnvironmentOnly");
			}
			set
			{
				if (value.HasValue)
				{
					SetMultiNodeProperty("ShowInEnvironmentOnly", value.Value);
				}
			}
		}

		public bool? IsEnabled
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("IsEnabled");
			}
			set
			{
				if (value.HasValue)
				{
					SetMultiNodeProperty("IsEnabled", value.Value);
				}
			}
		}

		public float Opacity
		{
			get
			{
				// With no value from the helper the opacity reads as fully opaque (1); the setter
				// always writes the given value.
				float? multiNodeStructProperty = GetMultiNodeStructProperty<float>("Opacity");
				if (multiNodeStructProperty.HasValue)
				{
					return (float)multiNodeStructProperty;
				}
				return 1f;
			}
			set
			{
				SetMultiNodeProperty("Opacity", value);
			}
		}

		public float CornerRounding
		{
			get
			{
				// With no value from the helper the first part's own rounding is shown, so this
				// getter needs a non-empty selection.
				float? multiNodeStructProperty = GetMultiNodeStructProperty<float>("CornerRounding");
				if (multiNodeStructProperty.HasValue)
				{
					return (float)multiNodeStructProperty;
				}
				PartViewModel partViewModel = ViewModels.First();
				return partViewModel.CornerRounding;
			}
			set
			{
				SetMultiNodeProperty("CornerRounding", value);
			}
		}

		public bool? EnableBakedMaps
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("EnableBakedMaps");
			}
			set
			{
				if (value.HasValue)
				{
					SetMultiNodeProperty("EnableBakedMaps", value.Value);
				}
			}
		}

		public bool? ShowWireframe
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("ShowWireframe");
			}
			set
			{
				if (value.HasValue)
				{
					SetMultiNodeProperty("ShowWireframe", value.Value);
				}
			}
		}

		public float? BakedMapIntensity
		{
			get
			{
				// Same nullable pattern as the flags above; the setter writes only a present
				// value.
				return GetMultiNodeStructProperty<float>("BakedMapIntensity");
			}
			set
			{
				if (value.HasValue)
				{
					SetMultiNodeProperty("BakedMapIntensity", (float)value);
				}
			}
		}

		private Visibility[] visibilityModes;

		public IEnumerable<Visibility> VisibilityModes
		{
			get
			{
				return visibilityModes;
			}
		}

		public Visibility? VisibilityMode
		{
			get
			{
				// Same nullable pattern; null from the UI leaves every part's mode as it is.
				return GetMultiNodeStructProperty<Visibility>("VisibilityMode");
			}
			set
			{
				if (value.HasValue)
				{
					SetMultiNodeProperty("VisibilityMode", value.Value);
				}
			}
		}

		public float NormalFacetAngle
		{
			get
			{
				return _normalFacetAngle;
			}
			set
			{
				// Raises a change event on every set, unlike the two normal flags below, which
				// raise only when the value differs.
				_normalFacetAngle = value;
				RaiseThisPropertyChanged("NormalFacetAngle");
			}
		}

		public bool IsFacetedNormals
		{
			get
			{
				return _isFacetedNormals;
			}
			set
			{
				if (_isFacetedNormals != value)
				{
					_isFacetedNormals = value;
					RaiseThisPropertyChanged("IsFacetedNormals");
				}
			}
		}

		public bool IsSmoothNormals
		{
			get
			{
				return _isSmoothNormals;
			}
			set
			{
				if (_isSmoothNormals != value)
				{
					_isSmoothNormals = value;
					RaiseThisPropertyChanged("IsSmoothNormals");
				}
			}
		}

		/// <returns>
		/// True, if all PartsViewModels are in the same model, else false;
		/// </returns>
		public bool AllPartsUnderSameModel
		{
			get
			{
				// Counts distinct models; exactly one is required, so an empty selection reads
				// false.
				return ViewModels.Select((PartViewModel x) => x.DataModel.Model).Distinct().Count() == 1;
			}
		}

		/// <returns>
		/// A list containing all the groups relative to all the parts in Tree, unless all selected parts belong to different Models.
		/// </returns>
		public IEnumerable<PartViewModel> AvailableGroups
		{
			get
			{
				// Stays empty when the parts span more than one model.
				List<PartViewModel> allGroups = new List<PartViewModel>();
				if (!AllPartsUnderSameModel)
				{
					return allGroups;
				}
				// Walks the first part's root model depth-first and keeps every group it meets.
				foreach (PartViewModel rootPart in ViewModels.First().GetRootModel().Children)
				{
					allGroups.AddRange(GetAllPartGroups(rootPart));
				}
				// The first part's current parent is dropped, so the group it already sits in is
				// not offered as a target.
				PartViewModel parentAsPartViewModel = ViewModels.First().Parent as PartViewModel;
				if (parentAsPartViewModel != null && allGroups.Contains(parentAsPartViewModel))
				{
					allGroups.Remove(parentAsPartViewModel);
				}
				return allGroups;
			}
		}

		public bool? AreAnyPartsAGroup
		{
			get
			{
				// Returns the base helper's combined value of each part's IsGroup property.
				return GetMultiNodeStructProperty<bool>("IsGroup");
			}
		}

		public double TessellationQuality
		{
			get
			{
				return _tessellationQuality;
			}
			set
			{
				// An exact compare; the advanced setters below use DoubleEqual instead.
				if (_tessellationQuality != value)
				{
					_tessellationQuality = value;
					// Derives the three advanced values from the quality and assigns them through
					// their setters. The DistTolerance setter then computes a quality back from
					// the advanced values; since _tessellationQuality is already stored, that
					// nested set stops as soon as the computed quality matches it.
					MeshRefinementData newAdvancedTessellations = new MeshRefinementData();
					newAdvancedTessellations.CalcAdvancedFromTq(value);
					DistTolerance = newAdvancedTessellations.DistTolerance;
					MaxEdgeLength = newAdvancedTessellations.MaxEdgeLength;
					NormalAngleTolerance = newAdvancedTessellations.NormalAngleTolerance;
					RaiseThisPropertyChanged("TessellationQuality");
				}
			}
		}

		public double DistTolerance
		{
			get
			{
				return _distTolerance;
			}
			set
			{
				// DoubleEqual compares with a tolerance, so a tiny change is ignored and neither
				// the field nor the quality is touched.
				if (!MathHelpers.DoubleEqual(_distTolerance, value))
				{
					// Inputs below the constant shown are raised to it, so the stored tolerance
					// never drops under that floor.
					_distTolerance = Math.Max(0.0020000000949949026, value);
					// Uses the current edge-length and angle fields. When reached from the
					// TessellationQuality setter they still hold their earlier values, because
					// that setter assigns DistTolerance first.
					MeshRefinementData advancedSettings = new MeshRefinementData
					{
						DistTolerance = _distTolerance,
						MaxEdgeLength = _maxEdgeLength,
						NormalAngleTolerance = _normalAngleTolerance
					};
					// Writes the derived quality back through its setter, which in turn refreshes
					// all three advanced values.
					TessellationQuality = advancedSettings.CalcTqFromAdvanced();
					RaiseThisPropertyChanged("DistTolerance");
				}
			}
		}

		public double NormalAngleTolerance
		{
			get
			{
				return _normalAngleTolerance;
			}
			set
			{
				if (!MathHelpers.DoubleEqual(_normalAngleTolerance, value))
				{
					// Negative input is clamped to zero; unlike DistTolerance, no quality is
					// recomputed from this value.
					_normalAngleTolerance = Math.Max(0.0, value);
					RaiseThisPropertyChanged("NormalAngleTolerance");
				}
			}
		}

		public double MaxEdgeLength
		{
			get
			{
				return _maxEdgeLength;
			}
			set
			{
				if (!MathHelpers.DoubleEqual(_maxEdgeLength, value))
				{
					// Negative input is clamped to zero; the quality is left as it is.
					_maxEdgeLength = Math.Max(0.0, value);
					RaiseThisPropertyChanged("MaxEdgeLength");
				}
			}
		}

		public bool IsTessellationAvailable
		{
			get
			{
				// True only when no part reports tessellation as unavailable, which also makes an
				// empty selection read true.
				return !ViewModels.Any((PartViewModel item) => !item.IsTessellationAvailable);
			}
		}

		public bool IsTessellationInternal
		{
			get
			{
				// True as soon as any single part reports internal tessellation.
				return ViewModels.Any((PartViewModel item) => item.IsTessellationInternal);
			}
		}

		/// <summary>
		/// Each equality flag tells whether all compared parts share that value.
		/// SetTessellationValuesForMultiPart compares only while a flag is still true; the flags
		/// are fields that start false, and the re-tessellation callback sets them true.
		/// </summary>
		private bool distTolerenceEquality;

		public bool DistTolerenceEquality
		{
			get
			{
				return distTolerenceEquality;
			}
			set
			{
				distTolerenceEquality = value;
				RaiseThisPropertyChanged("DistTolerenceEquality");
			}
		}

		private bool maxEdgeLengthEquality;

		public bool MaxEdgeLengthEquality
		{
			get
			{
				return maxEdgeLengthEquality;
			}
			set
			{
				maxEdgeLengthEquality = value;
				RaiseThisPropertyChanged("MaxEdgeLengthEquality");
			}
		}

		private bool normalAngleToleranceEquality;

		public bool NormalAngleToleranceEquality
		{
			get
			{
				return normalAngleToleranceEquality;
			}
			set
			{
				normalAngleToleranceEquality = value;
				RaiseThisPropertyChanged("NormalAngleToleranceEquality");
			}
		}

		/// <summary>
		/// Unlike the nullable flags above, these expander setters pass the value, null included,
		/// straight to the helper.
		/// </summary>
		public bool? ModelTabTransformExpanded
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("ModelTabTransformExpanded");
			}
			set
			{
				SetMultiNodeProperty("ModelTabTransformExpanded", value);
			}
		}

		public bool? ModelTabPartControlExpanded
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("ModelTabPartControlExpanded");
			}
			set
			{
				SetMultiNodeProperty("ModelTabPartControlExpanded", value);
			}
		}

		public bool? ModelTabVehicleExpanded
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("ModelTabVehicleExpanded");
			}
			set
			{
				SetMultiNodeProperty("ModelTabVehicleExpanded", value);
			}
		}

		public bool? ModelTabPreviewOptionsExpanded
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("ModelTabPreviewOptionsExpanded");
			}
			set
			{
				SetMultiNodeProperty("ModelTabPreviewOptionsExpanded", value);
			}
		}

		public bool? ModelTabBakedLightingExpanded
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("ModelTabBakedLightingExpanded");
			}
			set
			{
				SetMultiNodeProperty("ModelTabBakedLightingExpanded", value);
			}
		}

		public bool? ModelTabTessellationSettingsExpanded
		{
			get
			{
				return GetMultiNodeStructProperty<bool>("ModelTabTessellationSettingsExpanded");
			}
			set
			{
				SetMultiNodeProperty("ModelTabTessellationSettingsExpanded", value);
			}
		}

		public bool IsSingleSelection
		{
			get
			{
				// Fixed at false for a multi-selection.
				return false;
			}
		}

		/// <summary>
		/// True, if all scaling-transforms of each node in this MetaNode is allowed
		/// </summary>
		/// <value><c>true</c> if this instance is scaleable; otherwise, <c>false</c>.</value>
		public bool IsScaleable
		{
			get
			{
				// Like IsMovable, IsRotatable and IsGroup below, this uses All, so it needs every
				// part to agree and reads true for an empty selection.
				return ViewModels.All((PartViewModel m) => m.IsScaleable);
			}
		}

		/// <summary>
		/// True, if all move-transforms of each node in this MetaNode is allowed
		/// </summary>
		/// <value><c>true</c> if this instance is movable; otherwise, <c>false</c>.</value>
		public bool IsMovable
		{
			get
			{
				return ViewModels.All((PartViewModel m) => m.IsMovable);
			}
		}

		/// <summary>
		/// True, if all rotate-transforms of each node in this MetaNode is allowed
		/// </summary>
		/// <value><c>true</c> if this instance is rotatable; otherwise, <c>false</c>.</value>
		public bool IsRotatable
		{
			get
			{
				return ViewModels.All((PartViewModel m) => m.IsRotatable);
			}
		}

		/// <summary>
		/// True, if all of the selected parts are part groups
		/// </summary>
		/// <value><c>true</c> if this instance is group; otherwise, <c>false</c>.</value>
		public bool IsGroup
		{
			get
			{
				return ViewModels.All((PartViewModel m) => m.IsGroup);
			}
		}

		public ICommand MultiPartZeroTransformCommand
		{
			get
			{
				// Each command is created on first read and then reused, so every binding sees the
				// same instance.
				if (multiPartZeroTransformCommand == null)
				{
					multiPartZeroTransformCommand = new RelayCommand(delegate
					{
						MultiPartZeroTransform();
					});
				}
				return multiPartZeroTransformCommand;
			}
		}

		/// <summary>
		/// Resets the position, rotation and scale for all the selected parts
		/// </summary>
		public void MultiPartZeroTransform()
		{
			// Each part resets itself; no composite command is opened around the loop here.
			foreach (PartViewModel viewModel in viewModels)
			{
				viewModel.ZeroTransform();
			}
		}

		public ICommand MultiPartNodeFreezeTransformCommand
		{
			get
			{
				if (multiPartNodeFreezeTransformCommand == null)
				{
					multiPartNodeFreezeTransformCommand = new RelayCommand(delegate
					{
						MultiPartNodeFreezeTransform();
					});
				}
				return multiPartNodeFreezeTransformCommand;
			}
		}

		/// <summary>
		/// Applies any modified transform values (not identities) to all Selected Parts
		/// </summary>
		public void MultiPartNodeFreezeTransform()
		{
			foreach (PartViewModel viewModel in viewModels)
			{
				// Each part freezes its own transform, with Matrix34.Identity as the argument, and
				// again without a composite command around the loop.
				viewModel.DoPartNodeFreezeTransform(Matrix34.Identity);
			}
		}

		public ICommand MultiPartZeroPivotCommand
		{
			get
			{
				if (multiPartZeroPivotCommand == null)
				{
					multiPartZeroPivotCommand = new RelayCommand(delegate
					{
						MultiPartZeroPivot();
					});
				}
				return multiPartZeroPivotCommand;
			}
		}

		/// <summary>
		/// Resets the pivot position and pivot rotation for all the selected parts
		/// </summary>
		public void MultiPartZeroPivot()
		{
			foreach (PartViewModel viewModel in viewModels)
			{
				// Each part resets its own pivot; as in the methods above, no composite command is
				// opened.
				viewModel.ZeroPivot();
			}
		}

		private RelayCommand multiPartZeroTransformCommand;

		private RelayCommand multiPartNodeFreezeTransformCommand;

		private RelayCommand multiPartZeroPivotCommand;

		private RelayCommand movePartsToNewGroupCommand;

		public ICommand MovePartsToNewGroupCommand
		{
			get
			{
				// Built once, with CanMovePartsToNewGroup as its can-execute check.
				return movePartsToNewGroupCommand ?? (movePartsToNewGroupCommand = new RelayCommand(MovePartsToNewGroup, CanMovePartsToNewGroup));
			}
		}

		private bool CanMovePartsToNewGroup(object obj)
		{
			// First() throws on an empty list, so this check needs at least one selected part.
			IPartParentViewModel parent = ViewModels.First();
			// Returns false when any selected part is an ancestor of the first selected part;
			// otherwise the result depends on all parts sharing one model.
			foreach (PartViewModel item in ViewModels)
			{
				if (IsPartChild(item, parent))
				{
					return false;
				}
			}
			return AllPartsUnderSameModel;
		}

		private void MovePartsToNewGroup(object obj)
		{
			// The move is handed to the first part's own MovePartsToGroupCommand, with reorder
			// arguments listing every selected part, ReorderType.Above, and that first part as the
			// target.
			IPartParentViewModel viewModel = BaseViewModels.First() as IPartParentViewModel;
			if (viewModel != null)
			{
				ReorderItemsEventArgs reorderItemsEventArgs = new ReorderItemsEventArgs(ExtendedTreeView.ReorderItemsEvent, BaseViewModels.ToList(), ReorderType.Above, viewModel);
				viewModel.MovePartsToGroupCommand.Execute(reorderItemsEventArgs);
			}
		}

		/// <summary>
		/// True when item's children contain target or any of target's ancestors. Example: A has
		/// child B and B has child C; IsPartChild(A, C) fails on C, climbs to B, finds B among A's
		/// children and returns true.
		/// </summary>
		private bool IsPartChild(IPartParentViewModel item, IPartParentViewModel target)
		{
			if (((IBaseDataModelViewModel)item).Children.Contains((IBaseDataModelViewModel)target))
			{
				return true;
			}
			return target.Parent != null && IsPartChild(item, target.Parent);
		}

		private RelayCommand redoTessellationQuality;

		public ICommand RedoTessellationQuality
		{
			get
			{
				if (redoTessellationQuality == null)
				{
					redoTessellationQuality = new RelayCommand(delegate
					{
						DoRedoTessellationForSelectedPartsCommand();
					});
				}
				return redoTessellationQuality;
			}
		}

		private void DoRedoTessellationForSelectedPartsCommand()
		{
			// The real work runs through the long-job manager. The second argument marks all three
			// tessellation values as shared again once the job is over, and the exception callback
			// logs the failure.
			LongJobDelegate jobDelegate = delegate
			{
				RedoTessellationForSelectedParts();
			};
			_longJobManager.RunLongJob(jobDelegate, delegate
			{
				DistTolerenceEquality = true;
				MaxEdgeLengthEquality = true;
				normalAngleToleranceEquality = true;
			}, delegate(Exception exception)
			{
				Log.Error("ReTessellation for selected parts aborted" + exception.Message);
			}, delegate
			{
			});
		}

		private void RedoTessellationForSelectedParts()
		{
			// The whole re-tessellation runs inside one composite command.
			using (changer.BeginCompositeCommand())
			{
				// The as-cast yields null when the list is not a List<PartViewModel>; the
				// hand-back loop at the end then adds nothing.
				List<PartViewModel> reTesselatablePartViewModels = viewModels as List<PartViewModel>;
				IList<IPartInstanceDataModel> assetHandlePartInstances = new List<IPartInstanceDataModel>();
				IList<PartViewModel> assetHandlePartViewModels = new List<PartViewModel>();
				IList<MeshRefinementData> originalTessellationSettings = new List<MeshRefinementData>();
				// The abortion delegate receives the list of settings recorded in the loop below
				// and writes them back onto the parts.
				ProgressJob job = new ProgressJob
				{
					Description = string.Format("Re-Tessellate Selected Parts"),
					Category = ProgressCategories.Geometry,
					AbortionDelegate = delegate
					{
						MultiPartReTessellationCanceledHandle(reTesselatablePartViewModels, originalTessellationSettings);
					}
				};
				using (_progressManager.CreateJob(job))
				{
					ProcessedMeshAcquisitionStrategy meshAcquisitionStrategy;
					foreach (PartViewModel viewModel in viewModels)
					{
						try
						{
							// Each entry records this object's current quality and advanced values
							// before they are written to the part.
							MeshRefinementData oldTessellationSettings = new MeshRefinementData
							{
								TessellationQuality = (float)TessellationQuality,
								DistTolerance = _distTolerance,
								NormalAngleTolerance = _normalAngleTolerance,
								MaxEdgeLength = _maxEdgeLength
							};
							originalTessellationSettings.Add(oldTessellationSettings);
							viewModel.TessellationQuality = (float)TessellationQuality;
							viewModel.DistTolerance = DistTolerance;
							viewModel.NormalAngleTolerance = NormalAngleTolerance;
							viewModel.MaxEdgeLength = MaxEdgeLength;
							// A part whose preparation throws is logged and skipped. Each instance
							// is kept beside its part, so the pairing at the end stays right.
							assetHandlePartInstances.Add(viewModel.GetPartInstanceWithUpdatedTessellationProperties());
							assetHandlePartViewModels.Add(viewModel);
							// The root model re-reads its tessellation values after each part has
							// been updated.
							viewModel.GetRootModel().SetTessellationValuesForModel();
						}
						catch (Exception exception)
						{
							Log.Debug(exception.Message + "Collecting parts for MultiPart-Re-Tessellation failed");
						}
					}
					ProjectAssetAcquisitionManager assetAcquisitionManager = _context.GetService<ProjectAssetAcquisitionManager>();
					// Cached NURBS are used and acquisition runs sequentially, in one batch call
					// for all collected instances.
					meshAcquisitionStrategy = new ProcessedMeshAcquisitionStrategy
					{
						UseCachedNURBS = true,
						RunInParallel = false
					};
					assetAcquisitionManager.BatchAcquireRelevantAssets(assetHandlePartInstances, allowImport: true, meshAcquisitionStrategy, new DummyProgressState());
					for (int i = 0; i < assetHandlePartInstances.Count; i++)
					{
						if (reTesselatablePartViewModels != null)
						{
							// Dispatcher.Invoke runs synchronously, so the captured index i still
							// holds this iteration's value when the delegate runs on the part's
							// dispatcher.
							assetHandlePartViewModels[i].Dispatcher.Invoke(delegate
							{
								assetHandlePartViewModels[i].AddRetessellatedParts(assetHandlePartViewModels[i].DataModel, assetHandlePartInstances[i] as PartInstanceDataModel);
							});
						}
					}
				}
			}
		}

		private void MultiPartReTessellationCanceledHandle(List<PartViewModel> partViewModels, IList<MeshRefinementData> originalTessellationSettings)
		{
			// Restores by index: part i gets back the settings recorded at position i.
			for (int i = 0; i < partViewModels.Count; i++)
			{
				partViewModels[i].TessellationQuality = originalTessellationSettings[i].TessellationQuality;
				partViewModels[i].DistTolerance = originalTessellationSettings[i].DistTolerance;
				partViewModels[i].MaxEdgeLength = originalTessellationSettings[i].MaxEdgeLength;
				partViewModels[i].NormalAngleTolerance = originalTessellationSettings[i].NormalAngleTolerance;
			}
		}

		private RelayCommand hideCommand;

		public ICommand HideCommand
		{
			get
			{
				if (hideCommand == null)
				{
					hideCommand = new RelayCommand(delegate
					{
						// Hide and Show go through the IsVisible setter, so they reach every
						// selected part through the multi-node helper.
						IsVisible = false;
					});
				}
				return hideCommand;
			}
		}

		private RelayCommand showCommand;

		public ICommand ShowCommand
		{
			get
			{
				if (showCommand == null)
				{
					showCommand = new RelayCommand(delegate
					{
						IsVisible = true;
					});
				}
				return showCommand;
			}
		}

		private RelayCommand showAllPartsCommand;

		public ICommand ShowAllPartsCommand
		{
			get
			{
				if (showAllPartsCommand == null)
				{
					showAllPartsCommand = new RelayCommand(delegate
					{
						// Executable only when CanShowAllParts finds at least one model that can
						// show all parts.
						ShowAllParts();
					}, CanShowAllParts);
				}
				return showAllPartsCommand;
			}
		}

		private RelayCommand createNewGroupCommand;

		public ICommand CreateNewGroupCommand
		{
			get
			{
				if (createNewGroupCommand == null)
				{
					createNewGroupCommand = new RelayCommand(delegate
					{
						CreateNewPartGroup();
					}, (object e) => AllPartsUnderSameModel);
				}
				return createNewGroupCommand;
			}
		}

		private RelayCommand movePartsToGroupCommand;

		public ICommand MovePartsToGroupCommand
		{
			get
			{
				if (movePartsToGroupCommand == null)
				{
					// The command parameter is expected to be the target group's PartViewModel.
					movePartsToGroupCommand = new RelayCommand(MovePartsToGroup, (object e) => AllPartsUnderSameModel);
				}
				return movePartsToGroupCommand;
			}
		}

		private RelayCommand ungroupCommand;

		public ICommand UngroupCommand
		{
			get
			{
				if (ungroupCommand == null)
				{
					ungroupCommand = new RelayCommand(delegate
					{
						// Enabled only when CanDoUngroup accepts the selection.
						DoUngroup();
					}, (object e) => CanDoUngroup());
				}
				return ungroupCommand;
			}
		}

		private RelayCommand mergePartsCommand;

		public ICommand MergePartsCommand
		{
			get
			{
				if (mergePartsCommand == null)
				{
					mergePartsCommand = new RelayCommand(delegate
					{
						// Enabled only when all parts share one root model.
						DoMergeParts();
					}, (object e) => CanMergeParts());
				}
				return mergePartsCommand;
			}
		}

		private RelayCommand pasteMaterialCommand;

		public ICommand PasteMaterialCommand
		{
			get
			{
				return pasteMaterialCommand ?? (pasteMaterialCommand = new RelayCommand(delegate
				{
					PasteMaterialFromClipboard();
				}, CanExecutePasteMaterial));
			}
		}

		private bool CanExecutePasteMaterial(object param)
		{
			// Besides answering can-execute, this also updates the command title each time it is
			// queried: it names the copied material when one is found, and otherwise falls back to
			// the generic title.
			if (_clipboardManager != null && _clipboardManager.CanPasteMaterialFromClipboard())
			{
				IInventoryMaterialDataModel materialDataModel = _clipboardManager.GetMaterialFromClipboard();
				if (materialDataModel != null)
				{
					pasteMaterialCommand.Title = string.Format(ApplicationLayerResource.MVM_Assign_Appearance, materialDataModel.Name);
				}
				// Returns true whenever the clipboard reports it can paste, even if no material
				// object was returned.
				return true;
			}
			pasteMaterialCommand.Title = ApplicationLayerResource.MMV_Assign_Copied_Appearance;
			return false;
		}

		private RelayCommand copyMaterialCommand;

		public ICommand CopyMaterialCommand
		{
			get
			{
				return copyMaterialCommand ?? (copyMaterialCommand = new RelayCommand(delegate
				{
				}, (object param) => false));
			}
		}

		private RelayCommand rebuildNormalsCommand;

		public ICommand RebuildNormalsCommand
		{
			get
			{
				if (rebuildNormalsCommand == null)
				{
					rebuildNormalsCommand = new RelayCommand(delegate
					{
						RebuildNormals();
					});
				}
				return rebuildNormalsCommand;
			}
		}

		private RelayCommand snapToGroundCommand;

		public ICommand SnapToGroundCommand
		{
			get
			{
				if (snapToGroundCommand == null)
				{
					snapToGroundCommand = new RelayCommand(delegate
					{
						SnapToGround();
					});
				}
				return snapToGroundCommand;
			}
		}

		/// <summary>
		/// Snaps parts together to the ground plane as if they are a single part.
		/// </summary>
		public void SnapToGround()
		{
			// The union of all parts' world-space boxes is taken, so the selection is snapped as
			// one block.
			AxisAlignedBoundingBox aabb = default(AxisAlignedBoundingBox);
			aabb.SetAccumulationStartValues();
			foreach (PartViewModel viewModel in viewModels)
			{
				OrientedBox box = _modelHelpers.GetPartInstanceWorldSpaceBoundingBox(viewModel.DataModel);
				AxisAlignedBoundingBox partInstanceBBox = box.GetBoundingBox();
				aabb.Union(partInstanceBBox);
			}
			// Nothing moves unless the accumulated box is non-inverted, that is, unless at least
			// one part contributed a box.
			if (!aabb.IsInverted())
			{
				// Every part is shifted down by the box's bottom height. Example: a union bottom
				// at Y = 2.5 moves each part down by 2.5, so the lowest point lands on Y = 0 and
				// the parts keep their height differences.
				float yDif = aabb.GetBottomCenter().Y;
				using (changer.BeginCompositeCommand())
				{
					foreach (PartViewModel viewModel in viewModels)
					{
						Float3 newPosition = viewModel.Position;
						newPosition.Y -= yDif;
						viewModel.Position = newPosition;
					}
				}
			}
		}

		private RelayCommand snapToGroundIndividuallyCommand;

		public ICommand SnapToGroundIndividuallyCommand
		{
			get
			{
				if (snapToGroundIndividuallyCommand == null)
				{
					snapToGroundIndividuallyCommand = new RelayCommand(delegate
					{
						SnapToGroundIndividually();
					});
				}
				return snapToGroundIndividuallyCommand;
			}
		}

		/// <summary>
		/// Snaps parts together to the ground plane individually.
		/// </summary>
		public void SnapToGroundIndividually()
		{
			using (changer.BeginCompositeCommand())
			{
				foreach (PartViewModel viewModel in viewModels)
				{
					// Each part snaps on its own box, so parts at different heights all end up
					// resting on the ground.
					viewModel.SnapToGround();
				}
			}
		}

		private RelayCommand multiPartCenterCommand;

		public ICommand MultiPartCenterCommand
		{
			get
			{
				if (multiPartCenterCommand == null)
				{
					multiPartCenterCommand = new RelayCommand(delegate
					{
						MultiPartCenter();
					});
				}
				return multiPartCenterCommand;
			}
		}

		/// <summary>
		/// Centers all the parts together (in a group) on the ground plane.
		/// </summary>
		public void MultiPartCenter()
		{
			AxisAlignedBoundingBox aabb = default(AxisAlignedBoundingBox);
			aabb.SetAccumulationStartValues();
			foreach (PartViewModel viewModel in viewModels)
			{
				OrientedBox box = _modelHelpers.GetPartInstanceWorldSpaceBoundingBox(viewModel.DataModel);
				AxisAlignedBoundingBox partInstanceBBox = box.GetBoundingBox();
				aabb.Union(partInstanceBBox);
			}
			if (!aabb.IsInverted())
			{
				// Only X and Z are shifted, by the union box center; Y is kept. Example: a center
				// of (3,1,-2) moves a part at (5,0,0) to (2,0,2).
				Float3 center = aabb.GetCenter();
				using (changer.BeginCompositeCommand())
				{
					foreach (PartViewModel viewModel in viewModels)
					{
						Float3 position = viewModel.Position;
						viewModel.Position = new Float3(position.x - center.x, position.Y, position.z - center.z);
					}
				}
			}
		}

		private RelayCommand multiPartPivotCenterGroupCommand;

		public ICommand MultiPartPivotCenterGroupCommand
		{
			get
			{
				if (multiPartPivotCenterGroupCommand == null)
				{
					multiPartPivotCenterGroupCommand = new RelayCommand(delegate
					{
						MultiPartPivotCenterGroup();
					});
				}
				return multiPartPivotCenterGroupCommand;
			}
		}

		/// <summary>
		/// Centers pivot of all the bbox center of all the selected parts.
		/// </summary>
		public void MultiPartPivotCenterGroup()
		{
			AxisAlignedBoundingBox aabb = default(AxisAlignedBoundingBox);
			aabb.SetAccumulationStartValues();
			foreach (PartViewModel viewModel in viewModels)
			{
				OrientedBox box = _modelHelpers.GetPartInstanceWorldSpaceBoundingBox(viewModel.DataModel);
				AxisAlignedBoundingBox partInstanceBBox = box.GetBoundingBox();
				aabb.Union(partInstanceBBox);
			}
			if (!aabb.IsInverted())
			{
				Float3 center = aabb.GetCenter();
				using (changer.BeginCompositeCommand())
				{
					// Setting PivotPosition moves every part's pivot by the difference from the
					// last shared pivot, and the same value is then also passed to the multi-node
					// helper.
					PivotPosition = new Float3(center.x, center.y, center.z);
					SetMultiNodeProperty("PivotPosition", PivotPosition);
				}
			}
		}

		private RelayCommand multiPartPivotCenterEnvironmentCommand;

		public ICommand MultiPartPivotCenterEnvironmentCommand
		{
			get
			{
				if (multiPartPivotCenterEnvironmentCommand == null)
				{
					multiPartPivotCenterEnvironmentCommand = new RelayCommand(delegate
					{
						MultiPartPivotCenterEnvironment();
					});
				}
				return multiPartPivotCenterEnvironmentCommand;
			}
		}

		/// <summary>
		/// Centers pivot of all the parts to world zero.
		/// </summary>
		public void MultiPartPivotCenterEnvironment()
		{
			using (changer.BeginCompositeCommand())
			{
				// Only X and Z of the shared pivot are zeroed; the setter moves each part's pivot
				// by that difference before every part centres its own pivot.
				PivotPosition = new Float3(0f, PivotPosition.Y, 0f);
				foreach (PartViewModel viewModel in viewModels)
				{
					viewModel.CenterPivotPointInEnvironment();
				}
			}
		}

		private RelayCommand multiPartCenterIndividuallyCommand;

		public ICommand MultiPartCenterIndividuallyCommand
		{
			get
			{
				if (multiPartCenterIndividuallyCommand == null)
				{
					multiPartCenterIndividuallyCommand = new RelayCommand(delegate
					{
						MultiPartCenterIndividually();
					});
				}
				return multiPartCenterIndividuallyCommand;
			}
		}

		/// <summary>
		/// Centers selected parts individually on the ground plane.
		/// </summary>
		public void MultiPartCenterIndividually()
		{
			using (changer.BeginCompositeCommand())
			{
				foreach (PartViewModel viewModel in viewModels)
				{
					// Each part is centred on its own box, unlike MultiPartCenter, which shifts
					// them all by one common offset.
					viewModel.Center();
				}
			}
		}

		private RelayCommand multiPartRotateXNinetyDegreesCommand;

		public ICommand MultiPartRotateXNinetyDegreesCommand
		{
			get
			{
				if (multiPartRotateXNinetyDegreesCommand == null)
				{
					multiPartRotateXNinetyDegreesCommand = new RelayCommand(delegate
					{
						MultiPartRotateXNinetyDegrees();
					});
				}
				return multiPartRotateXNinetyDegreesCommand;
			}
		}

		/// <summary>
		/// Rotates (+) 90 degree around X axis (on the pivot center-point)
		/// </summary>
		public void MultiPartRotateXNinetyDegrees()
		{
			using (changer.BeginCompositeCommand())
			{
				// Each part rotates about its own pivot; the composite command makes the rotation
				// of the whole selection a single change.
				foreach (PartViewModel viewModel in viewModels)
				{
					viewModel.RotateXNinetyDegrees();
				}
			}
		}

		private RelayCommand multiPartRotateYNinetyDegreesCommand;

		public ICommand MultiPartRotateYNinetyDegreesCommand
		{
			get
			{
				if (multiPartRotateYNinetyDegreesCommand == null)
				{
					multiPartRotateYNinetyDegreesCommand = new RelayCommand(delegate
					{
						MultiPartRotateYNinetyDegrees();
					});
				}
				return multiPartRotateYNinetyDegreesCommand;
			}
		}

		/// <summary>
		/// Rotates (+) 90 degree around Y axis (on the pivot center-point)
		/// </summary>
		public void MultiPartRotateYNinetyDegrees()
		{
			using (changer.BeginCompositeCommand())
			{
				foreach (PartViewModel viewModel in viewModels)
				{
					viewModel.RotateYNinetyDegrees();
				}
			}
		}

		private RelayCommand multiPartRotateZNinetyDegreesCommand;

		public ICommand MultiPartRotateZNinetyDegreesCommand
		{
			get
			{
				if (multiPartRotateZNinetyDegreesCommand == null)
				{
					multiPartRotateZNinetyDegreesCommand = new RelayCommand(delegate
					{
						MultiPartRotateZNinetyDegrees();
					});
				}
				return multiPartRotateZNinetyDegreesCommand;
			}
		}

		/// <summary>
		/// Rotates (+) 90 degree around Z axis (on the pivot center-point)
		/// </summary>
		public void MultiPartRotateZNinetyDegrees()
		{
			using (changer.BeginCompositeCommand())
			{
				foreach (PartViewModel viewModel in viewModels)
				{
					viewModel.RotateZNinetyDegrees();
				}
			}
		}

		private RelayCommand _multiPartFlipXCommand;

		public ICommand FlipXCommand
		{
			get
			{
				// The flip commands are built from method groups that take the command parameter,
				// which they do not use.
				return _multiPartFlipXCommand ?? (_multiPartFlipXCommand = new RelayCommand(MultiPartFlipX));
			}
		}

		private void MultiPartFlipX(object obj)
		{
			using (changer.BeginCompositeCommand())
			{
				foreach (PartViewModel viewModel in viewModels)
				{
					viewModel.FlipX();
				}
			}
		}

		private RelayCommand _multiPartFlipYCommand;

		public ICommand FlipYCommand
		{
			get
			{
				return _multiPartFlipYCommand ?? (_multiPartFlipYCommand = new RelayCommand(MultiPartFlipY));
			}
		}

		private void MultiPartFlipY(object obj)
		{
			using (changer.BeginCompositeCommand())
			{
				foreach (PartViewModel viewModel in viewModels)
				{
					viewModel.FlipY();
				}
			}
		}

		private RelayCommand _multiPartFlipZCommand;

		public ICommand FlipZCommand
		{
			get
			{
				return _multiPartFlipZCommand ?? (_multiPartFlipZCommand = new RelayCommand(MultiPartFlipZ));
			}
		}

		private void MultiPartFlipZ(object obj)
		{
			using (changer.BeginCompositeCommand())
			{
				foreach (PartViewModel viewModel in viewModels)
				{
					viewModel.FlipZ();
				}
			}
		}

		private void RebuildNormals()
		{
			foreach (PartViewModel viewModel in ViewModels)
			{
				// The staged normal values are copied to each part before it rebuilds, so they are
				// what drive the rebuild.
				viewModel.NormalFacetAngle = _normalFacetAngle;
				viewModel.IsSmoothNormals = _isSmoothNormals;
				viewModel.IsFacetedNormals = _isFacetedNormals;
				viewModel.RebuildNormals(false);
			}
			// One frame is queued after all parts are done, rather than one frame per part.
			_frameQueueing.QueueFrame();
		}

		private RelayCommand repairNormalsCommand;

		public ICommand RepairNormalsCommand
		{
			get
			{
				if (repairNormalsCommand == null)
				{
					repairNormalsCommand = new RelayCommand(delegate
					{
						RepairNormals();
					});
				}
				return repairNormalsCommand;
			}
		}

		private void RepairNormals()
		{
			foreach (PartViewModel viewModel in ViewModels)
			{
				// Each part repairs its own normals, and a single frame is queued afterwards.
				viewModel.RepairNormals(false);
			}
			_frameQueueing.QueueFrame();
		}

		private void CreateNewPartGroup()
		{
			// A lazy query; it is enumerated again on each use below.
			IEnumerable<IPartInstanceDataModel> models = ViewModels.Select((PartViewModel viewModel) => viewModel.DataModel);
			IEnumerable<IModelInstanceDataModel> uniqueModels = models.Select((IPartInstanceDataModel part) => part.Model).Distinct();
			// A new group is made only when all parts share exactly one model.
			if (uniqueModels.Count() != 1)
			{
				return;
			}
			// Takes the first distinct parent, so parts with different parents all move under a
			// group placed at the first part's parent.
			IPositionableDataModel parent = models.Select((IPartInstanceDataModel part) => ((IPositionableDataModel)part).Parent).Distinct().FirstOrDefault();
			if (parent != null)
			{
				// The parent and the model are mapped to their document data models before the new
				// group refers to them.
				parent = _animationDataProvider.GetMappedDataModelAnimationToDocument<IPositionableDataModel>(parent);
			}
			IModelInstanceDataModel mappedInstanceToAnimationDoc = _animationDataProvider.GetMappedDataModelAnimationToDocument(uniqueModels.First());
			string uniqueName = _objectNameManager.CreateName(typeof(PartInstanceDataModel), SR.MPNVM_Part_Group_Name);
			PartInstanceDataModel newGroup = new PartInstanceDataModel
			{
				Name = uniqueName,
				Model = mappedInstanceToAnimationDoc
			};
			((PositionableDataModel)newGroup).Parent = parent;
			using (changer.BeginCompositeCommand())
			{
				// The group is added to the model's Parts first, then each selected part is
				// re-parented to it, all in one composite command.
				changer.AddReference(mappedInstanceToAnimationDoc, "Parts", newGroup);
				foreach (IPartInstanceDataModel model in models)
				{
					changer.ChangeProperty(model, "Parent", (IPartInstanceDataModel)newGroup);
				}
			}
		}

		private void MovePartsToGroup(object param)
		{
			// Any parameter that is not a PartViewModel makes this a no-op.
			PartViewModel newParent = param as PartViewModel;
			if (newParent == null)
			{
				return;
			}
			IEnumerable<IPartInstanceDataModel> partModels = ViewModels.Select((PartViewModel viewModel) => viewModel.DataModel);
			using (changer.BeginCompositeCommand())
			{
				foreach (IPartInstanceDataModel part in partModels)
				{
					changer.ChangeProperty(part, "Parent", (IPartInstanceDataModel)newParent.BaseDataModel);
				}
			}
		}

		private bool CanDoUngroup()
		{
			// At least one selected part has to be a group.
			if (!ViewModels.Any((PartViewModel x) => x.IsGroup))
			{
				return false;
			}
			// The group being dissolved is the first part's parent; it needs a parent whose own
			// parent is not a ModelViewModel.
			IPartParentViewModel selectedGroup = ViewModels.First().Parent;
			if (selectedGroup.Parent == null || selectedGroup.Parent.Parent is ModelViewModel)
			{
				return false;
			}
			foreach (PartViewModel viewModel in viewModels)
			{
				// Every selected part has to sit directly under that same parent.
				if (viewModel.Parent == null || viewModel.Parent != selectedGroup)
				{
					return false;
				}
			}
			return true;
		}

		private void DoUngroup()
		{
			if (!ViewModels.Any((PartViewModel x) => x.IsGroup))
			{
				return;
			}
			IPartParentViewModel selectedGroup = ViewModels.First().Parent;
			if (selectedGroup == null)
			{
				return;
			}
			// Parts move up to their group's parent; if that parent is not a PartViewModel,
			// nothing is done.
			PartViewModel newParent = selectedGroup.Parent as PartViewModel;
			if (newParent == null)
			{
				return;
			}
			using (changer.BeginCompositeCommand())
			{
				foreach (PartViewModel viewModel in viewModels)
				{
					changer.ChangeProperty(viewModel.BaseDataModel, "Parent", (IPartInstanceDataModel)newParent.BaseDataModel);
				}
			}
			// Part data is rebuilt on the root model after the composite command has closed.
			newParent.GetRootModel().RebuildAllPartData();
		}

		private bool CanMergeParts()
		{
			return ViewModels.Select((PartViewModel p) => p.GetRootModel()).Distinct().Count() == 1;
		}

		private void DoMergeParts()
		{
			// If any part has baked lighting, the user is asked first, and Cancel ends the merge
			// before anything changes.
			if (ViewModels.Any((PartViewModel vm) => vm.HasBakedLighting) && _notifications.Show(ApplicationLayerResource.MPNVM_One_or_more_parts_contain_Notification, NotificationButtons.OKCancel, NotificationTypes.AssetQuestion) == NotificationResult.Cancel)
			{
				return;
			}
			if (!ViewModels.Any())
			{
				return;
			}
			// The set holds each selected part and all its descendants once, even when a selected
			// part also lies under another selected part.
			HashSet<PartViewModel> allSelectedParts = new HashSet<PartViewModel>();
			foreach (PartViewModel selectedPart in viewModels)
			{
				foreach (PartViewModel part in GetAllPartsInTree(selectedPart))
				{
					if (!allSelectedParts.Contains(part))
					{
						allSelectedParts.Add(part);
					}
				}
			}
			// Each part is mapped to its document data model before merging.
			List<IPartInstanceDataModel> partDataModelsToMerge = (from p in allSelectedParts
				select _animationDataProvider.GetMappedDataModelAnimationToDocument(p.DataModel)).ToList();
			using (changer.BeginCompositeCommand())
			{
				using (IProgressState progressState = _progressManager.CreateJob(ApplicationLayerResource.MPNVM_Part_Merging_ProgressState))
				{
					// The merged part takes the name of the first entry, which follows the
					// HashSet's enumeration order, and autoFindParent lets the merger choose the
					// parent.
					_partMerger.MergeParts(partDataModelsToMerge, partDataModelsToMerge.First().Name, autoFindParent: true, progressState);
				}
			}
			ClosePopup?.Invoke();
		}

		public bool CanShowAllParts(object param)
		{
			// Only parents that are ModelViewModels are considered, so parts sitting inside groups
			// do not count here.
			foreach (ModelViewModel model in from x in ViewModels
				select x.Parent into x
				where x as ModelViewModel != null
				select x as ModelViewModel)
			{
				if (model.CanShowAllParts(param))
				{
					return true;
				}
			}
			return false;
		}

		public void ShowAllParts()
		{
			using (changer.BeginCompositeCommand())
			{
				// A model is visited once for each selected part that sits directly under it.
				foreach (ModelViewModel model in from x in ViewModels
					select x.Parent into x
					where x as ModelViewModel != null
					select x as ModelViewModel)
				{
					model.ShowAllParts();
				}
			}
		}

		public void PasteMaterialFromClipboard()
		{
			// A null material from the clipboard leaves the parts untouched.
			IInventoryMaterialDataModel materialToPaste = _clipboardManager.GetMaterialFromClipboard();
			if (materialToPaste != null)
			{
				ApplyMaterial(materialToPaste);
			}
		}

		public void ApplyMaterial(IInventoryMaterialDataModel materialDataModel)
		{
			using (changer.BeginCompositeCommand())
			{
				foreach (PartViewModel viewModel in ViewModels)
				{
					// Each part applies the material to itself and its children, inside one
					// composite command.
					viewModel.ApplyMaterialToSelfAndChildren(materialDataModel);
				}
			}
		}

		private void SetTessellationValuesForMultiPart()
		{
			// The first part seeds all three values, so the selection needs at least one part.
			DistTolerance = ViewModels.First().DistTolerance;
			MaxEdgeLength = ViewModels.First().MaxEdgeLength;
			NormalAngleTolerance = ViewModels.First().NormalAngleTolerance;
			foreach (PartViewModel viewModel in ViewModels.Skip(1))
			{
				// Parts without tessellation are skipped and never reset a flag.
				if (!viewModel.IsTessellationAvailable)
				{
					continue;
				}
				if (DistTolerenceEquality)
				{
					// Distance tolerances are compared after rounding to five places. Example:
					// 0.01234567 and 0.01234612 both round to 0.01235 and count as equal.
					DistTolerenceEquality = MathHelpers.DoubleEqual(Math.Round(DistTolerance, 5), Math.Round(viewModel.DistTolerance, 5));
					if (!DistTolerenceEquality)
					{
						// A mismatch resets the quality to 0.5, which through its setter
						// overwrites all three advanced values.
						TessellationQuality = 0.5;
					}
				}
				if (MaxEdgeLengthEquality)
				{
					MaxEdgeLengthEquality = MathHelpers.DoubleEqual(MaxEdgeLength, viewModel.MaxEdgeLength);
					if (!MaxEdgeLengthEquality)
					{
						MaxEdgeLength = 0.0;
					}
				}
				if (NormalAngleToleranceEquality)
				{
					NormalAngleToleranceEquality = MathHelpers.DoubleEqual(NormalAngleTolerance, viewModel.NormalAngleTolerance);
					if (!NormalAngleToleranceEquality)
					{
						NormalAngleTolerance = 0.0;
					}
				}
				// The loop stops early once all three values are known to differ.
				if (!DistTolerenceEquality && !MaxEdgeLengthEquality && !NormalAngleToleranceEquality)
				{
					break;
				}
			}
		}

		private static SymmetryOption GetSymmetryOption(BaseDataModelViewModel<IPartInstanceDataModel> partNodeViewModel)
		{
			// A part instance without an inventory part reads as None.
			if (partNodeViewModel.DataModel.InventoryPart == null)
			{
				return SymmetryOption.None;
			}
			MeshSettings settings = partNodeViewModel.DataModel.InventoryPart.MeshSettings;
			if (!settings.ForceSymmetry)
			{
				return SymmetryOption.None;
			}
			// A positive plane distance means a plane off the origin, which is Custom whatever its
			// normal.
			if (settings.ForcedSymmetricPlane.Distance > 0f)
			{
				return SymmetryOption.Custom;
			}
			// The normal is checked against each axis in turn. Example: normal YAxis with distance
			// 0 gives Y, while a normal of (1,1,0) matches no axis and gives Custom.
			if (settings.ForcedSymmetricPlane.Normal.Equals(Float3.XAxis))
			{
				return SymmetryOption.X;
			}
			if (settings.ForcedSymmetricPlane.Normal.Equals(Float3.YAxis))
			{
				return SymmetryOption.Y;
			}
			if (settings.ForcedSymmetricPlane.Normal.Equals(Float3.ZAxis))
			{
				return SymmetryOption.Z;
			}
			return SymmetryOption.Custom;
		}

		private static IEnumerable<PartViewModel> GetAllPartGroups(PartViewModel viewModel)
		{
			List<PartViewModel> partgroups = new List<PartViewModel>();
			// Depth-first, pre-order: a group is listed before the groups inside it.
			if (viewModel.IsGroup)
			{
				partgroups.Add(viewModel);
			}
			foreach (PartViewModel child in viewModel.Children)
			{
				partgroups.AddRange(GetAllPartGroups(child));
			}
			return partgroups;
		}

		private static IEnumerable<PartViewModel> GetAllPartsInTree(PartViewModel model)
		{
			List<PartViewModel> allParts = new List<PartViewModel>();
			// Returns the part itself followed by all its descendants, depth-first.
			allParts.Add(model);
			foreach (PartViewModel child in model.Children)
			{
				allParts.AddRange(GetAllPartsInTree(child));
			}
			return allParts;
		}
	}
}
