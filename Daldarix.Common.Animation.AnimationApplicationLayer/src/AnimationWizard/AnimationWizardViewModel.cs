/*
 * Builds animations from the wizard's choices when its apply command runs: either a sunlight
 * animation keyed from the sunlight sub view model, or one rotation animation per model instance
 * that maps back to the document. Both sub view models come from the document context before
 * InitializeProperties runs, because that method reads the sunlight data model. The chosen wizard
 * type lives in user settings, not in a field. AnimationTimeStart and AnimationDuration place
 * every created animation on the timeline.
 */
using System;
using System.Linq;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels.AnimationWizard
{
    public class AnimationWizardViewModel : BaseEditorViewModel<IAnimationWizardDataModel>
    {
        private readonly IUserSettings _userSettings;
        private readonly IAnimationTimelineViewModel _animationTimelineViewModel;
        private readonly IKeyframeCreator _keyframeCreator;
        private readonly IProjectCurrents _projectCurrents;
        private readonly IAnimationDataProvider _animationDataProvider;
        private readonly IUiPositionChanger _positionChanger;
        /// <summary>
        /// Set once in InitializeProperties from whether the current animation set already has
        /// animations. Nothing here updates it later, so when it is true every apply starts a new
        /// motion study.
        /// </summary>
        private bool _createNewAnimationSet;
        private System.Windows.Input.ICommand _animationWizardApplyButtonCommand;

        /// <summary>
        /// Length of each created animation. The sunlight end keyframe sits at AnimationTimeStart
        /// plus this value.
        /// </summary>
        public float AnimationDuration { get; set; } = 5f;

        public AnimationWizardViewModel(IUserSettings userSettings, 
            IUiChanger uiChanger,
            IUiPositionChanger positionChanger,
            IDocumentBaseContext documentContext,
            IAnimationTimelineViewModel animationTimelineViewModel,
            IAnimationDataProvider animationDataProvider,
            IKeyframeCreator keyframeCreator,
            IProjectCurrents projectCurrents) : base(uiChanger)
        {
            _userSettings = userSettings;
            _positionChanger = positionChanger;
            _animationTimelineViewModel = animationTimelineViewModel;
            _keyframeCreator = keyframeCreator;
            _projectCurrents = projectCurrents;
            _animationDataProvider = animationDataProvider;

            AnimationWizardSunlightViewModel = documentContext.Get<AnimationWizardSunlightViewModel>();
            AnimationWizardRotationViewModel = documentContext.Get<AnimationWizardRotationViewModel>();
            
            InitializeProperties();
        }

        public AnimationWizardSunlightViewModel AnimationWizardSunlightViewModel { get; }

        public AnimationWizardRotationViewModel AnimationWizardRotationViewModel { get; }

        /// <summary>
        /// Reads and writes the wizard type through user settings and saves them on each real
        /// change, so the choice outlives this view model.
        /// </summary>
        public AnimationWizardType AnimationType
        {
            get => _userSettings.AnimationWizardType;
            set
            {
                if (value == _userSettings.AnimationWizardType)
                {
                    return;
                }
                _userSettings.AnimationWizardType = value;
                _userSettings.Save();
                RaiseThisPropertyChanged(nameof(AnimationType));
            }
        }

        public float AnimationTimeStart { get; set; }

        /// <summary>
        /// Sunlight animation is offered only when the sunlight view model has a data model to
        /// animate.
        /// </summary>
        public bool AllowSunlightAnimation => AnimationWizardSunlightViewModel.DataModel != null;

        private bool CurrentAnimationSetHasAnimations()
        {
            return _projectCurrents.CurrentAnimationSet.Animations.Any();
        }
        
        private void CreateNewAnimationSet()
        {
            _animationTimelineViewModel.CreateNewMotionStudyCommand.Execute(_animationTimelineViewModel
                .NewMotionStudyName);
        }

        private void CreateSunlightAnimation()
        {
            // Groups every change below into one composite command, which closes when the using
            // block disposes it.
            using (UiChanger.BeginCompositeCommand())
            {
                var vm = AnimationWizardSunlightViewModel;
                var phys = vm.DataModel.PhysicalSkyData;
                // The sky time at the start is the start date, or the current moment when no date
                // is picked, plus the start time of day.
                phys.Time = (vm.DateStart ?? DateTime.Now).Add(vm.LocationTimeStart.TimeSpan);
                vm.DataModel.PhysicalSkyData.TimeZoneId =
                    TimeZoneHelpers.FindSystemTimeZoneById(vm.TimeZone.SelectedTimeZoneId).Id;

                // Keys the document sky at AnimationTimeStart and yields a new keyframed animation
                // whose fixed-time flag and time zone copy the wizard settings. The casts require
                // the concrete KeyframedAnimationDataModel type.
                _keyframeCreator.UpdateAnimatedDataModelAtTime(vm.DataModel, AnimationTimeStart,
                    out IKeyframedAnimationDataModel newAnimationDataModel);
                ((KeyframedAnimationDataModel) newAnimationDataModel).IsFixedTime = vm.IsFixedTime;
                ((KeyframedAnimationDataModel) newAnimationDataModel).TimeZoneId = vm.DataModel.PhysicalSkyData.TimeZoneId;
                // The animation-side counterpart of the new animation also receives the fixed-time
                // flag.
                var mappedDm = _animationDataProvider
                    .GetMappedDataModelDocumentToAnimation<IKeyframedAnimationDataModel>(newAnimationDataModel);

                ((KeyframedAnimationDataModel) mappedDm).IsFixedTime = vm.IsFixedTime;


                // With AnimationTimeStart 2 and AnimationDuration 5, the end keyframe goes at 7
                // and holds the sky time moved to the wizard's end date and time.
                var animationTimeEnd = AnimationTimeStart + AnimationDuration;
                vm.DataModel.PhysicalSkyData.Time = vm.DetermineLocationEndDateTime();
                var mappedAnimationDataModel = _animationDataProvider
                    .GetMappedDataModelDocumentToAnimation<IKeyframedAnimationDataModel>(newAnimationDataModel);
                _keyframeCreator.UpdateAnimatedDataModelAtTimeInAnimation(vm.DataModel, animationTimeEnd,
                    mappedAnimationDataModel);
            }
        }

        /// <summary>
        /// Adds one rotation animation per animation-side model instance, using the document model
        /// mapped from it. Instances without a document counterpart are skipped.
        /// </summary>
        private void CreateRotationAnimation()
        {
            _animationDataProvider.Project.Traverse().OfType<IModelInstanceDataModel>().ForEach(animationLayerDataModel =>
            {
                var dm =
                    _animationDataProvider.GetMappedDataModelAnimationToDocument<IModelInstanceDataModel>(
                        animationLayerDataModel);
                if (dm == null)
                {
                    return;
                }

                // A parent named "Row" that is a pattern instance and a model named "Chair" give
                // "Row Chair", followed by a space and the localized suffix.
                var parentPattern = dm.Parent is IPatternInstanceDm ? $"{dm.Parent.Name} " : "";
                var animationSuffix =
                    $" {LocalizationResources.AnimationResources.AnimationResource.AW_RotationAnimation}";
                var animationShowroomName = parentPattern + $"{dm.Name}{animationSuffix}";

                // The rotation animation
                var rotationAnimation = new RotationAnimationDataModel()
                {
                    Name = animationShowroomName,
                    StartTime = AnimationTimeStart,
                    Duration = AnimationDuration,
                    TotalRotation = Common.Base.Maths.MathHelpers.DegreesToRadians(AnimationWizardRotationViewModel.TotalRotation),
                    RotateAroundAimTarget = false
                };
                // The animation above stores the wizard angle in radians, so 360 degrees becomes
                // about 6.28. It joins whichever animation set is current when this model is
                // reached.
                var animationSetDataModel = _projectCurrents.CurrentAnimationSet;

                // Each model gets its own composite command holding its pivot change and both
                // references.
                using (UiChanger.BeginCompositeCommand())
                {
                    _positionChanger.ChangePivotPoint(dm, dm.GetParentWorldMatrix());
                    // The same animation object is referenced from both the animation set and the
                    // model's own Animations list.
                    UiChanger.AddReference(animationSetDataModel, nameof(animationSetDataModel.Animations),
                        rotationAnimation);
                    UiChanger.AddReference(dm, nameof(dm.Animations), rotationAnimation);
                }
            });
        }
        
        /// <summary>
        /// Created on first read and then reused. It can always execute and builds only the
        /// animation for the current AnimationType, after starting a new motion study when one is
        /// needed.
        /// </summary>
        public System.Windows.Input.ICommand AnimationWizardApplyButtonCommand => _animationWizardApplyButtonCommand ?? (_animationWizardApplyButtonCommand = new RelayCommand(a =>
        {
            // Create new motion study if this study already has animations
            if (_createNewAnimationSet)
            {
                CreateNewAnimationSet();
            }

            if (AnimationType == AnimationWizardType.Sunlight)
            {
                CreateSunlightAnimation();
            }

            else if (AnimationType == AnimationWizardType.Rotation)
            {
                CreateRotationAnimation();
            }
        }, e => true));

        

        /// <summary>
        /// Runs from the constructor after both sub view models are fetched. With no sunlight data
        /// model it forces the Rotation type, which also saves user settings.
        /// </summary>
        protected sealed override void InitializeProperties()
        {
            if (AnimationWizardSunlightViewModel.DataModel == null)
            {
                AnimationType = AnimationWizardType.Rotation;
            }
            
            // Check current animation set
            _createNewAnimationSet = CurrentAnimationSetHasAnimations();
        }

        protected override void ResetAllProperties()
        {
        }
    }
}
