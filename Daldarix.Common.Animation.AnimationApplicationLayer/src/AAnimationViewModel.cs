using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public abstract class AAnimationViewModel : BindableObject, IAnimationViewModel
    {
        #region Fields

        private readonly IDocumentBaseContext _documentContext;
        private readonly IProjectCurrents _projectCurrents;
        private readonly IFrameQueueing _frameQueueing;
        private bool _isSelected;
        private string _animationType;
        private bool _isNameBeingEdited;
        private readonly IAnimationTimelineViewModel _timelineViewModel;

        private uint _level = 1;
        #endregion

       
        /// <summary>
        /// Creates a View Model for <see cref="IAnimationDataModel"/>
        /// </summary>
        protected AAnimationViewModel(IDocumentBaseContext documentContext, IUiChanger uiChanger, 
            IFrameQueueing frameQueueing, IAnimationTimelineViewModel timelineViewModel)
        {
            _documentContext = documentContext;
            UiChanger = uiChanger;
            _frameQueueing = frameQueueing;
            _timelineViewModel = timelineViewModel;

            //set up project currents
            _projectCurrents = _documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First().Get<IProjectCurrents>();
            // This handler stays attached until Dispose(true) removes it.
            _projectCurrents.CurrentsChanged += ProjectCurrentsChanged;
        }

        #region Events

        public abstract event EventHandler<ValueChangingEventArgs<double>> KeyframeFrameTimeChanging;
        public abstract event EventHandler<ValueChangingEventArgs<double>> PathStartChanging;

        #endregion

        #region Bindable Properties

        protected IUiChanger UiChanger { get; }

        /// <summary>
        /// Name of the animation.
        /// </summary>
        public string  Name
        {
            get => AnimationDataModel.Name;

            set
            {
                if (AnimationDataModel.Name == value)
                    return;

                // Uniqueness is checked against every animation in the timeline tree, nested ones
                // included. The equality check above runs first, so setting the current name again
                // returns quietly and never collides with this animation's own name.
                if (_timelineViewModel.CurrentAnimationsRecursive.All(anim => anim.Name != value))
                {
                    // The property is named by a string, so it must stay in step with the data
                    // model's property name. The compiler cannot check it.
                    UiChanger.ChangeProperty(AnimationDataModel, "Name", value);

                    RaiseThisPropertyChanged(nameof(Name));
                    return;
                }

                // Reached only when another animation already uses the name. The data model is
                // left unchanged and the caller gets the exception rather than a silent no-op.
                throw new Exception(NodePropertiesResource.CN_Already_Exists);
            }
        }
        
        /// <summary>
        /// GUID of this animation.
        /// </summary>
        public Guid Guid => AnimationDataModel.Guid;

        /// <summary>
        /// Selects the animation. Right now, this
        /// is used to keep track of which animation is the
        /// current active one.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                RaiseThisPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Locks the animation, preventing it from being edited.
        /// </summary>
        public virtual bool IsLocked
        {
            get => AnimationDataModel.IsLocked;
            set
            {
                if (AnimationDataModel.IsLocked == value)
                    return;

                // The edit must close before the lock is written. Once IsLocked reads true, the
                // IsNameBeingEdited setter ignores every change, so closing it afterwards would
                // leave the editor stuck open.
                if (IsNameBeingEdited)
                    IsNameBeingEdited = false;

                UiChanger.ChangeProperty(AnimationDataModel, "IsLocked", value);

                RaiseThisPropertyChanged(nameof(IsLocked));
            }
        }

        /// <summary>
        /// Sets the animation to visible or hidden, meaning
        /// that its effects won't be shown during playback.
        /// </summary>
        public bool IsVisible
        {
            get => AnimationDataModel.Active;
            set
            {
                if (AnimationDataModel.Active == value)
                    return;
                
                    UiChanger.ChangeProperty(AnimationDataModel, "Active", value);

                RaiseThisPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Type of animation. This should be considered an enum. 
        /// Matches up with <see cref="Daldarix.Common.DataModel.DataModels.IHierarchicalDataModel.ClassType"/>
        /// </summary>
        public string AnimationType
        {
            get
            {
                // Resolved lazily through the private setter so OwnerType and ElementColor
                // listeners are notified on first read. If no type matches, _animationType stays
                // null, the lookup repeats on every read, and OwnerType falls back to Project.
                if (_animationType is null)
                    AnimationType = GetAnimationType();

                return _animationType;
            }
            private set
            {
                if (_animationType == value)
                    return;

                _animationType = value;
                RaiseThisPropertyChanged(nameof(AnimationType));
                // OwnerType and ElementColor are derived from this value, so they are only
                // re-raised once a type is known.
                if (_animationType != null)
                {
                    RaisePropertyChanged(nameof(OwnerType));
                    RaisePropertyChanged(nameof(ElementColor));    
                }
            }
        }
        
        /// <summary>
        /// Toggles whether to show the animation's Ribbon
        /// attached to it in the viewport.
        /// </summary>
        public bool ShowRibbonInViewport
        {
            get => AnimationDataModel.RibbonEnabled;
            set
            {
                // Animation types that do not allow the toggle ignore every set.
                if (!AllowRibbonToggle || AnimationDataModel.RibbonEnabled == value)
                    return;

                UiChanger.ChangeProperty(AnimationDataModel, "RibbonEnabled", value);

                RaiseThisPropertyChanged(nameof(ShowRibbonInViewport));

                // A frame is queued so the viewport redraws with the ribbon shown or hidden.
                _frameQueueing.QueueFrame();
            }
        }

        /// <summary>
        /// True if the name of the <see cref="AAnimationViewModel"/> is being edited,
        /// false if otherwise. Name editting <see cref="AnimationTrackViewV2"/> is present and visible.
        /// </summary>
        public bool IsNameBeingEdited
        {
            get => _isNameBeingEdited;
            set
            {
                // While locked, every change is ignored, including closing the editor. That is why
                // IsLocked closes the editor before locking.
                if (_isNameBeingEdited == value || IsLocked)
                    return;

                _isNameBeingEdited = value;
                RaiseThisPropertyChanged(nameof(IsNameBeingEdited));
            }
        }

        /// <summary>
        /// Type of owner, e.g. Camera, Model, Part etc.
        /// Matches up with <see cref="Daldarix.Common.DataModel.DataModels.IHierarchicalDataModel.ClassType"/>
        /// </summary>
        public AnimationOwnerType OwnerType
        {
            get
            {
                switch (AnimationType)
                {
                    case "Model":
                        return AnimationOwnerType.Model;
                    case "Part":
                        // A "Part" owner without an inventory part counts as Part, and one with an
                        // inventory part counts as PartInstance. A null owner also counts as Part
                        // because of the null-conditional.
                        if (((IPartInstanceDataModel)AnimatableDataModel)?.InventoryPart == null)
                            return AnimationOwnerType.Part;
                        return AnimationOwnerType.PartInstance;
                    case "Pattern":
                        return AnimationOwnerType.Pattern;
                    case "Material":
                        return AnimationOwnerType.Material;
                    case "Decal":
                        return AnimationOwnerType.Decal;
                    case "Background":
                        // A null owner or a disabled physical sky both give Studio.
                        if (((IBackgroundDataModel)AnimatableDataModel)?.EnablePhysicalSky ?? false)
                            return AnimationOwnerType.PhysicalSky;

                        return AnimationOwnerType.Studio;
                    case "Light":
                        return AnimationOwnerType.Light;
                    case "Camera":
                        return AnimationOwnerType.Camera;
                    case "Cut-Plane":
                        return AnimationOwnerType.CutPlane;
                    case "Grouped":
                        return AnimationOwnerType.Grouped;
                    case "CameraSequence":
                        return AnimationOwnerType.CameraSequence;
                    // A null or unrecognised AnimationType also lands here.
                    default:
                        return AnimationOwnerType.Project;
                }
            }
        }

        /// <summary>
        /// Color of the <see cref="AnimationTrackViewV2"/> element
        /// that represents this animation.
        /// </summary>
        public Color ElementColor
        {
            get
            {
                // A SimpleColorInfo set on the data model wins. Any other value, including null,
                // falls back to the default colour for the owner type.
                return AnimationDataModel.ElementColor is SimpleColorInfo simpleColorInfo ? simpleColorInfo.Color.ToMediaColor() : GetDefaultColor();
            }
            set
            {
                // The colour is stored as SimpleColorInfo so the getter's type check reads it back
                // instead of the default.
                var simpleColorInfo = new SimpleColorInfo { Color = value.ToColor3F() };
                UiChanger.ChangeProperty(AnimationDataModel, "ElementColor", simpleColorInfo);

                RaiseThisPropertyChanged(nameof(ElementColor));
            }
        }

        /// <summary>
        /// Parent <see cref="IAnimationViewModel"/> of this one. If this is not a child animation,
        /// null is returned.
        /// </summary>
        public IAnimationViewModel Parent => this._timelineViewModel.AllAnimationsRecursive.FirstOrDefault(anim => anim.AnimationDataModel == AnimationDataModel.Parent);

        /// <summary>
        /// The nesting level of this object where the outermost object 
        /// is the lowest. 
        /// </summary>
        /// <example>
        /// GrandParentObject.Level = 1,
        /// ParentObject.Level = 2,
        /// SomeChidlObject.Level = 3
        /// </example>
        public uint Level
        {
            get => _level;
            set
            {
                _level = value;
                // Setting a group's level pushes baseLevel + 1 down to its children. For example,
                // a group at level 2 gives its children 3 and the children of a nested group 4.
                if (this is GroupedAnimationVm groupedAnimationVm)
                {
                    SetLevelsRecursively(groupedAnimationVm, this.Level);
                }

                RaiseThisPropertyChanged(nameof(Level));
            }
        }

        /// <summary>
        /// Bool denoting if this animation is currently playing in the currently active camera.
        /// </summary>
        public bool IsCurrentlyPlaying
        {
            get
            {
                // Non-camera animations always count as playing. Only camera animations depend on
                // the active camera.
                if (OwnerType != AnimationOwnerType.Camera)
                    return true;

                // Contains is checked against the model mapped into the document, not against
                // AnimationDataModel itself.
                var mappedModel = _documentContext.Get<IAnimationDataProvider>()
                    .GetMappedDataModelAnimationToDocument<IAnimationDataModel>(this.AnimationDataModel);
                return _projectCurrents.CurrentCamera.Animations.Contains(mappedModel);
            }
        }

        /// <summary>
        /// Bool denoting if this animation track itself is visible in <see cref="AnimationTimelineWidget"/>
        /// If false, the items it owns are visible still, like in <see cref="CameraLabelVm"/>.
        /// </summary>
        public virtual bool AnimationTrackVisible => true;

        /// <summary>
        /// Collection of child <see cref="IAnimationViewModel"/> belonging to this <see cref="IAnimationViewModel"/>.
        /// </summary>
        public virtual ListCollectionView ChildrenAnimationsView { get; }

        /// <summary>
        /// Denotes <see cref="AnimationTrackViewV2"/> is visually expanded in <see cref="AnimationTimelineWidget"/>.
        /// Used to dictate needed culling.
        /// </summary>
        public virtual bool IsExpanded
        {
            // The base never expands and the setter discards its value. Expandable subclasses
            // override both.
            get => false;
            set { }
        }

        /// <summary>
        /// Denotes the camera's currently attached label's view models.
        /// </summary>
        public virtual ObservableCollection<CameraLabelVm> CameraLabels { get; }

        #endregion

        #region Abstract and Virtual

        /// <summary>
        /// DataModel of animation owner (e.g. Model, Camera etc.). 
        /// </summary>
        public abstract IAnimatableDataModel AnimatableDataModel { get; }

        /// <summary>
        /// DataModel of animation (e.g. MxDmAnimation)
        /// </summary>
        public abstract IAnimationDataModel AnimationDataModel { get; }

        /// <summary>
        /// Collection of frames for this animation. Frames
        /// facilitate animation by denoting start and end values. 
        /// Animation classes should use these to interpolate
        /// new values for a given time in-between them.
        /// </summary>
        public abstract ICountableEnumerable<IKeyframeViewModel> Frames { get; }

        /// <summary>
        /// Dictates at what point the path is at as a 0-1 fraction of
        /// the total path time.
        /// </summary>
        public abstract double PathStart { get; set; }

        /// <summary>
        /// Duration of the path in Seconds.
        /// </summary>
        public abstract double PathDuration { get; }

        /// <summary>
        /// Toggles if this animation should use quaternion rotation for smoother animation sequences.
        /// </summary>
        public abstract bool EnableQuaternionRotation { get; set; }

        /// <summary>
        /// If this animation type allows us to toggle the visiblility of ribbons for it
        /// in any way. Currently used to determine if we show or hide the toggle for ribbons
        /// in its animation track view.
        /// </summary>
        public abstract bool AllowRibbonToggle { get; }

        #endregion

        #region Commands

        /// <summary>
        /// Toggles setting <see cref="IsNameBeingEdited"/>.
        /// </summary>
        public ICommand ToggleEditNameCommand
        {
            get
            {
                // The command is created once, on first read. Its can-execute mirrors the lock, so
                // the toggle is disabled on locked animations.
                return _toggleEditNameCommand ?? (_toggleEditNameCommand = new ParameterizedDelegateCommand(HandleToggleEditNameCommand,
                           (param) => !IsLocked));
            }
        }
        
        private DelegateCommand _toggleEditNameCommand;

        private void HandleToggleEditNameCommand(object parameter)
        {
            if (parameter is null)
                return;

            // The parameter is parsed from its string form, so both a bool and the text
            // "True"/"False" work. Null or unparsable parameters are ignored.
            if (!bool.TryParse(parameter.ToString(), out bool parsedParams))
                return;

            IsNameBeingEdited = parsedParams;
        }

        #endregion

        #region Private Methods

        private string GetAnimationType()
        {
            string animType = null;
            // Owners matching none of these types, including a null owner, fall through to the
            // view model checks below.
            switch (AnimatableDataModel)
            {
                case CameraDataModel _:
                    animType = "Camera";
                    break;
                case ModelInstanceDataModel _:
                    animType = "Model";
                    break;
                case PartInstanceDataModel _:
                    animType = "Part";
                    break;
                case PatternInstanceDm _:
                    animType = "Pattern";
                    break;
                case CutPlaneDataModel _:
                    animType = "Cut-Plane";
                    break;
                case InventoryMaterialDataModel _:
                    animType = "Material";
                    break;
                case LightDataModel _:
                    animType = "Light";
                    break;
                case BackgroundDataModel _:
                    animType = "Background";
                    break;
                case DecalDataModel _:
                    animType = "Decal";
                    break;
            }

            //get grouped and camera sequence animations because they have no animatable data models.
            if (animType == null)
            {
                // If the view model is neither of these, null is returned and AnimationType stays
                // unresolved.
                switch (this)
                {
                    case GroupedAnimationVm _:
                        animType = "Grouped";
                        break;
                    case CameraSequenceAnimationViewModel _:
                        animType = "CameraSequence";
                        break;
                }
            }

            return animType;
        }

        private Color GetDefaultColor()
        {
            // Pattern, Project and any unlisted owner type share Model's colour.
            switch (OwnerType)
            {
                case AnimationOwnerType.Model:
                    return new Color3F(240, 219, 42).ToMediaColor();
                case AnimationOwnerType.Part:
                    return new Color3F(128, 0, 128).ToMediaColor();
                case AnimationOwnerType.PartInstance:
                    return new Color3F(81, 164, 219).ToMediaColor();
                case AnimationOwnerType.Material:
                    return new Color3F(247, 144, 35).ToMediaColor();
                case AnimationOwnerType.Decal:
                    return new Color3F(255, 0, 0).ToMediaColor();
                case AnimationOwnerType.Studio:
                case AnimationOwnerType.PhysicalSky:
                    return new Color3F(0, 255, 0).ToMediaColor();
                case AnimationOwnerType.Light:
                case AnimationOwnerType.CutPlane:
                case AnimationOwnerType.Grouped:
                case AnimationOwnerType.CameraSequence:
                    return new Color3F(211, 211, 211).ToMediaColor();
                case AnimationOwnerType.Camera:
                    return new Color3F(255, 105, 180).ToMediaColor();
                case AnimationOwnerType.Pattern:
                case AnimationOwnerType.Project:
                default:
                    return new Color3F(240, 219, 42).ToMediaColor();
            }
        }



        private void SetLevelsRecursively(GroupedAnimationVm groupedAnimationVm, uint baseLevel)
        {
            foreach (var animVm in groupedAnimationVm.ChildrenVms)
            {
                //recursively set those that are also grouped
                if (animVm is GroupedAnimationVm groupedAnim)
                {
                    groupedAnim.Level = baseLevel + 1;
                    SetLevelsRecursively(groupedAnim, groupedAnim.Level);
                    continue;
                }

                animVm.Level = baseLevel + 1;
            }
        }

      
      

        private void ProjectCurrentsChanged(object sender, CurrentsChangedEventArgs e)
        {
            // Only camera-owned animations react, and only when CurrentCamera changes to a
            // non-null camera. A change to no camera raises nothing, so bindings keep their last
            // value.
            if (!e.PropertyName.Equals(nameof(IProjectCurrents.CurrentCamera)) || _projectCurrents.CurrentCamera is null || this.OwnerType != AnimationOwnerType.Camera)
                return;

            // IsCurrentlyPlaying is computed on each read, so raising the change is enough for
            // bindings to pick up the new camera.
            RaisePropertyChanged("IsCurrentlyPlaying");
        }

        #endregion

        public override string ToString() => Name;

        #region Dispose
        
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// You should override this with disposing of additional components in children classes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls are no-ops.
            if (_disposed)
                return;
            
            // The finalizer path passes false and skips unsubscribing from other managed objects.
            if (disposing) // dispose managed stuff
            {
                // The event holds a reference to this view model. Without unsubscribing, the view
                // model stays reachable and keeps reacting to camera changes.
                _projectCurrents.CurrentsChanged -= ProjectCurrentsChanged;
            }

            _disposed = true;
        }

        ~AAnimationViewModel()
        {
            Dispose(false);
        }

        #endregion
    }
}
