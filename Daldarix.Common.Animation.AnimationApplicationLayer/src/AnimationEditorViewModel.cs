/*
 * Lets one editor panel show and change the shared properties of one or more selected animations
 * at once. AddAnimationToEdit, RemoveAnimationFromEdit and RemoveAllAnimationsFromEdit change the
 * selection. Each change then either re-reads every property through InitializeProperties, which
 * shows a value where all selected animations agree and null where they differ, or clears them
 * through ResetAllProperties when nothing is left. Property setters push user edits either to each
 * selected animation view model or, through UpdateDataModelProperty, to their data models. The
 * isInternalPropertyChange flag separates these two directions, and the playback manager's MaxTime
 * together with the first keyframe animation's PathEnd bounds the loop end segment length.
 */
namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    using Daldarix.Common.Base.Animation;
    using Daldarix.Common.Base.Maths;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Interfaces.Playback;
    using Daldarix.LorbeTra.Manipulate.Interfaces;

    [Obfuscation(Exclude = true)]
    public class AnimationEditorViewModel : BaseEditorViewModel<IAnimationDataModel>
    {
        /// <summary>
        /// Fixed choice list of the three axes; SelectedAxisOfRotation maps each entry to a unit
        /// vector.
        /// </summary>
        private static readonly IEnumerable<AxisOfRotations> axisOfRotationTypesList =
            new List<AxisOfRotations> { AxisOfRotations.X, AxisOfRotations.Y, AxisOfRotations.Z };

        /// <summary>
        /// Current selection. The first entry supplies the reference value every other entry is
        /// compared with, and each entry has OnAnimationPropertyChanged subscribed for as long as
        /// it stays in this list.
        /// </summary>
        private readonly List<IAnimationViewModel> animationViewModels = new List<IAnimationViewModel>();

        /// <summary>
        /// Cast to ITimeFrame wherever MaxTime is read; its change notifications keep
        /// MaxLoopEndSegmentLength current.
        /// </summary>
        private readonly IAnimationPlaybackManager playbackManager;

        /// <summary>
        /// Nullable backing fields: null means the selected animations disagree on the value, or
        /// that nothing is selected.
        /// </summary>
        private float? _easeIn, _easeOut;
        private bool? _isFixedTime;
        private bool? _isLocked, _isVisible, _showRibbonInViewport, _enableQuaternionRotation, _rotateAroundAimTarget;
        /// <summary>
        /// While true, setters only store the value and raise notifications without writing back to
        /// animations or data models. It is set during initialization, reset and handling of
        /// incoming animation events, which stops a write from echoing back as a new edit.
        /// </summary>
        private bool isInternalPropertyChange;
        private bool _isEditingColors;

        private float? _loopEndSegmentLength;
        private double _maxLoopEndSegmentLength;
        private string _name;
        private bool _allowRibbonToggle;

        private AnimationLoopingEnum? _loopMethod;

        private AxisOfRotations? _selectedAxisOfRotation;

        private float? _totalRotation;

        private float? visualizationSegmentTime;

        private float? visualizationThickness;

        private bool? visualizationDisplaySegmentOrientation;

        private Float3? _axisOfRotation, _centerOfRotation;

        /// <summary>
        /// Subscribes to the playback manager so the loop end limit follows MaxTime changes, and
        /// fills LoopMethods with every member of the looping enum as choices.
        /// </summary>
        public AnimationEditorViewModel(IUiChanger uiChanger, IAnimationPlaybackManager playbackManager)
            : base(uiChanger)
        {
            this.playbackManager = playbackManager;
            this.playbackManager.PropertyChanged += this.OnPlaybackManagerPropertyChanged;
            this.LoopMethods = Enum.GetValues(typeof(AnimationLoopingEnum)).Cast<AnimationLoopingEnum>().ToList();
        }

        public int EditCount => this.animationViewModels.Count;

        /// <summary>
        /// Only a single selected animation has a name that can be shown and edited.
        /// </summary>
        public bool CanEditName => this.EditCount == 1;

        public string Name
        {
            get => this._name;
            set
            {
                // Ignored unless exactly one animation is selected; a null value is stored but
                // never written to that animation.
                if (this._name == value || this.animationViewModels.Count != 1) return;

                this._name = value;
                if (this._name != null && !this.isInternalPropertyChange)
                    this.animationViewModels[0].Name = this._name;

                RaiseThisPropertyChanged(nameof(this.Name));
            }
        }

        /// <summary>
        /// The getter reads the first selected animation, so it needs a non-empty selection; the
        /// setter writes the colour to every selected animation.
        /// </summary>
        public System.Windows.Media.Color ElementColor
        {
            get => this.animationViewModels[0].ElementColor;
            set
            {
                foreach (var animation in this.animationViewModels)
                {
                    animation.ElementColor = value;
                }
                RaiseThisPropertyChanged(nameof(this.ElementColor));
            }
        }

        /// <summary>
        /// Only stored here; the value is not passed on to the animations.
        /// </summary>
        public bool IsEditingColors
        {
            get => this._isEditingColors;
            set
            {
                if (this._isEditingColors == value) return;
                this._isEditingColors = value;
            }
        }

        public bool? IsLocked
        {
            get => this._isLocked;
            set
            {
                if (this._isLocked == value) return;

                this._isLocked = value;
                // A null (mixed) value is stored for display only. The flag is raised around the
                // loop so the change events each animation sends back are ignored by
                // OnAnimationPropertyChanged.
                if (this._isLocked.HasValue && !this.isInternalPropertyChange)
                {
                    this.isInternalPropertyChange = true;
                    foreach (var animation in this.animationViewModels) animation.IsLocked = this._isLocked.Value;
                    this.isInternalPropertyChange = false;
                }

                RaiseThisPropertyChanged(nameof(this.IsLocked));
            }
        }

        public bool? IsVisible
        {
            get => this._isVisible;
            set
            {
                if (this._isVisible == value) return;

                this._isVisible = value;
                // Same pattern as IsLocked: a null value is not pushed, and the flag guards the
                // loop against echoed events.
                if (this._isVisible.HasValue && !this.isInternalPropertyChange)
                {
                    this.isInternalPropertyChange = true;
                    foreach (var animation in this.animationViewModels) animation.IsVisible = this._isVisible.Value;
                    this.isInternalPropertyChange = false;
                }

                RaiseThisPropertyChanged(nameof(this.IsVisible));
            }
        }

        public float? LoopEndSegmentLength
        {
            get => this._loopEndSegmentLength;
            set
            {
                // The value is ignored unless CanEditLoopEndSegmentLength holds, so with zero or
                // several animations, a non-keyframe animation or a locked one, the stored length
                // does not change.
                if (this._loopEndSegmentLength == value || this.CanEditLoopEndSegmentLength == false) return;

                this._loopEndSegmentLength = value;
                // Only keyframe animation view models receive the length; OfType filters out the
                // rest.
                if (this.isInternalPropertyChange == false && this._loopEndSegmentLength.HasValue)
                    foreach (var animation in this.animationViewModels.OfType<IKeyframeAnimationViewModel>())
                        animation.LoopEndSegmentLength = this._loopEndSegmentLength.Value;

                RaiseThisPropertyChanged(nameof(this.LoopEndSegmentLength));
            }
        }

        /// <summary>
        /// Upper bound for LoopEndSegmentLength, computed as MaxTime minus the first keyframe
        /// animation's PathEnd and floored at zero.
        /// </summary>
        public double MaxLoopEndSegmentLength
        {
            get => this._maxLoopEndSegmentLength;

            private set
            {
                if (this._maxLoopEndSegmentLength == value) return;

                this._maxLoopEndSegmentLength = value;
                this.RaiseThisPropertyChanged(nameof(this.MaxLoopEndSegmentLength));

                // Clamps the current length to the new bound and pushes it on. For example, with
                // MaxTime 10 and PathEnd 8 the bound is 2, so a length of 3 becomes 2. The clamp
                // is skipped while the flag is set, so a length read from the model during
                // initialization is shown as it is.
                if (this.isInternalPropertyChange == false && this.CanEditLoopEndSegmentLength)
                {
                    if (this.LoopEndSegmentLength > this._maxLoopEndSegmentLength)
                        this.LoopEndSegmentLength = (float)this._maxLoopEndSegmentLength;
                }
            }
        }

        public bool CanEditLoopEndSegmentLength
        {
            get
            {
                // When IsLocked is null, the lock state is not considered; otherwise the single
                // keyframe animation must also be unlocked.
                if (this._isLocked.HasValue == false)
                    return this.animationViewModels.Count == 1 && this.animationViewModels.First() is IKeyframeAnimationViewModel;

                return this.animationViewModels.Count == 1 && this.animationViewModels.First() is IKeyframeAnimationViewModel && this._isLocked == false;
            }
        }

        public float? VisualizationThickness
        {
            get => this.visualizationThickness;
            set
            {
                if (this.visualizationThickness == value)
                {
                    return;
                }

                // Visualization settings go to the data models through UpdateDataModelProperty
                // rather than to the view models, and the flag is not raised around that call.
                this.visualizationThickness = value;
                if (this.isInternalPropertyChange == false)
                {
                    this.UpdateDataModelProperty<float>(
                                                        this.animationViewModels.Select(x => x.AnimationDataModel),
                                                        nameof(this.VisualizationThickness),
                                                        this.visualizationThickness);
                }

                this.RaiseThisPropertyChanged(nameof(this.VisualizationThickness));
            }
        }

        public float? VisualizationSegmentTime
        {
            get => this.visualizationSegmentTime;
            set
            {
                if (this.visualizationSegmentTime == value)
                {
                    return;
                }

                // Same data model path as VisualizationThickness.
                this.visualizationSegmentTime = value;
                if (this.isInternalPropertyChange == false)
                {
                    this.UpdateDataModelProperty<float>(
                                                        this.animationViewModels.Select(x => x.AnimationDataModel),
                                                        nameof(this.VisualizationSegmentTime),
                                                        this.visualizationSegmentTime);
                }

                this.RaiseThisPropertyChanged(nameof(this.VisualizationSegmentTime));
            }
        }

        public bool? VisualizationDisplaySegmentOrientation
        {
            get => this.visualizationDisplaySegmentOrientation;
            set
            {
                if (this.visualizationDisplaySegmentOrientation == value)
                {
                    return;
                }

                // Same data model path as VisualizationThickness, using a bool.
                this.visualizationDisplaySegmentOrientation = value;
                if (this.isInternalPropertyChange == false)
                {
                    this.UpdateDataModelProperty<bool>(
                                                       this.animationViewModels.Select(x => x.AnimationDataModel),
                                                       nameof(this.VisualizationDisplaySegmentOrientation),
                                                       this.visualizationDisplaySegmentOrientation);
                }

                this.RaiseThisPropertyChanged(nameof(this.VisualizationDisplaySegmentOrientation));
            }
        }

        public AnimationLoopingEnum? LoopMethod
        {
            get => this._loopMethod;
            set
            {
                if (this._loopMethod == value) return;

                this._loopMethod = value;
                // Written to every selected data model, including a null value; the base class
                // decides what a null value means.
                if (this.isInternalPropertyChange == false)
                    this.UpdateDataModelProperty(this.animationViewModels.Select(x => x.AnimationDataModel),
                        nameof(this.LoopMethod), this._loopMethod);

                this.RaiseThisPropertyChanged(nameof(this.LoopMethod));
            }
        }

        /// <summary>
        /// Set once in the constructor from the full enum.
        /// </summary>
        public IEnumerable<AnimationLoopingEnum> LoopMethods { get; private set; }

        public bool? ShowRibbonInViewport
        {
            get => this._showRibbonInViewport;
            set
            {
                if (this._showRibbonInViewport == value)
                {
                    return;
                }

                this._showRibbonInViewport = value;
                // Same guarded fan-out as IsVisible, applied to every selected animation.
                if (this._showRibbonInViewport.HasValue && !this.isInternalPropertyChange)
                {
                    this.isInternalPropertyChange = true;
                    foreach (var animation in this.animationViewModels)
                    {
                        animation.ShowRibbonInViewport = this._showRibbonInViewport.Value;
                    }

                    this.isInternalPropertyChange = false;
                }

                this.RaiseThisPropertyChanged(nameof(this.ShowRibbonInViewport));
            }
        }

        public bool? EnableQuaternionRotation
        {
            get => this._enableQuaternionRotation;
            set
            {
                if (this._enableQuaternionRotation == value)
                {
                    return;
                }

                this._enableQuaternionRotation = value;
                // Only selected animations that are KeyframeAnimationViewModel instances receive
                // the setting; the others are skipped.
                if (this._enableQuaternionRotation.HasValue && !this.isInternalPropertyChange)
                {
                    this.isInternalPropertyChange = true;
                    foreach (var animation in this.animationViewModels)
                    {
                        if (animation is KeyframeAnimationViewModel)
                        {
                            (animation as KeyframeAnimationViewModel).EnableQuaternionRotation =
                                this._enableQuaternionRotation.Value;
                        }
                    }

                    this.isInternalPropertyChange = false;
                }

                this.RaiseThisPropertyChanged(nameof(this.EnableQuaternionRotation));
            }
        }

        /// <summary>
        /// Computed in InitializeProperties and reset to true when the selection empties. The
        /// setter raises a notification even when the value is unchanged.
        /// </summary>
        public bool AllowRibbonToggle
        {
            get => this._allowRibbonToggle;
            private set
            {
                this._allowRibbonToggle = value;
                this.RaiseThisPropertyChanged(nameof(this.AllowRibbonToggle));
            }
        }

        public bool AllSelectedAnimationsAreRotationAnimations
        {
            get
            {
                // False for an empty selection, because All alone would return true on an empty
                // list.
                return this.animationViewModels.Count > 0 &&
                       this.animationViewModels.All(animation => animation is RotationAnimationViewModel);
            }
        }

        public AxisOfRotations? SelectedAxisOfRotation
        {
            get => _selectedAxisOfRotation;
            set
            {
                if (this._selectedAxisOfRotation == value)
                {
                    return;
                }

                this._selectedAxisOfRotation = value;
                // Only a user edit maps the axis choice to a unit vector and assigns
                // AxisOfRotation, which then writes to the data models. During initialization the
                // flag is set, so the axis read from the model is not overwritten by this mapping.
                // A null choice gives a null axis.
                if (!this.isInternalPropertyChange)
                {
                    Float3? unitAxis = null;
                    switch (value)
                    {
                        case AxisOfRotations.X:
                            unitAxis = new Float3(1f, 0f, 0f);
                            break;
                        case AxisOfRotations.Y:
                            unitAxis = new Float3(0f, 1f, 0f);
                            break;
                        case AxisOfRotations.Z:
                            unitAxis = new Float3(0f, 0f, 1f);
                            break;
                    }
                    AxisOfRotation = unitAxis;
                }
                this.RaiseThisPropertyChanged(nameof(this.SelectedAxisOfRotation));
            }
        }

        public IEnumerable<AxisOfRotations> AxisOfRotationTypes => axisOfRotationTypesList;

        public Float3? AxisOfRotation
        {
            get => this._axisOfRotation;
            set
            {
                if (this._axisOfRotation == value)
                {
                    return;
                }

                // Changing the vector directly does not update SelectedAxisOfRotation; only
                // InitializeProperties derives the choice from the vector.
                this._axisOfRotation = value;
                if (!this.isInternalPropertyChange)
                {
                    this.UpdateDataModelProperty<Float3>(
                        this.animationViewModels.Select(animation => animation.AnimationDataModel),
                        nameof(this.AxisOfRotation),
                        this._axisOfRotation);
                }

                this.RaiseThisPropertyChanged(nameof(this.AxisOfRotation));
            }
        }

        public Float3? CenterOfRotation
        {
            get => this._centerOfRotation;
            set
            {
                if (this._centerOfRotation == value)
                {
                    return;
                }

                // Same data model path as AxisOfRotation.
                this._centerOfRotation = value;
                if (!this.isInternalPropertyChange)
                {
                    this.UpdateDataModelProperty<Float3>(
                        this.animationViewModels.Select(animation => animation.AnimationDataModel),
                        nameof(this.CenterOfRotation),
                        this._centerOfRotation);
                }

                this.RaiseThisPropertyChanged(nameof(this.CenterOfRotation));
            }
        }

        public bool? RotateAroundAimTarget
        {
            get => this._rotateAroundAimTarget;
            set
            {
                if (this._rotateAroundAimTarget == value)
                {
                    return;
                }

                // Same data model path as AxisOfRotation, using a bool.
                this._rotateAroundAimTarget = value;
                if (!this.isInternalPropertyChange)
                {
                    this.UpdateDataModelProperty<bool>(
                        this.animationViewModels.Select(animation => animation.AnimationDataModel),
                        nameof(this.RotateAroundAimTarget),
                        this._rotateAroundAimTarget);
                }

                this.RaiseThisPropertyChanged(nameof(this.RotateAroundAimTarget));
            }
        }

        /// <summary>
        /// Shown in degrees but stored in radians.
        /// </summary>
        public float? TotalRotation
        {
            get => this._totalRotation;
            set
            {
                if (this._totalRotation == value)
                {
                    return;
                }

                this._totalRotation = value;
                if (!this.isInternalPropertyChange)
                {
                    // Converts degrees to radians for the model: 90 becomes 90·π/180 ≈ 1.5708. A
                    // null value stays null through the lifted arithmetic.
                    this.UpdateDataModelProperty<float>(
                        this.animationViewModels.Select(animation => animation.AnimationDataModel),
                        nameof(this.TotalRotation),
                        this._totalRotation * (float)Math.PI / 180f);
                }

                this.RaiseThisPropertyChanged(nameof(this.TotalRotation));
            }
        }

        public float? EaseIn
        {
            get => this._easeIn;
            set
            {
                if (this._easeIn == value)
                {
                    return;
                }

                // Passed to the data models unchanged, without the degree conversion TotalRotation
                // uses.
                this._easeIn = value;
                if (!this.isInternalPropertyChange)
                {
                    this.UpdateDataModelProperty<float>(
                        this.animationViewModels.Select(animation => animation.AnimationDataModel),
                        nameof(this.EaseIn),
                        this._easeIn);
                }

                this.RaiseThisPropertyChanged(nameof(this.EaseIn));
            }
        }

        public float? EaseOut
        {
            get => this._easeOut;
            set
            {
                if (this._easeOut == value)
                {
                    return;
                }

                // Same path as EaseIn.
                this._easeOut = value;
                if (!this.isInternalPropertyChange)
                {
                    this.UpdateDataModelProperty<float>(
                        this.animationViewModels.Select(animation => animation.AnimationDataModel),
                        nameof(this.EaseOut),
                        this._easeOut);
                }

                this.RaiseThisPropertyChanged(nameof(this.EaseOut));
            }
        }

        public bool? IsFixedTime
        {
            get => this._isFixedTime;
            set
            {
                if (this._isFixedTime == value)
                {
                    return;
                }

                // Set in InitializeProperties only for a selection of sunlight animations.
                this._isFixedTime = value;
                if (!this.isInternalPropertyChange)
                {
                    this.UpdateDataModelProperty<bool>(
                        this.animationViewModels.Select(animation => animation.AnimationDataModel),
                        nameof(this.IsFixedTime), this._isFixedTime);
                }

                this.RaiseThisPropertyChanged(nameof(this.IsFixedTime));
            }
        }

        /// <summary>
        /// True only when every selected animation is owned by the physical sky; an empty selection
        /// also gives true.
        /// </summary>
        public bool IsSunlightAnimation => animationViewModels.All(vm => vm.OwnerType == AnimationOwnerType.PhysicalSky);
        
        /// <summary>
        /// Subscribes before adding, then re-reads all properties so the editor reflects the
        /// combined selection.
        /// </summary>
        public void AddAnimationToEdit(IAnimationViewModel animationViewModel)
        {
            animationViewModel.PropertyChanged += this.OnAnimationPropertyChanged;
            this.animationViewModels.Add(animationViewModel);
            this.InitializeProperties();
        }

        /// <summary>
        /// Does nothing for an animation that is not selected. Otherwise it unsubscribes, removes
        /// it, and either re-reads the remaining selection or clears every property when none is
        /// left.
        /// </summary>
        public void RemoveAnimationFromEdit(IAnimationViewModel animationViewModel)
        {
            if (!this.animationViewModels.Contains(animationViewModel)) return;

            animationViewModel.PropertyChanged -= this.OnAnimationPropertyChanged;
            this.animationViewModels.Remove(animationViewModel);

            if (this.animationViewModels.Count > 0)
                this.InitializeProperties();
            else this.ResetAllProperties();
        }

        /// <summary>
        /// Unsubscribes every animation before clearing the list, so no handler stays attached to a
        /// removed view model.
        /// </summary>
        public void RemoveAllAnimationsFromEdit()
        {
            foreach (var animationViewModel in this.animationViewModels)
                animationViewModel.PropertyChanged -= this.OnAnimationPropertyChanged;

            this.animationViewModels.Clear();
            this.ResetAllProperties();
        }

        /// <summary>
        /// Rebuilds every displayed value from the selection and needs at least one animation,
        /// since First throws on an empty list. The flag stays set for the whole method, so each
        /// setter only stores and notifies. Computed properties are announced only after the flag
        /// is cleared.
        /// </summary>
        protected override void InitializeProperties()
        {
            this.isInternalPropertyChange = true;
            var firstAnimation = this.animationViewModels.First();

            // ALL VALUES
            this.Name = this.CanEditName ? firstAnimation.Name : null;
            // Shows the common value, or null when any selected animation differs from the first.
            this.IsVisible = this.GetInitialPropertyValue(firstAnimation.IsVisible, x => x.IsVisible);
            // Same comparison as GetInitialPropertyValue, written inline.
            this.IsLocked = this.animationViewModels.All(x => x.IsLocked == firstAnimation.IsLocked) == false ? (bool?)null : firstAnimation.IsLocked;
            this.ShowRibbonInViewport = this.GetInitialPropertyValue(firstAnimation.ShowRibbonInViewport, x => x.ShowRibbonInViewport);
            this.EnableQuaternionRotation = this.GetInitialPropertyValue(firstAnimation.EnableQuaternionRotation, x => x.EnableQuaternionRotation);
            this.LoopMethod = this.GetInitialPropertyValue(firstAnimation.AnimationDataModel.LoopMethod, x => x.AnimationDataModel.LoopMethod);

            // LOOP END SEGMENT LENGTH
            if (this.CanEditLoopEndSegmentLength)
            {
                var animation = (IKeyframeAnimationViewModel)firstAnimation;

                // A path ending after MaxTime gives a negative difference, which is floored to 0.
                // For example, MaxTime 10 and PathEnd 12 give a bound of 0.
                this.MaxLoopEndSegmentLength = Math.Max(((ITimeFrame)this.playbackManager).MaxTime - animation.PathEnd, 0d);
                // Non-keyframed data models count as a length of 0 in the comparison, though this
                // branch only runs for a single keyframe animation.
                this.LoopEndSegmentLength = this.GetInitialPropertyValue(animation.LoopEndSegmentLength, x => x.AnimationDataModel is IKeyframedAnimationDataModel ? ((IKeyframedAnimationDataModel)x.AnimationDataModel).LoopEndSegmentLength : 0f);
            }
            else
            {
                this.LoopEndSegmentLength = null;
                this.MaxLoopEndSegmentLength = 0;
            }
            // Runs only when the first data model is visualizable; otherwise these three values
            // keep what they last held. Any other selected model counts as its type's default, so
            // a mix usually shows null.
            if (firstAnimation.AnimationDataModel is IAnimationVisualizable)
            {
                var dataModel = (IAnimationVisualizable) firstAnimation.AnimationDataModel;
                this.VisualizationDisplaySegmentOrientation = this.GetInitialPropertyValue(
                                                                                           dataModel
                                                                                               .VisualizationDisplaySegmentOrientation,
                                                                                           x => x.AnimationDataModel is IAnimationVisualizable ? ((IAnimationVisualizable)x.AnimationDataModel).VisualizationDisplaySegmentOrientation : default);
                this.VisualizationSegmentTime = this.GetInitialPropertyValue(
                                                                             dataModel
                                                                                 .VisualizationSegmentTime,
                                                                             x => x.AnimationDataModel is IAnimationVisualizable ? ((IAnimationVisualizable)x.AnimationDataModel).VisualizationSegmentTime: default);
                this.VisualizationThickness = this.GetInitialPropertyValue(
                                                                             dataModel
                                                                                 .VisualizationThickness,
                                                                             x => x.AnimationDataModel is IAnimationVisualizable ? ((IAnimationVisualizable)x.AnimationDataModel).VisualizationThickness: default);
            }

            // ROTATION ANIMATION

            if (firstAnimation.AnimationDataModel is RotationAnimationDataModel)
            {
                // Each rotation value is compared across the selection; a non-rotation animation
                // counts as the Y axis, the origin, false or zero respectively.
                var animation = (RotationAnimationDataModel)firstAnimation.AnimationDataModel;

                this.AxisOfRotation = this.GetInitialPropertyValue(animation.AxisOfRotation, x => x.AnimationDataModel is RotationAnimationDataModel ? ((RotationAnimationDataModel)x.AnimationDataModel).AxisOfRotation : Float3.YAxis);
                this.CenterOfRotation = this.GetInitialPropertyValue(animation.CenterOfRotation, x => x.AnimationDataModel is RotationAnimationDataModel ? ((RotationAnimationDataModel)x.AnimationDataModel).CenterOfRotation : Float3.Origin);
                this.RotateAroundAimTarget = this.GetInitialPropertyValue(animation.RotateAroundAimTarget, x => x.AnimationDataModel is RotationAnimationDataModel ? ((RotationAnimationDataModel)x.AnimationDataModel).RotateAroundAimTarget : default);
                // Both sides are converted to degrees before comparing, so the shown value is in
                // degrees, as the TotalRotation setter expects.
                this.TotalRotation = this.GetInitialPropertyValue(
                                                                  MathHelpers.RadiansToDegrees(animation.TotalRotation),
                                                                  x => x.AnimationDataModel is
                                                                      RotationAnimationDataModel
                                                                      ? MathHelpers.RadiansToDegrees(
                                                                          ((RotationAnimationDataModel)
                                                                          x.AnimationDataModel).TotalRotation)
                                                                      : default);
                this.EaseIn = this.GetInitialPropertyValue(animation.EaseIn, x => x.AnimationDataModel is RotationAnimationDataModel ? ((RotationAnimationDataModel)x.AnimationDataModel).EaseIn : default);
                this.EaseOut = this.GetInitialPropertyValue(animation.EaseOut, x => x.AnimationDataModel is RotationAnimationDataModel ? ((RotationAnimationDataModel)x.AnimationDataModel).EaseOut : default);

                // Picks the first axis component that is positive: (0, 1, 0) gives Y, and (0.6,
                // 0.8, 0) gives X. A vector with no positive component, such as (0, -1, 0), or a
                // mixed axis gives null.
                AxisOfRotations? selectedAxisOfRotation = null;
                if (this.AxisOfRotation.HasValue)
                {
                    if (this.AxisOfRotation.Value.X > 0f)
                        selectedAxisOfRotation = AxisOfRotations.X;
                    else if (this.AxisOfRotation.Value.Y > 0f)
                        selectedAxisOfRotation = AxisOfRotations.Y;
                    else if (this.AxisOfRotation.Value.Z > 0f)
                        selectedAxisOfRotation = AxisOfRotations.Z;
                }
                this.SelectedAxisOfRotation = selectedAxisOfRotation;
            }
            bool allowRibbonToggle = true;
            // A single selected AAnimationViewModel that forbids the toggle disables it for the
            // whole selection; view models of other types do not affect the result.
            if(animationViewModels.OfType<AAnimationViewModel>().Any(x=> x.AllowRibbonToggle == false))
            {
                allowRibbonToggle = false;
            }
            this.AllowRibbonToggle = allowRibbonToggle;
            
            // SUNLIGHT ANIMATION

            if (this.IsSunlightAnimation)
            {
                // Each data model is treated as keyframed. If all report true the result is true,
                // if all report false it is false, and a mix or a null model gives null. For a
                // selection that is not sunlight, IsFixedTime keeps its previous value.
                if (this.animationViewModels.All(vm => ((IKeyframedAnimationDataModel)vm.AnimationDataModel)?.IsFixedTime == true))
                {
                    this.IsFixedTime = true;
                }
                else if (this.animationViewModels.All(vm =>
                                                          ((IKeyframedAnimationDataModel)vm.AnimationDataModel)?.IsFixedTime == false))
                {
                    this.IsFixedTime = false;
                }
                else
                {
                    this.IsFixedTime = null;
                }
            }

            // Cleared before the computed properties are announced, so bound views read their
            // final state.
            this.isInternalPropertyChange = false;
            this.RaisePropertyChanged(nameof(this.EditCount));
            this.RaisePropertyChanged(nameof(this.CanEditName));
            this.RaisePropertyChanged(nameof(this.CanEditLoopEndSegmentLength));
        }

        protected override void ResetAllProperties()
        {
            // The flag keeps these null assignments from being written to any animation or data
            // model.
            this.isInternalPropertyChange = true;

            // ALL VALUES
            this.Name = null;
            this.IsVisible = null;
            this.IsLocked = null;
            this.IsFixedTime = null;
            this.ShowRibbonInViewport = null;
            this.EnableQuaternionRotation = null;

            // LOOP END SEGMENT LENGTH
            this.LoopEndSegmentLength = null;
            // Setting zero here skips the clamp because the flag is set.
            this.MaxLoopEndSegmentLength = 0;

            // VISUALIZABLE
            this.VisualizationDisplaySegmentOrientation = null;
            this.VisualizationSegmentTime = null;
            this.VisualizationThickness = null;


            // VELOCITY ANIMATION
            this.LoopMethod = null;

            // An empty selection allows the ribbon toggle again.
            this.AllowRibbonToggle = true;

            this.SelectedAxisOfRotation = null;
            this.isInternalPropertyChange = false;
        }

        /// <summary>
        /// Passes the data models of the current selection, with the reference value and selector,
        /// to the three-argument overload.
        /// </summary>
        protected T? GetInitialPropertyValue<T>(T tmpValue, Func<IAnimationDataModel, T> selectFunc) where T : struct
        => this.GetInitialPropertyValue(this.animationViewModels.Select(x => x.AnimationDataModel), tmpValue, selectFunc);

        /// <summary>
        /// Returns the reference value only if the selector gives an equal value for every selected
        /// animation, otherwise null. For example, visibility true, true, false gives null. An
        /// empty selection returns the reference value, because All is true on an empty list.
        /// </summary>
        protected T? GetInitialPropertyValue<T>(T tmpValue, Func<IAnimationViewModel, T> selectFunc) where T : struct
        {
            if (!this.animationViewModels.Select(selectFunc).All(x => x.Equals(tmpValue)))
                return null;

            return tmpValue;
        }

        private void OnAnimationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events caused by this editor's own writes arrive while the flag is set and are
            // dropped here.
            if (this.isInternalPropertyChange)
                return;

            // Raised so that re-aggregating the values below does not write them back to the
            // animations.
            this.isInternalPropertyChange = true;

            // Cases match on this class's property names, so an animation must raise the same
            // names for its change to be picked up.
            switch (e.PropertyName)
            {
                case nameof(this.Name):
                    // Only one animation can have an editable name; the Name setter ignores the
                    // value otherwise.
                    this.Name = this.animationViewModels.First().Name;
                    break;

                case nameof(this.IsLocked):
                    if (this.EditCount == 0) this.IsLocked = null;
                    else
                    {
                        var tmpValue = this.animationViewModels.First().IsLocked;
                        this.IsLocked = this.animationViewModels.All(x => x.IsLocked.Equals(tmpValue)) == false ? (bool?)null : tmpValue;
                    }

                    // The lock state feeds CanEditLoopEndSegmentLength, so its binding is
                    // refreshed as well.
                    this.RaisePropertyChanged(nameof(this.CanEditLoopEndSegmentLength));
                    break;

                case nameof(this.IsVisible):
                    if (this.EditCount == 0) this.IsVisible = null;
                    else
                    {
                        var tmpValue = this.animationViewModels.First().IsVisible;
                        // Re-aggregates visibility across the whole selection, not only the
                        // sender.
                        this.IsVisible = this.GetInitialPropertyValue(tmpValue, x => x.IsVisible);
                    }

                    break;

                case nameof(this.ShowRibbonInViewport):
                    if (this.EditCount == 0) this.IsVisible = null;
                    else
                    {
                        var tmpValue = this.animationViewModels.First().ShowRibbonInViewport;
                        // Re-aggregates the ribbon setting across the whole selection.
                        this.ShowRibbonInViewport = this.GetInitialPropertyValue(tmpValue, x => x.ShowRibbonInViewport);
                    }

                   break;
                case nameof(this.EnableQuaternionRotation):
                   if (this.EditCount == 0) this.IsVisible = null;
                   else
                   {
                       var tmpValue = this.animationViewModels.First().EnableQuaternionRotation;
                       // Re-aggregates the quaternion setting across the whole selection.
                       this.EnableQuaternionRotation = this.GetInitialPropertyValue(tmpValue, x => x.EnableQuaternionRotation);
                   }

                   break;

                case nameof(IKeyframeAnimationViewModel.PathEnd):
                    // The flag is cleared briefly so the MaxLoopEndSegmentLength setter can clamp
                    // the length and push it to the animation, then set again for the final reset
                    // below.
                    this.isInternalPropertyChange = false;
                    this.MaxLoopEndSegmentLength = this.CalculateMaxLoopSegmentLength();
                    this.isInternalPropertyChange = true;
                    break;
            }

            this.isInternalPropertyChange = false;
        }

        private void OnPlaybackManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new timeline length changes how much room is left after the path end.
            if (e.PropertyName == nameof(ITimeFrame.MaxTime))
            {
                // Runs with any selection; an empty or non-keyframe selection yields 0.
                this.MaxLoopEndSegmentLength = this.CalculateMaxLoopSegmentLength();
            }
        }

        /// <summary>
        /// Measures from the first selected animation only, giving 0 when it is missing or not a
        /// keyframe animation. For example, MaxTime 20 and PathEnd 15 give 5, and PathEnd 25 gives
        /// 0.
        /// </summary>
        private double CalculateMaxLoopSegmentLength()
        {
            var firstKeyframeAnimation = this.animationViewModels.FirstOrDefault() as IKeyframeAnimationViewModel;
            return firstKeyframeAnimation == null ? 0 : Math.Max(((ITimeFrame)this.playbackManager).MaxTime - firstKeyframeAnimation.PathEnd, 0d);
        }
    }
}
