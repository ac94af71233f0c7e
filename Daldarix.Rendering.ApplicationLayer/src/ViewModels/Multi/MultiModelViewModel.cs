/*
 * Lets the user edit several selected models at once by fanning each edit out to every
 * ModelViewModel in the current selection. Per-model flags and settings are read and written
 * through the base class helpers GetMultiNodeStructProperty and SetMultiNodeProperty, and come
 * back as nullable values. Position, scale, pivot and rotation keep a group value of their own
 * here; each setter applies only the change from the old to the new group value to every model, so
 * the models keep their offsets from one another. Commands are RelayCommand objects built on first
 * read and then cached in fields. Most bulk edits run inside changer.BeginCompositeCommand() so
 * that the per-model changes form one composite command. ViewModels must be assigned before any
 * loop here runs, because the loops read the inherited viewModels list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using FormationType = Daldarix.Common.Base.Types.FormationType;
using Visibility = Daldarix.Common.Interfaces.Draw.Visibility;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Multi
{
    /// <summary>
    /// The base MultiDataModelViewModel&lt;ModelViewModel&gt; supplies the viewModels list, the
    /// changer used to group edits and the userSettings store that this class reads and writes.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MultiModelViewModel : MultiDataModelViewModel<ModelViewModel>, IMultiModelViewModel
    {
        /// <summary>
        /// Gives each model's world-space bounding box for the centering and snapping methods, and
        /// performs the merge in MergeModels.
        /// </summary>
        private readonly IModelHelpers _modelHelpers;
        private readonly ISimpleCurrents _simpleCurrents;
        /// <summary>
        /// Maps each selected data model from the animation into the document before merging.
        /// </summary>
        private readonly IAnimationDataProvider _animationDataProvider;
        private readonly IClipboardManager _clipboardManager;
        /// <summary>
        /// The fixed choices that VisibilityModes exposes to the view, in the order they are listed
        /// here.
        /// </summary>
        private readonly Visibility[] _visibilityModes = { Visibility.All, Visibility.CounterClockwise, Visibility.Clockwise };
        /// <summary>
        /// The group transform fields are not read from the models: they start at zero and change
        /// only through this view model's setters, so each setter can work out the delta to pass
        /// on.
        /// </summary>
        private Float3 position;
        /// <summary>
        /// Starts at one on each axis so the first ratio in Scale divides by one: setting Scale to
        /// (2,2,2) first gives a modifier of (2,2,2).
        /// </summary>
        private Float3 scale = new Float3(1f, 1f, 1f);
        private Float3 pivotPosition;
        private Float3 pivotRotation;
        private Float3 rotation;
        /// <summary>
        /// Each command field stays null until its property is first read; the getter then creates
        /// it once and returns the same instance afterwards.
        /// </summary>
        private RelayCommand multiModelPivotCenterGroupCommand;
        private RelayCommand multiModelPivotCenterEnvironmentCommand;
        private RelayCommand multiModelRotateXNinetyDegreesCommand;
        private RelayCommand multiModelRotateYNinetyDegreesCommand;
        private RelayCommand multiModelRotateZNinetyDegreesCommand;
        private RelayCommand _multiModelFlipXCommand;
        private RelayCommand _multiModelFlipYCommand;
        private RelayCommand _multiModelFlipZCommand;
        private RelayCommand hideCommand;
        private RelayCommand showCommand;
        private RelayCommand resetCommand;
        private RelayCommand snapToGroundCommand;
        private RelayCommand snapToGroundIndividuallyCommand;
        private RelayCommand multiModelCenterCommand;
        private RelayCommand autoSizeCommand;
        private RelayCommand multiModelCenterIndividuallyCommand;
        private RelayCommand multiModelZeroTransformCommand;
        private RelayCommand multiModelNodeFreezeTransformCommand;
        private RelayCommand multiModelZeroPivotCommand;
        private RelayCommand mateToModelCommand;
        private RelayCommand mergeModelsCommand;
        private RelayCommand pasteMaterialCommand;

        /// <summary>
        /// Stores the services; the feature settings are read once from productSettings and kept
        /// for the lifetime of this view model.
        /// </summary>
        public MultiModelViewModel(IUiChanger changer,
                                   IUserSettings userSettings,
                                   IModelHelpers modelHelpers,
                                   ISimpleCurrents simpleCurrents,
                                   IAnimationDataProvider animationDataProvider,
                                   IClipboardManager clipboardManager,
                                   IComposerProductSettings productSettings)
            : base(changer, userSettings)
        {
            _modelHelpers = modelHelpers;
            _simpleCurrents = simpleCurrents;
            _animationDataProvider = animationDataProvider;
            _clipboardManager = clipboardManager;
            FeatureSettings = productSettings.FeatureSettings;
            // The physics sub-view-model shares the same changer and settings; it has no models
            // until the ViewModels setter fills it.
            MultiPhysicsViewModel = new MultiPhysicsViewModel<IModelPhysicsViewModel>(changer, userSettings);
        }

        /// <summary>
        /// Only the setter is overridden, so reading goes to the base implementation while every
        /// assignment also refreshes the caption and the physics list.
        /// </summary>
        public override IList<ModelViewModel> ViewModels
        {
            set
            {
                // The base setter runs first so that viewModels holds the new list before its
                // count and its physics view models are read below.
                base.ViewModels = value;
                // Example: a selection of three models gives the caption "3 Models Selected".
                SelectionInfo = viewModels.Count + " Models Selected";
                // Builds a new list of each model's PhysicsViewModel in selection order, so the
                // physics panel edits the same models as this one.
                MultiPhysicsViewModel.ViewModels = base.ViewModels.Select(variable => variable.PhysicsViewModel).ToList();
            }
        }

        public MultiPhysicsViewModel<IModelPhysicsViewModel> MultiPhysicsViewModel { get; }

        /// <summary>
        /// Returns null when base.ViewModels is null; otherwise a new list with those entries that
        /// are IBaseDataModelViewModel.
        /// </summary>
        public IList<IBaseDataModelViewModel> BaseViewModels => base.ViewModels?.OfType<IBaseDataModelViewModel>().ToList();

        public IFeatureSettings FeatureSettings { get; }

        /// <summary>
        /// Always false for a group selection.
        /// </summary>
        public bool CurrentCameraIsFree => false;

        /// <summary>
        /// Stored in userSettings rather than in this instance, so the selected tab outlives this
        /// view model.
        /// </summary>
        public ModelTabTabItem CurrentModelTabTabItem
        {
            get => userSettings.SelectedModelTabTabItem;
            set => userSettings.SelectedModelTabTabItem = value;
        }

        /// <summary>
        /// Read back through the base helper as a nullable value.
        /// </summary>
        public bool? IsVisible
        {
            get => GetMultiNodeStructProperty<bool>(nameof(IsVisible));
            // A null value written by the view is ignored, so no model is changed; only true or
            // false is passed on to every model.
            set
            {
                if(value.HasValue)
                {
                    SetMultiNodeProperty(nameof(IsVisible), value.Value);
                }
            }
        }

        public bool? ShowInEnvironmentOnly
        {
            get => GetMultiNodeStructProperty<bool>(nameof(ShowInEnvironmentOnly));
            set
            {
                if(value.HasValue)
                {
                    SetMultiNodeProperty(nameof(ShowInEnvironmentOnly), value.Value);
                }
            }
        }

        /// <summary>
        /// True only when every model is enabled, and false when there is no list; an empty list
        /// gives true, because All holds for no items.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if(viewModels != null)
                {
                    return viewModels.All(x => x.IsEnabled);
                }

                return false;
            }
            set
            {
                SetMultiNodeProperty(nameof(IsEnabled), value);
                // Raised here after the value has been set on all models, so the view reads the
                // combined value again.
                RaiseThisPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool? ShowWireframe
        {
            get => GetMultiNodeStructProperty<bool>(nameof(ShowWireframe));
            set => SetMultiNodeProperty(nameof(ShowWireframe), value);
        }

        public bool? CastsShadows
        {
            get => GetMultiNodeStructProperty<bool>(nameof(CastsShadows));
            set => SetMultiNodeProperty(nameof(CastsShadows), value);
        }

        public bool? ReceivesShadows
        {
            get => GetMultiNodeStructProperty<bool>(nameof(ReceivesShadows));
            set => SetMultiNodeProperty(nameof(ReceivesShadows), value);
        }

        public bool? LocalLightingAndReflection
        {
            get => GetMultiNodeStructProperty<bool>(nameof(LocalLightingAndReflection));
            set => SetMultiNodeProperty(nameof(LocalLightingAndReflection), value);
        }

        public bool? ReflectInOtherModels
        {
            get => GetMultiNodeStructProperty<bool>(nameof(ReflectInOtherModels));
            set => SetMultiNodeProperty(nameof(ReflectInOtherModels), value);
        }

        public float Opacity
        {
            get
            {
                // A null result from the helper is shown as 0.
                var value = GetMultiNodeStructProperty<float>(nameof(Opacity));
                return value ?? 0f;
            }
            set => SetMultiNodeProperty(nameof(Opacity), value);
        }

        /// <summary>
        /// Exposes the fixed array for the view to list the choices.
        /// </summary>
        public IEnumerable<Visibility> VisibilityModes => _visibilityModes;

        public Visibility? VisibilityMode
        {
            // Read and written like the other model settings, by name through the base helpers.
            get => GetMultiNodeStructProperty<Visibility>(nameof(VisibilityMode));
            set => SetMultiNodeProperty(nameof(VisibilityMode), value);
        }

        public bool? ShowPhysicsItems
        {
            get => GetMultiNodeStructProperty<bool>(nameof(ShowPhysicsItems));
            set
            {
                if(value.HasValue)
                {
                    SetMultiNodeProperty(nameof(ShowPhysicsItems), value.Value);
                }
            }
        }

        public bool? IsScaleable
        {
            get => GetMultiNodeStructProperty<bool>(nameof(IsScaleable));
            set => SetMultiNodeProperty(nameof(IsScaleable), value);
        }

        public bool? IsMovable
        {
            get => GetMultiNodeStructProperty<bool>(nameof(IsMovable));
            set => SetMultiNodeProperty(nameof(IsMovable), value);
        }

        public bool? EnableGroundShadow
        {
            get => GetMultiNodeStructProperty<bool>(nameof(EnableGroundShadow));
            set => SetMultiNodeProperty(nameof(EnableGroundShadow), value);
        }

        public bool? ModelTabTransformExpanded
        {
            get => GetMultiNodeStructProperty<bool>(nameof(ModelTabTransformExpanded));
            set => SetMultiNodeProperty(nameof(ModelTabTransformExpanded), value);
        }

        public bool? ModelTabPreviewOptionsExpanded
        {
            get => GetMultiNodeStructProperty<bool>(nameof(ModelTabPreviewOptionsExpanded));
            set => SetMultiNodeProperty(nameof(ModelTabPreviewOptionsExpanded), value);
        }

        public bool? ModelTabFormationToolExpanded
        {
            get => GetMultiNodeStructProperty<bool>(nameof(ModelTabFormationToolExpanded));
            set => SetMultiNodeProperty(nameof(ModelTabFormationToolExpanded), value);
        }

        /// <summary>
        /// Moves every model by the same translation as the group position, keeping the distances
        /// between them.
        /// </summary>
        public Float3 Position
        {
            get => position;
            set
            {
                // An equal value starts no composite command and raises no notification.
                if(position == value)
                {
                    return;
                }

                // The old value is copied before the field is overwritten, because the translation
                // is the difference between the two.
                var oldPosition = new Float3(position);
                position = value;
                // Example: the group position goes from (0,0,0) to (2,0,1), giving a translation
                // of (2,0,1), so a model at (5,1,5) moves to (7,1,6).
                var translation = position - oldPosition;

                // All model moves are grouped into one composite command so the whole group move
                // counts as one step.
                using(changer.BeginCompositeCommand())
                {
                    foreach(var viewModel in viewModels)
                    {
                        viewModel.Position = viewModel.Position + translation;
                    }
                }

                // Raised only after every model has moved, so the view sees the finished state.
                RaiseThisPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// Group scale works as a relative factor. The modifier is (new / old) per axis, and each
        /// model's scale is multiplied by it.
        /// </summary>
        public Float3 Scale
        {
            get => scale;
            set
            {
                if(scale == value)
                {
                    return;
                }

                // Example: going from (1,1,1) to (1.5,1,1) gives a modifier of (1.5,1,1), so every
                // model gets 50% wider on X. This is a ratio, so going from 2 to 3 gives a
                // modifier of 1.5, and going from 2 to 1 gives 0.5.
                var scaleModifier = new Float3(value.X / scale.X, value.Y / scale.Y, value.Z / scale.Z);
                // The field is updated only after the modifier is computed, because the ratio
                // needs the old value.
                scale = value;

                // The per-model changes are grouped into one composite command, as for Position.
                using(changer.BeginCompositeCommand())
                {
                    foreach(var viewModel in viewModels)
                    {
                        viewModel.Scale = viewModel.Scale * scaleModifier;
                    }
                }

                RaiseThisPropertyChanged(nameof(Scale));
            }
        }

        /// <summary>
        /// The average of the absolute group scale on the three axes: a scale of (1,2,3) gives
        /// (1+2+3)/3 = 2.
        /// </summary>
        public double OverallScale
        {
            get
            {
                Float3 scale = Scale;
                return (Math.Abs(scale.X) + Math.Abs(scale.Y) + Math.Abs(scale.Z)) / 3f;
            }
            set
            {
                // Values below 0.001 are raised to 0.001, so a zero or negative entry cannot set
                // the scale to zero.
                value = Math.Max(value, 0.001);
                Float3 scale = Scale;
                // Scales each axis by new/old overall scale to keep the proportions: Scale (1,2,3)
                // has overall 2, so setting 4 gives (2,4,6), which the Scale setter turns into a
                // modifier of (2,2,2) for every model.
                var overallScale = OverallScale;
                var newScale = new Float3((float)((scale.X * value) / overallScale),
                                          (float)((scale.Y * value) / overallScale),
                                          (float)((scale.Z * value) / overallScale));
                // Goes through the Scale setter, so the change reaches the models as a ratio
                // inside one composite command.
                Scale = newScale;
            }
        }

        /// <summary>
        /// Shifts every model's pivot by the same offset as the group pivot, keeping the distances
        /// between the pivots.
        /// </summary>
        public Float3 PivotPosition
        {
            get => pivotPosition;
            set
            {
                if(pivotPosition == value)
                {
                    return;
                }

                var oldPivotPosition = new Float3(pivotPosition);
                pivotPosition = value;
                // Example: the group pivot goes from (0,0,0) to (0,1,0), so each model's pivot
                // rises by 1 on Y.
                var translation = pivotPosition - oldPivotPosition;

                using(changer.BeginCompositeCommand())
                {
                    foreach(var viewModel in viewModels)
                    {
                        viewModel.PivotPosition = viewModel.PivotPosition + translation;
                    }
                }

                RaiseThisPropertyChanged(nameof(PivotPosition));
            }
        }

        /// <summary>
        /// Adds the change in the group pivot rotation to each model's own pivot rotation, so
        /// models with different pivot rotations keep their difference.
        /// </summary>
        public Float3 PivotRotation
        {
            get => pivotRotation;
            set
            {
                if(pivotRotation == value)
                {
                    return;
                }

                var oldPivotRotation = new Float3(pivotRotation);
                pivotRotation = value;
                // The modifier is the plain per-axis difference, added below to each model;
                // rotations are added axis by axis, not composed.
                var modifier = pivotRotation - oldPivotRotation;

                using(changer.BeginCompositeCommand())
                {
                    foreach(var viewModel in viewModels)
                    {
                        viewModel.PivotRotation = viewModel.PivotRotation + modifier;
                    }
                }

                RaiseThisPropertyChanged(nameof(PivotRotation));
            }
        }

        /// <summary>
        /// Adds the same per-axis rotation difference to every model; Rotation here starts at zero
        /// and only tracks edits made through this view model.
        /// </summary>
        public Float3 Rotation
        {
            get => rotation;
            set
            {
                if(rotation == value)
                {
                    return;
                }

                var oldRotation = new Float3(rotation);
                rotation = value;
                // Example: the group rotation goes from (0,0,0) to (0,90,0), so a model at
                // (0,30,0) becomes (0,120,0).
                var modifier = rotation - oldRotation;

                using(changer.BeginCompositeCommand())
                {
                    foreach(var viewModel in viewModels)
                    {
                        viewModel.Rotation = viewModel.Rotation + modifier;
                    }
                }

                RaiseThisPropertyChanged(nameof(Rotation));
            }
        }

        /// <summary>
        /// Always false, since this view model stands for a group selection.
        /// </summary>
        public bool IsSingleSelection => false;

        /// <summary>
        /// True while the selection holds plain models only, no copies made by a pattern.
        /// </summary>
        public bool ShowOnlyInModels => viewModels != null && viewModels.All(viewModel => !(viewModel is PatternedInstanceVm));

        /// <summary>
        /// Each model resets itself; the group fields in this class keep their values.
        /// </summary>
        public void Reset()
        {
            using(changer.BeginCompositeCommand())
            {
                foreach(var viewModel in viewModels)
                {
                    viewModel.Reset();
                }
            }
        }

        /// <summary>
        /// Each model snaps on its own, unlike SnapToGround, which moves the whole group by one
        /// shared offset.
        /// </summary>
        public void SnapToGroundIndividually()
        {
            using(changer.BeginCompositeCommand())
            {
                foreach(var viewModel in viewModels)
                {
                    viewModel.SnapToGround();
                }
            }
        }

        /// <summary>
        /// Moves the group so the center of the union of all world-space bounding boxes lands at
        /// the origin on x and z, while each model keeps its Y.
        /// </summary>
        public void MultiModelCenter()
        {
            AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox();
            // Prepares the box to gather the models' extents through Union; the loop below widens
            // it to cover every model.
            aabb.SetAccumulationStartValues();

            foreach(var viewModel in viewModels)
            {
                // Each model's world-space box is oriented, so it is turned into an axis-aligned
                // box before the union.
                OrientedBox orientedBox = _modelHelpers.GetModelInstanceWorldSpaceBoundingBox(viewModel.DataModel);

                AxisAlignedBoundingBox modelAxisAlignedBoundingBox = orientedBox.GetBoundingBox();

                aabb.Union(modelAxisAlignedBoundingBox);
            }

            // Models are moved only when the gathered box is not inverted.
            if(!aabb.IsInverted())
            {
                using(changer.BeginCompositeCommand())
                {
                    foreach(var viewModel in viewModels)
                    {
                        Float3 t = viewModel.Position;

                        // aabb does not change inside the loop, so every model gets the same
                        // offset: with a union center of (4,2,-2), a model at (5,0,1) moves to
                        // (1,0,3).
                        Float3 scene_center = aabb.GetCenter();

                        viewModel.Position = new Float3(t.x - scene_center.x, t.Y, t.z - scene_center.z);
                    }
                }
            }
        }

        /// <summary>
        /// Each model centers itself, instead of the group being moved as a whole as in
        /// MultiModelCenter.
        /// </summary>
        public void MultiModelCenterIndividually()
        {
            using(changer.BeginCompositeCommand())
            {
                foreach(var viewModel in viewModels)
                {
                    viewModel.Center();
                }
            }
        }

        public ICommand MultiModelPivotCenterGroupCommand
        {
            get
            {
                if(multiModelPivotCenterGroupCommand == null)
                {
                    // The parameter passed by the view is ignored; the command always acts on the
                    // current selection.
                    multiModelPivotCenterGroupCommand = new RelayCommand
                                                        (
                                                        param =>
                                                        {
                                                            MultiModelPivotCenterGroup();
                                                        }
                                                        );
                }

                return multiModelPivotCenterGroupCommand;
            }
        }

        /// <summary>
        /// Moves the group pivot to the center of the union of all world-space bounding boxes.
        /// </summary>
        public void MultiModelPivotCenterGroup()
        {
            AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox();
            aabb.SetAccumulationStartValues();

            foreach(var viewModel in viewModels)
            {
                OrientedBox orientedBox = _modelHelpers.GetModelInstanceWorldSpaceBoundingBox(viewModel.DataModel);
                
                AxisAlignedBoundingBox modelAxisAlignedBoundingBox = orientedBox.GetBoundingBox();

                aabb.Union(modelAxisAlignedBoundingBox);
            }

            // The pivot is changed only when the gathered box is not inverted.
            if(!aabb.IsInverted())
            {
                Float3 scene_center = aabb.GetCenter();

                using(changer.BeginCompositeCommand())
                {
                    // The PivotPosition setter first shifts every model's pivot by the change,
                    // then SetMultiNodeProperty pushes the center itself to the models by name,
                    // both inside one composite command.
                    PivotPosition = new Float3(scene_center.x, scene_center.y, scene_center.z);
                    SetMultiNodeProperty(nameof(PivotPosition), PivotPosition);
                }
            }
        }

        public ICommand MultiModelPivotCenterEnvironmentCommand
        {
            get
            {
                if(multiModelPivotCenterEnvironmentCommand == null)
                {
                    multiModelPivotCenterEnvironmentCommand = new RelayCommand
                                                              (
                                                              param =>
                                                              {
                                                                  MultiModelPivotCenterEnvironment();
                                                              }
                                                              );
                }

                return multiModelPivotCenterEnvironmentCommand;
            }
        }

        /// <summary>
        /// Updates the group pivot through its setter, which shifts every model's pivot by the
        /// change, and then lets each model center its own pivot in the environment, all in one
        /// composite command.
        /// </summary>
        public void MultiModelPivotCenterEnvironment()
        {
            using(changer.BeginCompositeCommand())
            {
                PivotPosition = new Float3(0f, PivotPosition.Z, 0f);

                foreach(var viewModel in viewModels)
                {
                    viewModel.CenterPivotPointInEnvironment();
                }
            }
        }

        public ICommand MultiModelRotateXNinetyDegreesCommand
        {
            get
            {
                if(multiModelRotateXNinetyDegreesCommand == null)
                {
                    multiModelRotateXNinetyDegreesCommand = new RelayCommand
                                                        (
                                                        param =>
                                                        {
                                                            MultiModelRotateXNinetyDegrees();
                                                        }
                                                        );
                }

                return multiModelRotateXNinetyDegreesCommand;
            }
        }

        /// <summary>
        /// Each model turns itself; the group Rotation field is not changed by this command.
        /// </summary>
        public void MultiModelRotateXNinetyDegrees()
        {
            using(changer.BeginCompositeCommand())
            {
                foreach(var viewModel in viewModels)
                {
                    viewModel.RotateXNinetyDegrees();
                } 
            }
        }

        public ICommand MultiModelRotateYNinetyDegreesCommand
        {
            get
            {
                if(multiModelRotateYNinetyDegreesCommand == null)
                {
                    multiModelRotateYNinetyDegreesCommand = new RelayCommand
                                                        (
                                                        param =>
                                                        {
                                                            MultiModelRotateYNinetyDegrees();
                                                        }
                                                        );
                }

                return multiModelRotateYNinetyDegreesCommand;
            }
        }

        /// <summary>
        /// Same pattern as the X rotation, for the Y axis.
        /// </summary>
        public void MultiModelRotateYNinetyDegrees()
        {
            using(changer.BeginCompositeCommand())
            {
                foreach(var viewModel in viewModels)
                {
                    viewModel.RotateYNinetyDegrees();
                }
            }
        }

        public ICommand MultiModelRotateZNinetyDegreesCommand
        {
            get
            {
                if(multiModelRotateZNinetyDegreesCommand == null)
                {
                    multiModelRotateZNinetyDegreesCommand = new RelayCommand
                                                        (
                                                        param =>
                                                        {
                                                            MultiModelRotateZNinetyDegrees();
                                                        }
                                                        );
                }

                return multiModelRotateZNinetyDegreesCommand;
            }
        }

        /// <summary>
        /// Same pattern as the X rotation, for the Z axis.
        /// </summary>
        public void MultiModelRotateZNinetyDegrees()
        {
            using(changer.BeginCompositeCommand())
            {
                foreach(var viewModel in viewModels)
                {
                    viewModel.RotateZNinetyDegrees();
                }
            }
        }

        /// <summary>
        /// Built from the method group, so the command parameter reaches MultiModelFlipX, which
        /// ignores it.
        /// </summary>
        public ICommand FlipXCommand => _multiModelFlipXCommand ?? (_multiModelFlipXCommand = new RelayCommand(MultiModelFlipX));

        /// <summary>
        /// Each model mirrors itself on X, with all flips grouped into one composite command.
        /// </summary>
        private void MultiModelFlipX(object obj)
        {
            using(changer.BeginCompositeCommand())
            {
                foreach (var viewModel in viewModels)
                {
                    viewModel.FlipX();
                }
            }
        }

        public ICommand FlipYCommand => _multiModelFlipYCommand ?? (_multiModelFlipYCommand = new RelayCommand(MultiModelFlipY));

        /// <summary>
        /// Same pattern as MultiModelFlipX, for the Y axis.
        /// </summary>
        private void MultiModelFlipY(object obj)
        {
            using(changer.BeginCompositeCommand())
            {
                foreach (var viewModel in viewModels)
                {
                    viewModel.FlipY();
                }
            }
        }

        public ICommand FlipZCommand => _multiModelFlipZCommand ?? (_multiModelFlipZCommand = new RelayCommand(MultiModelFlipZ));

        /// <summary>
        /// Same pattern as MultiModelFlipX, for the Z axis.
        /// </summary>
        private void MultiModelFlipZ(object obj)
        {
            using(changer.BeginCompositeCommand())
            {
                foreach (var viewModel in viewModels)
                {
                    viewModel.FlipZ();
                }
            }
        }

        /// <summary>
        /// Moves all models by one shared vertical offset so the bottom of the union of their
        /// world-space boxes lands at Y = 0 and their heights relative to one another are kept.
        /// </summary>
        public void SnapToGround()
        {
            AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox();
            aabb.SetAccumulationStartValues();

            foreach(var viewModel in viewModels)
            {
                OrientedBox orientedBox = _modelHelpers.GetModelInstanceWorldSpaceBoundingBox(viewModel.DataModel);

                AxisAlignedBoundingBox modelAxisAlignedBoundingBox = orientedBox.GetBoundingBox();

                aabb.Union(modelAxisAlignedBoundingBox);
            }

            if(!aabb.IsInverted())
            {
                // Example: the union bottom is at Y = 3, so models at Y = 3 and Y = 5 move to 0
                // and 2.
                float scene_y = aabb.GetBottomCenter().Y;

                using(changer.BeginCompositeCommand())
                {
                    foreach(var viewModel in viewModels)
                    {
                        Float3 t = viewModel.Position;
                        t.Y -= scene_y;
                        // The changed copy is assigned back through the model's setter; the group
                        // Position field here is not changed.
                        viewModel.Position = t;
                    }
                }
            }
        }

        /// <summary>
        /// Each model zeroes its own transform; the group transform fields here keep their values.
        /// </summary>
        public void MultiModelZeroTransform()
        {
            foreach(var viewModel in viewModels)
            {
                viewModel.ZeroTransform();
            }
        }

        /// <summary>
        /// Each model freezes its own transform in turn.
        /// </summary>
        public void MultiModelNodeFreezeTransform()
        {
            foreach(var viewModel in viewModels)
            {
                viewModel.DoModelFreezeTransform();
            }
        }

        /// <summary>
        /// Each model zeroes its own pivot; the group PivotPosition field here is not changed.
        /// </summary>
        public void MultiModelZeroPivot()
        {
            foreach(var viewModel in viewModels)
            {
                viewModel.ZeroPivot();
            }
        }

        /// <summary>
        /// Merges the selected models into one model named by the localized merged-model name,
        /// inside the current model set.
        /// </summary>
        public void MergeModels()
        {
            List<IModelInstanceDataModel> models = new List<IModelInstanceDataModel>();

            foreach(var viewModel in viewModels)
            {
                // Each data model is first mapped from the animation into the document; the
                // explicit cast throws InvalidCastException if the mapped model is not an
                // IModelInstanceDataModel.
                var mappedModel = (IModelInstanceDataModel)_animationDataProvider.GetMappedDataModelAnimationToDocument<IBaseDataModel>(viewModel.BaseDataModel);
                models.Add(mappedModel);
            }

            // The models are passed in selection order.
            _modelHelpers.MergeModelsByInstances(models, ApplicationLayerResource.MCH_Merged_Model_MergedModelName, _simpleCurrents.CurrentModelSet);
        }

        public ICommand HideCommand
        {
            get
            {
                if(hideCommand == null)
                {
                    hideCommand = new RelayCommand
                                  (
                                  param =>
                                  {
                                      // Goes through the IsVisible setter, so every model is
                                      // hidden.
                                      IsVisible = false;
                                  }
                                  );
                }

                return hideCommand;
            }
        }

        public ICommand ShowCommand
        {
            get
            {
                if(showCommand == null)
                {
                    showCommand = new RelayCommand
                                  (
                                  param =>
                                  {
                                      // Goes through the IsVisible setter, so every model is
                                      // shown.
                                      IsVisible = true;
                                  }
                                  );
                }

                return showCommand;
            }
        }

        public ICommand ResetCommand
        {
            get
            {
                if(resetCommand == null)
                {
                    resetCommand = new RelayCommand
                                   (
                                   param =>
                                   {
                                       Reset();
                                   }
                                   );
                }

                return resetCommand;
            }
        }

        public ICommand SnapToGroundCommand
        {
            get
            {
                if(snapToGroundCommand == null)
                {
                    snapToGroundCommand = new RelayCommand
                                          (
                                          param =>
                                          {
                                              // Runs the group snap, which moves all models by one
                                              // shared offset.
                                              SnapToGround();
                                          }
                                          );
                }

                return snapToGroundCommand;
            }
        }

        public ICommand SnapToGroundIndividuallyCommand
        {
            get
            {
                if(snapToGroundIndividuallyCommand == null)
                {
                    snapToGroundIndividuallyCommand = new RelayCommand
                                                      (
                                                      param =>
                                                      {
                                                          SnapToGroundIndividually();
                                                      }
                                                      );
                }

                return snapToGroundIndividuallyCommand;
            }
        }

        public ICommand MultiModelCenterCommand
        {
            get
            {
                if(multiModelCenterCommand == null)
                {
                    multiModelCenterCommand = new RelayCommand
                                              (
                                              param =>
                                              {
                                                  MultiModelCenter();
                                              }
                                              );
                }

                return multiModelCenterCommand;
            }
        }

        public ICommand AutoSizeCommand
        {
            get
            {
                if(autoSizeCommand == null)
                {
                    autoSizeCommand = new RelayCommand
                                      (
                                      param =>
                                      {
                                          AutoSize();
                                      }
                                      );
                }

                return autoSizeCommand;
            }
        }

        /// <summary>
        /// Each model sizes itself, with all changes grouped into one composite command.
        /// </summary>
        public void AutoSize()
        {
            using(changer.BeginCompositeCommand())
            {
                foreach(var viewModel in viewModels)
                {
                    viewModel.AutoSize();
                }
            }
        }

        public ICommand MultiModelCenterIndividuallyCommand
        {
            get
            {
                if(multiModelCenterIndividuallyCommand == null)
                {
                    multiModelCenterIndividuallyCommand = new RelayCommand
                                                          (
                                                          param =>
                                                          {
                                                              MultiModelCenterIndividually();
                                                          }
                                                          );
                }

                return multiModelCenterIndividuallyCommand;
            }
        }

        public ICommand MultiModelZeroTransformCommand
        {
            get
            {
                if(multiModelZeroTransformCommand == null)
                {
                    multiModelZeroTransformCommand = new RelayCommand
                                                     (
                                                     param =>
                                                     {
                                                         MultiModelZeroTransform();
                                                     }
                                                     );
                }

                return multiModelZeroTransformCommand;
            }
        }

        public ICommand MultiModelNodeFreezeTransformCommand
        {
            get
            {
                if(multiModelNodeFreezeTransformCommand == null)
                {
                    multiModelNodeFreezeTransformCommand = new RelayCommand
                                                           (
                                                           param =>
                                                           {
                                                               MultiModelNodeFreezeTransform();
                                                           }
                                                           );
                }

                return multiModelNodeFreezeTransformCommand;
            }
        }

        public ICommand MultiModelZeroPivotCommand
        {
            get
            {
                if(multiModelZeroPivotCommand == null)
                {
                    multiModelZeroPivotCommand = new RelayCommand
                                                 (
                                                 param =>
                                                 {
                                                     MultiModelZeroPivot();
                                                 }
                                                 );
                }

                return multiModelZeroPivotCommand;
            }
        }

        public ICommand MateToModelCommand
        {
            get
            {
                if(mateToModelCommand == null)
                {
                    mateToModelCommand = new RelayCommand
                                         (
                                         param =>
                                         {
                                         },
                                         param =>
                                         {
                                             return false;
                                         }
                                         );
                }

                return mateToModelCommand;
            }
        }

        public ICommand MergeModelsCommand
        {
            get
            {
                if(mergeModelsCommand == null)
                {
                    mergeModelsCommand = new RelayCommand
                      (
                          param =>
                          {
                              MergeModels();
                          }
                      );
                }

                return mergeModelsCommand;
            }
        }

        public ICommand PasteMaterialCommand
        {
            get
            {
                // Created once with CanExecutePasteMaterial as its can-execute check.
                pasteMaterialCommand = pasteMaterialCommand
                                      ?? (pasteMaterialCommand = new RelayCommand
                                          (
                                              param =>
                                              {
                                                  PasteMaterialFromClipboard();
                                              }, CanExecutePasteMaterial
                                          ));

                return pasteMaterialCommand;
            }
        }

        /// <summary>
        /// Besides deciding whether the command is enabled, this sets the command's Title, so the
        /// menu text follows the clipboard contents each time the check runs.
        /// </summary>
        private bool CanExecutePasteMaterial(object param)
        {
            if(_clipboardManager != null && _clipboardManager.CanPasteMaterialFromClipboard())
            {
                var dataModel = _clipboardManager.GetMaterialFromClipboard();
                if(dataModel != null)
                {
                    // When a material is on the clipboard its name is put into the localized
                    // "assign appearance" text.
                    pasteMaterialCommand.Title = string.Format(ApplicationLayerResource.MVM_Assign_Appearance, dataModel.Name);
                }
                // Returns true whenever the clipboard manager reports that a material can be
                // pasted, even if no data model came back.
                return true;
            }

            // With no clipboard manager, or nothing to paste, the generic title is shown and the
            // command is disabled.
            pasteMaterialCommand.Title =ApplicationLayerResource.MMV_Assign_Copied_Appearance;
            return false;
        }

        public void PasteMaterialFromClipboard()
        {
            // Does nothing when there is no clipboard manager or no material on the clipboard.
            var dataModel = _clipboardManager?.GetMaterialFromClipboard();
            if(dataModel == null)
            {
                return;
            }

            ApplyMaterial(dataModel);
        }

        /// <summary>
        /// Sets the given material on every part that has an InventoryPart, in every selected
        /// model, all as one composite command.
        /// </summary>
        public void ApplyMaterial(IInventoryMaterialDataModel materialDataModel)
        {
            using(changer.BeginCompositeCommand())
            {
                foreach(var modelViewModel in ViewModels)
                {
                    // Parts without an InventoryPart are skipped and keep their material.
                    foreach(var child in modelViewModel.DataModel.Parts.Where(x => x.InventoryPart != null))
                    {
                        // The property is set by name through the changer, so each change joins
                        // the surrounding composite command.
                        changer.ChangeProperty(child, "Material", materialDataModel);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new array of every FormationType value on each read, for the view to list.
        /// </summary>
        public IList FormationTypes => Enum.GetValues(typeof(FormationType));


        private IList<IModelInstanceDataModel> ModelInstanceNodes()
        {
            IList<IModelInstanceDataModel> models = new List<IModelInstanceDataModel>();

            foreach(var viewModel in viewModels)
            {
                models.Add((IModelInstanceDataModel)viewModel.BaseDataModel);
            }

            return models;
        }
    }
}
